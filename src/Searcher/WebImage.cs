/*
 * Holds one image search result as three read-only URLs fixed by the constructor: small image,
 * large image and detail page.
 */
namespace PhotoCatcher.Searcher
{
	/// <summary>
	/// 1枚の画像の検索結果
	/// </summary>
	public class WebImage
	{
		public WebImage(string s, string l, string p)
		{
			smallImage=s; largeImage=l; page=p;
		}

		private string smallImage, largeImage, page;

		public string SmallImageURL {get{return smallImage;}}
		public string LargeImageURL {get{return largeImage;}}
		public string DetailPageURL {get{return page;}}
	}
}
