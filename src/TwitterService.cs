/*
 * Exports a service for twitter.com and one more host, maps their URLs to board and article
 * descriptors, and hands reading to TwitterReader. Static members build the OAuth consumer and,
 * once the shared AccessInfo holds a token, an authenticated client. Reads run one at a time;
 * menus, stream reading and posting throw NotSupportedException.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;

namespace Ixrodor.Providers.Twitter
{
    [Export(typeof(Service))]
	public sealed class TwitterService
		: Service
	{
		private static readonly string[]
			HOSTS = new [] {
				"twitter.com",
				"twitter.ixrodor.jp",
			};

		private const string
			CONSUMER_KEY = "YOUR_CONSUMER_KEY",
			CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";

		/// <summary>
		/// Shared by all instances; CreateClient reads it on every call.
		/// </summary>
		public static OAuthAccessInfo AccessInfo;

		public static OAuthConsumer CreateConsumer()
		{
			return TwitterUtil.CreateConsumer(
				CONSUMER_KEY, CONSUMER_SECRET);
		}

		public static TwitterClient CreateClient()
		{
			// Without an access token no client is built and callers get null.
			if (String.IsNullOrEmpty(AccessInfo.AccessToken))
				return null;

			return new TwitterClient(
				TwitterService.CreateConsumer(),
				AccessInfo);
		}


		#region implementation of Service

		public override string Domain
		{
			get { return "twitter.com"; }
		}

		public override string[] Hosts
		{
			get { return HOSTS; }
		}

		public override int CommentCountLimit
		{
			get { return Int32.MaxValue; }
		}

		public override bool NeedScheduling
		{
			get { return false; }
		}

		public override int MaximumReadParallelism { get { return 1; } }
	
		/// <summary>
		/// Minimum and maximum are both two seconds, giving a fixed interval.
		/// </summary>
		public override TimeSpan MinimumReadInterval
		{
			get { return TimeSpan.FromSeconds(2); }
		}

		public override TimeSpan MaximumReadInterval
		{
			get { return TimeSpan.FromSeconds(2); }
		}

		protected override bool ParseUrlImpl(
			Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc)
		{
			var streamName = "tw-";
			// Whole seconds since the Unix epoch, truncated; a parse at 1000000000 seconds gives
			// "tw-1000000000", so parses in different seconds yield distinct article keys.
			long unixTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			streamName = streamName + unixTime.ToString();
			switch (location.Host)
			{
				case "twitter.com":
					{
						// The root path "/" trims to an empty string and still splits into one
						// segment.
						var p = location.AbsolutePath.Trim('/').Split('/');
						switch (p.Length)
						{
							case 1:
								// For "/#search?q=abc" the fragment after its 10-character prefix
								// gives "tw-...?track=abc" under the stream board.
								if (location.Fragment.StartsWith("#search?q="))
								{
									streamName = streamName + "?track=" + location.Fragment.Substring(10);
									bdesc = BoardDesc.Create(new BoardKey(this, "stream"), Domain, "stream");
									adesc = ArticleDesc.Create(new ArticleKey(this, "stream", streamName), Domain, "stream", streamName);
									return true;
								}
								// Any other single segment opens that board with no article.
								bdesc = BoardDesc.Create(new BoardKey(this, p[0]), Domain, p[0]);
								adesc = null;
								return true;

							case 2:
							case 3:
								// Two or three segments, e.g. "/name/status/1", follow the first
								// segment as the board name; other counts fall through to false.
								streamName = streamName + "?follow=" + p[0];
								bdesc = BoardDesc.Create(new BoardKey(this, p[0]), Domain, p[0]);
								adesc = ArticleDesc.Create(new ArticleKey(this, p[0], streamName), Domain, p[0], streamName);
								return true;
						}
						break;
					}

				case "twitter.ixrodor.jp":
					if (location.AbsolutePath == "/stream/status/filter")
					{
						// Uri.Query keeps its leading question mark, so the query is appended as
						// is.
						streamName = streamName + location.Query;
						bdesc = BoardDesc.Create(
							new BoardKey(this, "stream"),
							Domain, "stream");
						adesc = ArticleDesc.Create(
							new ArticleKey(this, "stream", streamName),
							Domain, "stream", streamName);
						return true;
					}
					break;
			}
			bdesc = null;
			adesc = null;
			return false;
		}

		protected override void CreateArticleMenuImpl(
			BoardDesc desc, ArticleMenuHandlerRaw handler)
		{
			throw new NotSupportedException();
		}

		protected override ArticleReader
			CreateArticleReaderImpl(ArticleDesc desc, bool realtime)
		{
			return new TwitterReader(desc);
		}

		protected sealed override ArticleReader
			CreateArticleReaderImpl(Stream stream)
		{
			throw new NotSupportedException();
		}

		protected override CommentType CheckCommentTypeImpl(
			int number, string[] body, string[] data)
		{
			// Every comment gets the same type, whatever its number or text.
			return CommentType.Normal | CommentType.Verified;
		}

		protected override CommentContents ExtractCommentContentsImpl(
			ArticleKey articleKey, Comment comment)
		{
			// Data[3] holds the post time; FFF accepts zero to three fraction digits.
			var postTime = InvariantDateTime.ParseExact(comment.Data[3],
				"yyyy/MM/dd HH:mm:ss.FFF", DateTimeStyles.None);
			// Only relabels the parsed value as UTC; no offset is applied.
			postTime = DateTime.SpecifyKind(postTime, DateTimeKind.Utc);
			return new CommentContents(
				comment,
				comment.Data[0],
				comment.Data[1],
				comment.Data[2],
				postTime);
		}

		protected override PostingSession CreatePostingSessionImpl(
			ArticleDesc desc, string author, string mailto, string[] body)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
