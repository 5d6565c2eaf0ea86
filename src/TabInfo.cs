namespace QuickLauncher
{
    /// <summary>
    /// タブ情報1件分を表すクラス。
    /// </summary>
    public class TabInfo
    {
        /// <summary>
        /// タブID（GUIDなど一意な値を推奨）。
        /// </summary>
        public string Id { get; set; } = "";

        /// <summary>
        /// タブ表示名。
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// タブ順序（0から始まる番号）。
        /// </summary>
        public int Order { get; set; } = 0;
    }
}
