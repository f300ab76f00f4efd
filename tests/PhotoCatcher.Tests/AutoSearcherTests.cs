/*
 * Checks AutoSearcher's paging, size and extension filters and page parsing, with Stand.Start run
 * first, plus a one-off local server for a hand-written page. AllPages follows the same loop as
 * the download worker: fetch a page, then go on while MoveNext reports another.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PhotoCatcher.AutoDownloader;
using Xunit;

namespace PhotoCatcher.Tests
{
    public class AutoSearcherTests
    {
        static readonly string[] AllTypes = { "Jpeg", "Gif", "Png", "Bmp", "Tiff" };

        public AutoSearcherTests()
        {
            Stand.Start();
        }

        static List<WebImageDL> AllPages(AutoSearcher searcher, string query)
        {
            List<WebImageDL> hits = new List<WebImageDL>();
            do hits.AddRange(searcher.GetImages(query)); while (searcher.MoveNext());
            return hits;
        }

        [Fact]
        public void JapaneseKeywordIsFoundPageAfterPageWithLoadableThumbnails()
        {
            AutoSearcher searcher = new AutoSearcher(new[] { "all" }, AllTypes);
            // The query spans two pages, 20 hits then 4, so 24 in all; MoveNext is false on the
            // last page and leaves CurrentPage at 2, and Reset returns to 1.
            Assert.Equal(20, searcher.GetImages("花").Length);
            Assert.True(searcher.MoveNext());
            WebImageDL[] second = searcher.GetImages("花");
            Assert.Equal(4, second.Length);
            Assert.False(searcher.MoveNext());
            Assert.Equal(2, searcher.CurrentPage);
            Assert.EndsWith("/image/flower24.jpg", second[3].LargeImageURL);
            using (System.Drawing.Image thumb = Form1.downloadImage(second[3].SmallImageURL)) Assert.NotNull(thumb);

            searcher.Reset();
            Assert.Equal(1, searcher.CurrentPage);
        }

        [Fact]
        public void ExtensionFilterKeepsOnlyChosenTypes()
        {
            List<WebImageDL> hits = AllPages(new AutoSearcher(new[] { "all" }, new[] { "Png", "Gif" }), "flower");
            // Compares the last six characters of each URL; each chosen type recurs every fifth
            // number, and an empty extension list gives no hits.
            Assert.Equal(new[] { "02.png", "03.gif", "07.png", "08.gif", "12.png", "13.gif", "17.png", "18.gif", "22.png", "23.gif" },
                hits.Select(h => h.LargeImageURL.Substring(h.LargeImageURL.Length - 6)));
            Assert.Empty(new AutoSearcher(new[] { "all" }, new string[0]).GetImages("flower"));
        }

        [Fact]
        public void SizeFiltersAreJoinedAndLargeTakesMediumToo()
        {
            // Fixed counts: icon with xxlarge gives 5, large alone 10, all with xlarge 3.
            Assert.Equal(5, AllPages(new AutoSearcher(new[] { "icon", "xxlarge" }, AllTypes), "flower").Count);
            Assert.Equal(10, AllPages(new AutoSearcher(new[] { "large" }, AllTypes), "flower").Count);
            Assert.Equal(3, AllPages(new AutoSearcher(new[] { "all", "xlarge" }, AllTypes), "flower").Count);
        }

        static string Record(string large)
        {
            string[] fields = new string[16];
            fields[3] = large;
            return "dyn.Img(\"" + string.Join("\",\"", fields) + "\");\n";
        }

        [Fact]
        public void ShortRecordIsSkippedAndTheRecordsAroundItAndTheLastAreKept()
        {
            // The middle call has only two fields and must be skipped without losing the records
            // on either side of it.
            string page = "<script>\n" + Record("http://h/a.jpg") + "dyn.Img(\"\",\"x\");\n" + Record("http://h/b.png") + "</script>\n";
            // Port 0 lets the system pick a free port; the server reads request lines up to the
            // blank one and answers once.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream net = client.GetStream())
                {
                    StreamReader request = new StreamReader(net);
                    while (!string.IsNullOrEmpty(request.ReadLine())) { }
                    // Content-Length is a character count, equal to the byte count because the
                    // page is plain ASCII.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + page.Length + "\r\n\r\n" + page);
                    net.Write(answer, 0, answer.Length);
                }
            });
            // Every request goes through this proxy, so the searcher's fetch reaches the local
            // server whatever host it names; Stand.Start runs again afterwards, as in the
            // constructor.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                Assert.Equal(new[] { "http://h/a.jpg", "http://h/b.png" },
                    new AutoSearcher(new[] { "all" }, AllTypes).GetImages("x").Select(h => h.LargeImageURL));
            }
            finally { listener.Stop(); Stand.Start(); }
        }

        [Fact]
        public void FailedFetchOrEmptyQueryGivesNoHitsAndNoNextPage()
        {
            AutoSearcher searcher = new AutoSearcher(new[] { "all" }, AllTypes);
            // An empty query gives no hits; with the proxy moved where the fetch fails, GetImages
            // returns none and MoveNext reports no next page.
            Assert.Empty(searcher.GetImages(""));
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", 9);
            try
            {
                Assert.Empty(searcher.GetImages("flower"));
                Assert.False(searcher.MoveNext());
            }
            finally { Stand.Start(); }
        }
    }
}
