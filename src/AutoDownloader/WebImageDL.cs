/*
 * Holds the three addresses of one image search result: a small image for the thumbnail, a large
 * image to save, and a detail page to open, all fixed in the constructor.
 */
namespace PhotoCatcher.AutoDownloader
{
    public class WebImageDL
    {
        string smallImage;
        string largeImage;
        string page;

        public WebImageDL(string s, string l, string p)
        {
            this.smallImage = s;
            this.largeImage = l;
            this.page = p;
        }

        public string SmallImageURL
        {
            get
            {
                return smallImage;
            }
        }
        public string LargeImageURL
        {
            get
            {
                return largeImage;
            }
        }
        public string DetailPageURL
        {
            get
            {
                return page;
            }
        }
    }
}
