/*
 * Holds one status record as plain public fields: its text, creation time string, ids, author and
 * entity lists. Most remaining fields are typed object, so their contents are kept without any
 * checking here.
 */
namespace Ixrodor.Providers.Twitter.Json
{
	public class TwitterStatusInfo
	{
		public string text;
		public string created_at;
		public object truncated;
		public string id_str;
		public object favorited;
		public object source;
		public object in_reply_to_status_id_str;
		public object geo;
		public TwitterEntitiesInfo entities;
		public object contributors;
		public object retweet_count;
		public object in_reply_to_screen_name;
		public object in_reply_to_status_id;
		public object in_reply_to_user_id_str;
		public object place;
		public bool retweeted;
		public TwitterUserInfo user;
		public long id;
		public object coordinates;
		public object in_reply_to_user_id;
	}
}
