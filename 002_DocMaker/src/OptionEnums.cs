namespace DocMaker
{
    /// <summary>
    /// The explicit values fix each member's number, so reordering the members does not change what
    /// a number means.
    /// </summary>
    public enum CaptureStartAction
    {
        /// <summary>
        /// With this value, the window is left as it is.
        /// </summary>
        None = 0,
        Minimize = 1, //最小化。
        /// <summary>
        /// The same explicit numbering applies to ImageDirectoryMethod and ImageNumberingRule
        /// below.
        /// </summary>
        Hide = 2, //タスクトレイに格納。
    }

    /// <summary>
    /// 画像の配置方法の種類。
    /// </summary>
    public enum ImageDirectoryMethod
    {
        /// <summary>
        /// %TEMP% フォルダに出力。
        /// </summary>
        Windows = 0, 
        /// <summary>
        /// 作成するドキュメントと同じフォルダに出力。
        /// </summary>
        Document = 1, 
        /// <summary>
        /// ユーザ指定フォルダに出力。
        /// </summary>
        User = 2,
        /// <summary>
        /// 画像出力しない。
        /// </summary>
        None = 3,
    }

    /// <summary>
    /// 画像の番号付けの種類。
    /// </summary>
    public enum ImageNumberingRule
    {
        /// <summary>
        /// 画像の集合が変化するたびにリセットする。
        /// </summary>
        AutoReset = 0,
        /// <summary>
        /// リセットせず更新する。
        /// </summary>
        Increment = 1,
    }
}
