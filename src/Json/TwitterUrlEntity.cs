/*
 * Holds one link entity: its url, display and expanded forms, and an index array.
 */
namespace Ixrodor.Providers.Twitter.Json
{
	public class TwitterUrlEntity
	{
		public string url;
		public string display_url;
		public int[] indices;
		public string expanded_url;
	}
}
