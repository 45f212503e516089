/*
 * Holds one hashtag entity: its text and an integer index array.
 */
namespace Ixrodor.Providers.Twitter.Json
{
	public class TwitterHashtagEntity
	{
		public string text;
		public int[] indices;
	}
}
