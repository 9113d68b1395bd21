// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
using System.Reflection;
using System.Windows.Media.Imaging;

namespace ControlLibrary
{
	/// <summary>
	/// バージョン情報ダイアログに渡す情報
	/// </summary>
	public class VersionInfo
	{
		private readonly Version _version;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="assembly">バージョンを取るアセンブリ</param>
		public VersionInfo(Assembly assembly)
		{
			_version = assembly.GetName().Version ?? new Version(1, 0, 0);
		}

		/// <summary>
		/// タイトル
		/// </summary>
		public string Title { get; set; } = string.Empty;

		/// <summary>
		/// 配布ページの URL
		/// </summary>
		public string VectorUrl { get; set; } = string.Empty;

		/// <summary>
		/// 著作権表示
		/// </summary>
		public string Copyright { get; set; } = string.Empty;

		/// <summary>
		/// アイコン画像
		/// </summary>
		public BitmapImage? IconImage { get; set; }

		/// <summary>
		/// ダークモードで表示する
		/// </summary>
		public bool DarkMode { get; set; }

		/// <summary>
		/// システムの設定に合わせる
		/// </summary>
		public bool AutoMode { get; set; }

		/// <summary>
		/// バージョン文字列（例: 1.0.0）
		/// </summary>
		public string VersionStr => $"{_version.Major}.{_version.Minor}.{Math.Max(0, _version.Build)}";

		/// <summary>
		/// バージョン番号（major*10000 + minor*100 + build）
		/// </summary>
		public int VersionNum => _version.Major * 10000 + _version.Minor * 100 + Math.Max(0, _version.Build);
	}
}
