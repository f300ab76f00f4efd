/*
 * Static helpers that fetch web content with WebClient or WebRequest: saving a URL to a file or
 * folder, loading it as an Image, or reading it as text in a named encoding. URLDownloadToFolder
 * derives a file name and hands off to URLDownloadToFile, which creates the target folder when
 * needed. Every helper catches its own exceptions and reports failure through its return value
 * (false, null or an empty string) after logging the error. Each one closes the streams and
 * clients it opened in a finally block.
 */
using System;
using System.Text;
using System.Drawing;
using System.Net;
using System.IO;

namespace PhotoCatcher.Downloader
{
    /// <summary>
    /// Downloader の概要の説明です。
    /// </summary>
    class Downloader
    {
        /// <summary>
        /// Encoding names for the encoding parameter of URLDownloadToString and GetHtmlSource,
        /// which pass them to Encoding.GetEncoding.
        /// </summary>
        public static String sjisEnc = "Shift_JIS";
        public static String eucjpEnc = "EUC-JP";
        public static String utf8Enc = "UTF-8";

        public Downloader()
        {
        }

        // ダウンロードは成功したかどうか
        // url:ダウンロードするファイルのURLを指定する　localFileNameは保存するファイルのパスを指定する
        public static bool URLDownloadToFile(string url, string localFilePath)
        {
            WebClient client  = null;
            try
            {
                client = new WebClient();

                // An address without a scheme, such as "example.com/a.jpg", is treated as plain
                // HTTP.
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    url = "http://" + url;
                }
                
                // The folder is everything before the last backslash, e.g. "C:\img\a.jpg" gives
                // "C:\img"; a path with no backslash makes Substring throw, which the catch turns
                // into false.
                string downDir = localFilePath.Substring(0, localFilePath.LastIndexOf("\\"));
                if (!Directory.Exists(downDir))
                {
                    Directory.CreateDirectory(downDir);
                }
                client.DownloadFile(url, localFilePath);

            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                return false;
            }
            finally
            {
                try
                {
                    if (client != null)
                    {
                        client.Dispose();
                    }
                }
                catch { }
            }
            // Reached only when DownloadFile completed without throwing.
            return true;
        }

        public static bool URLDownloadToFolder(string url, string localFolder)
        {
            try
            {
                int i = url.LastIndexOf("/");
                if (i < 0) return false;

                string file_name = Path.GetFileName(url.Substring(i + 1));
                if (file_name.Length == 0 || file_name == "." || file_name == "..") return false;

                // An empty localFolder throws here on index -1 and ends in the catch with false.
                if (localFolder[localFolder.Length - 1] != '\\')
                    localFolder += '\\';

                return Downloader.URLDownloadToFile(url, localFolder + file_name);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.StackTrace);
                return false;
            }
        }

        // ファイルを読み込んでImageを返す
        public static Image URLDownloadToImage(string url)
        {
            Image image = null;
            WebClient client = null;
            Stream imageStream = null;
            try
            {
                client = new WebClient();
                imageStream = client.OpenRead(url);
                // A copy, because an image read from a stream needs that stream open while it lives.
                using (Image loaded = Image.FromStream(imageStream)) image = new Bitmap(loaded);
            }
            catch
            {
                try
                {
                    // The retry escapes percent signs first, because doing "+" first would turn
                    // its "%252B" into "%25252B" on the next replace. Example: "a+b%20c" becomes
                    // "a%252Bb%2520c".
                    url = url.Replace("%", "%25");
                    url = url.Replace("+", "%252B");
                    // The same WebClient is reused for the retry, once the first response is closed.
                    if (imageStream != null) imageStream.Close();
                    imageStream = client.OpenRead(url);
                    using (Image loaded = Image.FromStream(imageStream)) image = new Bitmap(loaded);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.StackTrace);
                    System.Diagnostics.Trace.WriteLine("Thumbnail die: ==> " + url);
                    // The finally block still closes the stream and disposes the client before
                    // null reaches the caller.
                    return null;
                }
            }
            finally
            {
                if (imageStream != null)
                {
                    imageStream.Close();
                }
                if (client != null)
                {
                    client.Dispose();
                }
            }
            return image;
        }

        public static string URLDownloadToString(string url, string encoding)
        {
            string result = "";
            WebRequest req = null;
            HttpWebResponse response = null;
            Stream resStream = null;
            StreamReader sr = null;
            try
            {
                req = WebRequest.Create(url);
                // The cast needs an HTTP response; any other kind throws InvalidCastException and
                // ends in the empty-string result.
                response = (HttpWebResponse)req.GetResponse();
                resStream = response.GetResponseStream();
                sr = new StreamReader(resStream, Encoding.GetEncoding(encoding));
                result = sr.ReadToEnd();
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine(err.Message);
                // An empty string signals failure, so callers cannot tell it apart from a page
                // with an empty body.
                return "";
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                    response = null;
                }
                if (resStream != null)
                {
                    resStream.Close();
                    resStream = null;
                }
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
                if (req != null)
                {
                    req = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Gives the same kind of result as URLDownloadToString but reads through
        /// WebClient.OpenRead; failures likewise return an empty string.
        /// </summary>
        public static string GetHtmlSource(string url, string encoding)
        {
            string html = "";
            WebClient wc = null;
            Stream st = null;
            StreamReader sr = null;
            try
            {
                wc = new WebClient();
                st = wc.OpenRead(url);
                sr = new StreamReader(st, Encoding.GetEncoding(encoding));
                html = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                return "";
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
                if (st != null)
                {
                    st.Close();
                    st = null;
                }
                if (wc != null)
                {
                    wc.Dispose();
                    wc = null;
                }
            }
            return html;
        }
    } // class Downloader
}
