/*
 * Runs a keyword image search against Google Images' Japanese site one result page at a time, and
 * turns each hit into a WebImageDL holding a thumbnail address, a full-size address and a caption.
 * GetImages builds the request address from a template and adds the size filter through
 * matchingSize. It then downloads the page as Shift_JIS text, cuts it into records with
 * dividedString, and keeps only hits that pass matchingExtensions. Paging state lives in
 * currentPage and hasNext: GetImages sets hasNext from the page it read, MoveNext advances only
 * while that flag is set, and Reset returns to the first page.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections;
using System.Web;

namespace PhotoCatcher.AutoDownloader
{
    /// <summary>
    /// 画像検索をします。
    /// </summary>
    public class AutoSearcher : IWebImageDL
    {
        /// <summary>
        /// Used both to decode downloaded pages in readPage and to percent-encode the query in
        /// GetImages.
        /// </summary>
        private static Encoding sjisEnc = Encoding.GetEncoding("Shift_JIS");
        /// <summary>
        /// Decoding used by readPage_EUC_JP.
        /// </summary>
        private static Encoding eucjpEnc = Encoding.GetEncoding("EUC-JP");

        /// <summary>
        /// Zero-based page index; the request's start offset is this times 20, and CurrentPage
        /// reports it one-based.
        /// </summary>
        private int currentPage;
        /// <summary>
        /// Set by GetImages from the last page it read; MoveNext checks it before advancing.
        /// </summary>
        private bool hasNext;
        /// <summary>
        /// Rebuilt from the template on every GetImages call and then extended by matchingSize; its
        /// {0} and {1} placeholders are filled by String.Format.
        /// </summary>
        private string url;

        /// <summary>
        /// Size keywords read by matchingSize; a value outside its cases adds nothing to the
        /// request.
        /// </summary>
        private string[] size = new string[6];
        /// <summary>
        /// File-type keywords ("Jpeg", "Gif", "Png", "Bmp", "Tiff") read by matchingExtensions; any
        /// other value matches nothing.
        /// </summary>
        private string[] extenstions = new string[5];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="size">サイズ指定</param>
        /// <param name="extenstions">拡張子指定</param>
        public AutoSearcher(string[] size, string[] extenstions)
        {
            // The caller's arrays are stored by reference, so changes the caller makes to them
            // later affect the searches that follow.
            this.size = size;
            this.extenstions = extenstions;

            // Starts at page zero with no next page known.
            Reset();
        }

        /// <summary>
        /// ページを読みこみます。
        /// </summary>
        /// <param name="u">フェッチ先URL</param>
        /// <returns>レスポンス</returns>
        private string readPage(string u)
        {
            // Any failure while opening or reading returns an empty string; GetImages then finds
            // no records and sets hasNext to false.
            string ret = "";
            WebClient wc = null;
            Stream st = null;
            StreamReader sr = null;
            try
            {
                wc = new WebClient();
                st = wc.OpenRead(u);
                sr = new StreamReader(st, sjisEnc);
                ret = sr.ReadToEnd();
            }
            catch
            {
                // The finally block still runs after this return and closes whatever was opened.
                return "";
            }
            finally
            {
                // Each object is null-checked because the failure may happen before it is
                // assigned, and they are closed in the reverse order of opening.
                if (sr != null)
                    sr.Close();
                if (st != null)
                    st.Close();
                if (wc != null)
                    wc.Dispose();
            }
            return ret;
        }
        /// <summary>
        /// ページを読みこみます。
        /// </summary>
        /// <param name="u">フェッチ先URL</param>
        /// <returns>レスポンス</returns>
        private string readPage_EUC_JP(string u)
        {
            // Same steps as readPage, but the response is decoded as EUC-JP instead of Shift_JIS.
            string ret = "";
            WebClient wc = null;
            Stream st = null;
            StreamReader sr = null;
            try
            {
                wc = new WebClient();
                st = wc.OpenRead(u);
                sr = new StreamReader(st, eucjpEnc);
                ret = sr.ReadToEnd();
            }
            catch
            {
                return "";
            }
            finally
            {
                if (sr != null)
                    sr.Close();
                if (st != null)
                    st.Close();
                if (wc != null)
                    wc.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// 指定した区切り文字でデータを分割し、リストとして返します。
        /// </summary>
        /// <param name="s">分割対象の文字列</param>
        /// <param name="sep">区切り文字</param>
        /// <returns>単語のリスト</returns>
        private ArrayList dividedString(string s, string sep)
        {
            int si;
            int ei;
            int sepLen = sep.Length;
            ArrayList ret = new ArrayList();
            // Skips the first piece on purpose: the text before the first separator is never added,
            // and the text after the last one is. So "aXbXc" split on "X" yields "b" and "c", and an
            // input with no separator yields an empty list.
            for (si = 0; (ei = s.IndexOf(sep, si)) != -1; si = ei + sepLen)
            {
                // This check relies on si being 0 only on the first pass, which holds while sep is
                // non-empty; for "XaXb" the empty piece before the first "X" is dropped, giving
                // "a" and "b".
                if (si == 0) continue;
                ret.Add(s.Substring(si, ei - si));
            }
            if (si != 0) ret.Add(s.Substring(si));
            return ret;
        }

        /// <summary>
        /// 画像URLの拡張子が拡張子指定にあっているかどうかを判定し、
        /// 結果を返します。
        /// </summary>
        /// <param name="largeUrl">image URL</param>
        /// <returns>指定した拡張子である場合はtrue、それ以外はfalseを返す</returns>
        private bool matchingExtensions(string largeUrl)
        {
            // Only all-lower and all-upper spellings are listed, so a mixed-case suffix such as
            // ".Jpg" does not match.
            string[] jpegExtensions =
            {
                ".jpg",".jpeg",".JPG",".JPEG"  
            };
            string[] bmpExtensions =
            {
                ".bmp",".BMP"  
            };
            string[] pngExtensions =
            {
                ".png",".PNG"  
            };
            string[] gifExtensions =
            {
                ".gif",".GIF"  
            };
            string[] tiffExtensions =
            {
                ".tif",".tiff",".TIF",".TIFF"
            };

            // The first chosen type with a suffix found anywhere in the address returns true; the
            // suffix need not be at the end, so "x.jpg.html" counts as Jpeg, and IndexOf > 0
            // ignores a match at position 0.
            foreach (string s in extenstions)
            {
                switch (s)
                {
                    case "Jpeg":
                        foreach (string i in jpegExtensions)
                        {
                            if (largeUrl.IndexOf(i) > 0)
                                return true;
                        }
                        break;
                    case "Gif":
                        foreach (string i in gifExtensions)
                        {
                            if (largeUrl.IndexOf(i) > 0)
                                return true;
                        }
                        break;
                    case "Png":
                        foreach (string i in pngExtensions)
                        {
                            if (largeUrl.IndexOf(i) > 0)
                                return true;
                        }
                        break;
                    case "Bmp":
                        foreach (string i in bmpExtensions)
                        {
                            if (largeUrl.IndexOf(i) > 0)
                                return true;
                        }
                        break;
                    case "Tiff":
                        foreach (string i in tiffExtensions)
                        {
                            if (largeUrl.IndexOf(i) > 0)
                                return true;
                        }
                        break;
                }
            }
            return false; // 一致する文字列がない場合
        }

        /// <summary>
        /// googleに投げる際のサイズ指定部を作成
        /// </summary>
        public void matchingSize()
        {
            // Expects url to hold the template already, as GetImages arranges. The first keyword
            // opens the imgsz parameter and later ones join it with "|"; for {"small", "xlarge"}
            // this appends "&imgsz=small|xlarge".
            foreach (string s in size)
            {
                switch (s)
                {
                    #region サイズ指定
                    case "all":
                        break;
                    case "icon":
                        if (url.IndexOf("&imgsz=") == -1) url += "&imgsz=icon";
                        else url += "|icon";
                        break;
                    case "small":
                        if (url.IndexOf("&imgsz=") == -1) url += "&imgsz=small";
                        else url += "|small";
                        break;
                    case "large":
                        if (url.IndexOf("&imgsz=") == -1) url += "&imgsz=medium|large";
                        else url += "|medium|large";
                        break;
                    case "xlarge":
                        if (url.IndexOf("&imgsz=") == -1) url += "&imgsz=xlarge";
                        else url += "|xlarge";
                        break;
                    case "xxlarge":
                        if (url.IndexOf("&imgsz=") == -1) url += "&imgsz=xxlarge";
                        else url += "|xxlarge";
                        break;
                    #endregion
                }//switch
            }
        }

        /// <summary>
        /// ページ内のイメージを取得してきます。
        /// </summary>
        /// <param name="query">キーワード</param>
        /// <returns>イメージリスト</returns>
        public WebImageDL[] GetImages(string query)
        {
            // Resetting url on every call keeps size parameters from earlier calls from piling up.
            url = "http://images.google.co.jp/images?hl=ja&q={0}&start={1}&filter=0&safe=off";
            ArrayList ret = new ArrayList();

            //初期化
            string thumbnailURL = "";
            string largeURL = "";
            string comment = "";
            int count = 0;
            // Marks that field 13 of the current record was reached.
            bool Flg = false;

            // Must run before String.Format, because it extends the template that is formatted.
            matchingSize();

            // An empty query sends no request, leaves hasNext unchanged, and returns an empty
            // array.
            if (query != "")
            {
                // The start offset is the page index times 20, so index 2 asks for start=40. The
                // query is percent-encoded from its Shift_JIS bytes.
                string search_result = readPage(String.Format(url,
                    HttpUtility.UrlEncode(query, sjisEnc), currentPage * 20));
                // Each hit's record follows a "dyn.Img" marker; the last one runs to the end of
                // the page.
                foreach (string s in dividedString(search_result, "dyn.Img"))
                {
                    // Field 0 is the text between the first and second quoted-comma separators.
                    // Fields 1 to 5, 8 to 10 and 13 are stored, and only 1, 2, 10 and 13 are read
                    // below.
                    string[] element = new string[14];
                    count = 0;
                    foreach (string dsi in dividedString(s, "\",\""))
                    {
                        // count is reset at each record, so a record with fewer than 14 fields
                        // does not shift the field numbers of the records after it.
                        switch (count)
                        {
                            case 1:
                                element[1] = dsi;
                                break;
                            case 2:
                                element[2] = dsi;
                                break;
                            case 3:
                                element[3] = dsi;
                                break;
                            case 4:
                                element[4] = dsi;
                                break;
                            case 5:
                                element[5] = dsi;
                                break;
                            case 8:
                                element[8] = dsi;
                                break;
                            case 9:
                                element[9] = dsi;
                                break;
                            case 10:
                                element[10] = dsi;
                                break;
                            case 13:
                                element[13] = dsi;
                                Flg = true;
                                break;
                        }
                        // After field 13 the numbering starts again at 0, so in a record with more
                        // than 14 fields, later pieces overwrite fields 1 onward.
                        if (Flg)
                        {
                            count = 0;
                            Flg = false;
                        }
                        else count++;
                    }

                    // The thumbnail address is field 13, then "?q=tbn:", then fields 1 and 2; a
                    // field the record did not fill is joined as an empty string.
                    thumbnailURL = element[13] + "?q=tbn:" + element[1] + element[2];
                    largeURL = element[2];
                    comment = element[10];

                    // Only hits whose full-size address matches one of the chosen file types are
                    // kept. A record too short to fill field 2 has no address and is skipped.
                    if (largeURL != null && matchingExtensions(largeURL))
                    {

                        ret.Add(new WebImageDL(thumbnailURL,
                            largeURL,
                            comment));
                    }
                }

                // A next page is assumed only when the bold "次へ" link text appears; a failed
                // download yields an empty page and so false.
                hasNext = search_result.IndexOf("<b>次へ</b>") != -1;
            }

            // Passing the element type makes ToArray build a typed WebImageDL array, which is
            // empty when nothing matched.
            return (WebImageDL[])ret.ToArray(typeof(WebImageDL));
        }

        /// <summary>
        /// 現在のページ
        /// </summary>
        public int CurrentPage
        {
            get
            {
                // Reported one-based, so the first page reads as 1.
                return currentPage + 1;
            }
        }
        /// <summary>
        /// 検索エンジン名
        /// </summary>
        public string Name
        {
            get
            {
                return "Google";
            }
        }
        /// <summary>
        /// ページ送り
        /// </summary>
        /// <returns>成否</returns>
        public bool MoveNext()
        {
            // Without a known next page the index stays where it is and false is returned;
            // GetImages must be called again to fetch the new page.
            if (hasNext)
                currentPage += 1;
            return hasNext;
        }
        /// <summary>
        /// 現在のページをリセットします。
        /// </summary>
        public void Reset()
        {
            // Called by the constructor, and also clears the state so a new query starts from the
            // first page.
            hasNext = false;
            currentPage = 0;
        }
    }
}
