// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace ControlLibrary
{
	/// <summary>
	/// 共通の小物関数
	/// </summary>
	public static class Libs
	{
		/// <summary>
		/// ストアアプリとして動いているなら、そのローカルフォルダを返す
		/// </summary>
		/// <param name="exePath">実行ファイルのパス</param>
		/// <param name="packageFamily">パッケージファミリ名</param>
		/// <param name="localPath">LocalState フォルダ、無ければ空</param>
		/// <returns>ストアアプリなら true</returns>
		public static bool GetStoreLocal(string exePath, string packageFamily, out string localPath)
		{
			localPath = string.Empty;
			string[] dirs = (exePath ?? string.Empty).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			if (!dirs.Any(d => string.Equals(d, "WindowsApps", StringComparison.OrdinalIgnoreCase)))
			{
				return false;
			}
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Packages", packageFamily, "LocalState");
			if (!Directory.Exists(path))
			{
				return false;
			}
			localPath = path;
			return true;
		}

		/// <summary>
		/// 文字列を数値にする、できなければ既定値
		/// </summary>
		public static int CheckValue(string text, int defaultValue)
		{
			return int.TryParse(text, out int n) ? n : defaultValue;
		}

		/// <summary>
		/// 文字列を返す、null なら既定値
		/// </summary>
		public static string CheckValue(string text, string defaultValue)
		{
			return text ?? defaultValue;
		}

		/// <summary>
		/// 引数を分ける。URL プロトコルで起動したときは、その文字列をコマンドラインとして分ける
		/// </summary>
		/// <param name="args">起動引数</param>
		/// <param name="urlPrefix">URL の接頭辞（例: exceldata-args:）</param>
		/// <param name="rest">接頭辞の後ろをデコードした文字列、無ければ空</param>
		/// <returns>引数の列</returns>
		public static IEnumerable<string> ArgumentSplit(string[] args, string urlPrefix, out string rest)
		{
			rest = string.Empty;
			if (args.Length != 1 || string.IsNullOrEmpty(urlPrefix) || !args[0].StartsWith(urlPrefix, StringComparison.OrdinalIgnoreCase))
			{
				return args;
			}
			rest = Uri.UnescapeDataString(args[0][urlPrefix.Length..]);

			List<string> list = new();
			StringBuilder sb = new();
			bool quote = false;
			bool started = false;
			foreach (char c in rest)
			{
				if (c == '"')
				{
					quote = !quote;
					started = true;
				}
				else if (c == ' ' && !quote)
				{
					if (started)
					{
						list.Add(sb.ToString());
						sb.Clear();
						started = false;
					}
				}
				else
				{
					sb.Append(c);
					started = true;
				}
			}
			if (started)
			{
				list.Add(sb.ToString());
			}
			return list;
		}

		/// <summary>
		/// 指定型の一番近い親（自身を含む）を探す
		/// </summary>
		/// <typeparam name="T">探す型</typeparam>
		/// <param name="current">開始要素</param>
		/// <returns>見つかった要素、無ければ null</returns>
		public static T? FindAncestor<T>(DependencyObject? current) where T : DependencyObject
		{
			while (current != null)
			{
				if (current is T found)
				{
					return found;
				}
				current = current is Visual || current is Visual3D
					? VisualTreeHelper.GetParent(current) ?? LogicalTreeHelper.GetParent(current)
					: LogicalTreeHelper.GetParent(current);
			}
			return null;
		}

		/// <summary>
		/// リストをホイール 1 段につき 3 行スクロールする
		/// </summary>
		/// <param name="listView">対象リスト</param>
		/// <param name="e">ホイールイベント</param>
		/// <returns>スクロールしたら true</returns>
		public static bool LVWheel(ListView? listView, MouseWheelEventArgs e)
		{
			if (listView == null || FindChild<ScrollViewer>(listView) is not ScrollViewer sv)
			{
				return false;
			}
			int lines = Math.Max(1, Math.Abs(e.Delta) / Mouse.MouseWheelDeltaForOneLine) * 3;
			for (int i = 0; i < lines; i++)
			{
				if (e.Delta > 0)
				{
					sv.LineUp();
				}
				else
				{
					sv.LineDown();
				}
			}
			return true;
		}

		/// <summary>
		/// 指定型の子孫を探す
		/// </summary>
		private static T? FindChild<T>(DependencyObject parent) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				if (child is T found)
				{
					return found;
				}
				if (FindChild<T>(child) is T deeper)
				{
					return deeper;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// アセンブリ関係
	/// </summary>
	public static class AssemblyData
	{
		/// <summary>
		/// 設定ファイルを置くフォルダを返す
		/// </summary>
		/// <param name="assembly">プログラムのアセンブリ</param>
		/// <param name="localPath">ストアアプリのフォルダ（空ならプログラムのフォルダ）</param>
		/// <returns>フォルダのパス</returns>
		public static string GetFilePath(Assembly assembly, string localPath)
		{
			if (!string.IsNullOrEmpty(localPath))
			{
				return localPath;
			}
			string? dir = string.IsNullOrEmpty(assembly.Location) ? null : Path.GetDirectoryName(assembly.Location);
			return string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir;
		}
	}

	/// <summary>
	/// 表示言語
	/// </summary>
	public static class Lang
	{
		/// <summary>
		/// UI カルチャを設定する
		/// </summary>
		/// <param name="name">"ja-JP"、"en-US" など、空ならシステムの言語</param>
		/// <returns>設定したカルチャ</returns>
		public static CultureInfo SetCultureInfo(string name)
		{
			CultureInfo culture = string.IsNullOrEmpty(name) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(name);
			Thread.CurrentThread.CurrentUICulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;
			return culture;
		}
	}

	/// <summary>
	/// メッセージボックス
	/// </summary>
	public static class MsgBox
	{
		/// <summary>
		/// メッセージボックスを表示する
		/// </summary>
		/// <param name="owner">親ウィンドウ（null 可）</param>
		/// <param name="text">本文</param>
		/// <param name="caption">タイトル</param>
		/// <param name="button">ボタン</param>
		/// <param name="image">アイコン</param>
		/// <returns>押されたボタン</returns>
		public static MessageBoxResult Show(Window? owner, string text, string caption, MessageBoxButton button, MessageBoxImage image)
		{
			return owner == null
				? MessageBox.Show(text, caption, button, image)
				: MessageBox.Show(owner, text, caption, button, image);
		}
	}
}
