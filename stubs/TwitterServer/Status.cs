// A stand-in for Twitter's API: its users, and statuses with their entities, as JSON and XML.
namespace Stubs.Twitter {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Script.Serialization;
    using System.Xml.Linq;

    public class User {
        public long Id;
        public string ScreenName;
        public string Lang;

        public Dictionary<string, object> ToJson() {
            // name is set to the screen name and url to the profile page, whereas Twitter gives
            // the display name and the website from the user's profile, which may be null.
            return new Dictionary<string, object> {
                { "id", this.Id }, { "id_str", this.Id.ToString() }, { "screen_name", this.ScreenName },
                { "name", this.ScreenName }, { "lang", this.Lang }, { "url", "http://twitter.com/" + this.ScreenName },
            };
        }
    }

    public class Status {
        private static readonly Regex reHashtag = new Regex(@"#(\w+)");
        private static readonly Regex reUrl = new Regex(@"https?://[^ ]+");
        private static readonly Regex reMention = new Regex(@"@(\w+)");

        public long Id;
        public DateTime CreatedAt;
        /// <summary>
        /// The text as Twitter sends it, with &amp; &lt; &gt; escaped.
        /// </summary>
        public string Text;
        public User User;
        private readonly Dictionary<string, object> entities;

        public Status(long id, string text, User user, Func<string, User> findUser) {
            this.Id = id;
            this.CreatedAt = DateTime.UtcNow;
            this.Text = text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            this.User = user;
            this.entities = new Dictionary<string, object> {
                { "hashtags", reHashtag.Matches(this.Text).Cast<Match>().Select(m => new Dictionary<string, object> { { "text", m.Groups[1].Value }, { "indices", Indices(m) } }).ToArray() },
                { "urls", reUrl.Matches(this.Text).Cast<Match>().Select(m => new Dictionary<string, object> { { "url", m.Value }, { "expanded_url", HttpUtility.HtmlDecode(m.Value) }, { "indices", Indices(m) } }).ToArray() },
                { "user_mentions", reMention.Matches(this.Text).Cast<Match>().Select(m => Mention(m, findUser(m.Groups[1].Value))).ToArray() },
            };
        }

        private static int[] Indices(Match m) {
            return new[] { m.Index, m.Index + m.Length };
        }

        private static Dictionary<string, object> Mention(Match m, User known) {
            var mention = known != null ? known.ToJson() : new Dictionary<string, object>();
            mention["screen_name"] = m.Groups[1].Value;
            mention["indices"] = Indices(m);
            return mention;
        }

        public string CreatedAtText {
            get { return this.CreatedAt.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", CultureInfo.InvariantCulture); }
        }

        public string ToJson() {
            return new JavaScriptSerializer().Serialize(new Dictionary<string, object> {
                { "text", this.Text }, { "created_at", this.CreatedAtText }, { "id", this.Id }, { "id_str", this.Id.ToString() },
                { "user", this.User.ToJson() }, { "entities", this.entities },
            });
        }

        /// <summary>
        /// Only created_at, id, text and a user with id, name and screen_name are written, whereas
        /// Twitter's status XML has more fields, such as source and truncated.
        /// </summary>
        public XElement ToXml() {
            return new XElement("status",
                new XElement("created_at", this.CreatedAtText),
                new XElement("id", this.Id),
                new XElement("text", HttpUtility.HtmlDecode(this.Text)),
                new XElement("user",
                    new XElement("id", this.User.Id),
                    new XElement("name", this.User.ScreenName),
                    new XElement("screen_name", this.User.ScreenName)));
        }
    }
}
