/*
 * Builds an OAuth consumer whose base URL uses https or http as TwitterClient.UseHttpsProtocol
 * says at call time.
 */
namespace Ixrodor.Providers.Twitter
{
	public static class TwitterUtil
	{
		public static OAuthConsumer CreateConsumer(
			string consumerKey, string consumerSecret)
		{
			string url = (TwitterClient.UseHttpsProtocol ? "https" : "http") + "://api.twitter.com/oauth";
			return new OAuthConsumer(url, consumerKey, consumerSecret);
		}
	}
}
