/*
 * Offers a fixed list of four boards to the host through an MEF export. Each entry is written as
 * url|title. Service.ParseUrl parses the URL, entries it rejects are dropped, and the remaining
 * boards go to the handler in one call.
 */
namespace Ixrodor.Providers.Twitter {
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    [Export(typeof(Provider))]
    internal class TwitterProvider : Provider {
        public override string Title {
            get { return "Twitter"; }
        }

        public override string ToString() {
            return "twitter.com";
        }

        protected override void CreateBoardMenuImpl(BoardMenuHandler handler) {
            string[] boardUrls = {
                "http://twitter.com/twtv|Twitter テレビ実況",
                "http://twitter.com/twradioam|Twitter AMラジオ実況",
                "http://twitter.com/twradiofm|Twitter FMラジオ実況",
                "http://twitter.com/twmisc|Twitter その他",
            };
            var list = new List<BoardInfo>();
            foreach (string boardUrl in boardUrls) {
                string[] urlTitle = boardUrl.Split('|');
                string url = urlTitle[0];
                string title = urlTitle[1];
                BoardDesc? bd;
                ArticleDesc? ad;
                var service = Service.ParseUrl(url, out bd, out ad);
                if (service != null) {
                    // bd is assumed to hold a value whenever a service is returned, since .Value
                    // throws otherwise.
                    list.Add(new BoardInfo(service, bd.Value, title, null));
                }
            }
            handler(list.ToArray(), null);
        }
    }
}
