/*
 * Groups the url, hashtag and user-mention entity arrays of one status.
 */
namespace Ixrodor.Providers.Twitter.Json
{
	public class TwitterEntitiesInfo
	{
		public TwitterUrlEntity[] urls;
		public TwitterHashtagEntity[] hashtags;
		public TwitterUserMentionEntity[] user_mentions;
	}
}
