/*
 * Saves the file at a web address into a local folder, under the name taken from the address's
 * last path segment. Proxy use is switched off, and any failure is ignored without a result to the
 * caller.
 */
using System;
using System.IO;
using System.Net;

namespace PhotoCatcher.Downloader
{
	/// <summary>
	/// DownloadToLocal の概要の説明です。
	/// </summary>
	public class DownloadToLocal
	{
		public DownloadToLocal()
		{
		}

        public void DownloadToFile(string address, string localFilePath)
        {
            WebClient imagewc = new WebClient();
            imagewc.Proxy = null;

            try
            {
                string fileName = Path.GetFileName(address.Substring(address.LastIndexOf("/")+1));
                // A last segment of "." or ".." would name the folder itself or its parent, so
                // nothing is saved.
                if (fileName == "." || fileName == "..") return;
                imagewc.DownloadFile(address, localFilePath + "\\" + fileName);
            }
            catch { }
            finally
            {
                try
                {
                    if (imagewc != null)
                    {
                        imagewc.Dispose();
                    }
                }
                catch { }
            }
        }
	}
}
