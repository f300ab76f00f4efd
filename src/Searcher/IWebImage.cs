using PhotoCatcher.Downloader;

namespace PhotoCatcher.Searcher
{
    /// <summary>
    /// ネット上の画像を検索するためのインターフェイス。
    /// IEnumeratorを模倣しています。
    /// </summary>
    public interface IWebImage
    {
        /// <summary>
        /// 検索エンジンの名前。重複がない任意の文字列。
        /// DefinableCatcherの設定ファイルで対応づけるのでココ以外にも参照する。
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 検索を開始してからのページ数。
        /// 検索を開始した直後は0、最初のメソッドGetImagesを呼んだら1。
        /// </summary>
        int CurrentPage { get; }

        /// <summary>
        /// 画像を検索する。
        /// maxパラメータ（最大表示件数）は設けない。
        /// </summary>
        /// <returns>一度に取得できる検索結果を返す。（0 ～ 数十個）</returns>
        WebImage[] GetImages(string query);

        /// <summary>
        /// 同じ検索の結果をもっと取得する。
        /// </summary>
        /// <returns>検索に使った文字列とAPI_KEY等は記録しておく。</returns>
        bool MoveNext();

        /// <summary>
        /// 次の検索に備えてリセットする。
        /// </summary>
        void Reset();
    }
}
