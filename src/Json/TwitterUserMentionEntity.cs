/*
 * Holds one user mention: screen name, name, both id forms and indices.
 */
namespace Ixrodor.Providers.Twitter.Json
{
	public class TwitterUserMentionEntity
	{
		public string screen_name;
		public int[] indices;
		public string id_str;
		public string name;
		public long id;
	}
}
