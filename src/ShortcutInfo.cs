namespace QuickLauncher
{
    /// <summary>
    /// ショートカット情報1件分を表すクラス。
    /// </summary>
    public class ShortcutInfo
    {
        /// <summary>
        /// ショートカットの名前（表示用）。
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// ターゲットとなるファイルやURLのパス。
        /// </summary>
        public string TargetPath { get; set; } = "";

        /// <summary>
        /// 起動時に渡す引数（省略可能）。
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// 作業ディレクトリ（省略可能）。
        /// </summary>
        public string WorkingDirectory { get; set; } = "";

        /// <summary>
        /// アイコンのファイルパス（省略可能）。
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// 表示順（タブ内での並び順等に利用）。
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// URLリンクかどうか（省略可能、デフォルトfalse）。
        /// </summary>
        public bool IsUrl { get; set; } = false;

        /// <summary>
        /// 所属タブID（省略可能、空ならデフォルトタブ）。
        /// </summary>
        public string TabId { get; set; } = "";
    }
}
