// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Win32;

namespace ControlLibrary
{
	/// <summary>
	/// システムのライト／ダーク設定をウィンドウに当てる
	/// </summary>
	public class ColorTheme
	{
		private const int WM_SETTINGCHANGE = 0x001A;

		/// <summary>ダーク時の背景色</summary>
		internal static readonly Color DarkBack = Color.FromRgb(0x20, 0x20, 0x20);

		private bool _saved;
		private object? _background;
		private object? _foreground;

		/// <summary>
		/// 起動時の初期化（ここでは何もしない）
		/// </summary>
		/// <returns>常に true</returns>
		public static bool DllHook(bool a, bool b)
		{
			return true;
		}

		/// <summary>
		/// システムのアプリ設定がダークなら true
		/// </summary>
		internal static bool IsSystemDark()
		{
			using RegistryKey? key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
			return key?.GetValue("AppsUseLightTheme") is int v && v == 0;
		}

		/// <summary>
		/// ウィンドウにシステムのテーマを当てる
		/// </summary>
		/// <param name="window">対象ウィンドウ</param>
		public void Setup(Window window)
		{
			if (!_saved)
			{
				_background = window.ReadLocalValue(Control.BackgroundProperty);
				_foreground = window.ReadLocalValue(Control.ForegroundProperty);
				_saved = true;
			}
			bool dark = IsSystemDark();
			if (new WindowInteropHelper(window).Handle != IntPtr.Zero)
			{
				Win32API.SetDarkModeCaption(window, dark);
			}
			if (dark)
			{
				window.Background = new SolidColorBrush(DarkBack);
				window.Foreground = Brushes.White;
			}
			else
			{
				Restore(window, Control.BackgroundProperty, _background);
				Restore(window, Control.ForegroundProperty, _foreground);
			}
		}

		/// <summary>
		/// テーマ変更のメッセージなら当て直す
		/// </summary>
		/// <param name="window">対象ウィンドウ</param>
		/// <param name="msg">メッセージ</param>
		/// <param name="lParam">LPARAM</param>
		/// <returns>テーマが変わったら true</returns>
		public bool CheckTheme(Window window, int msg, nint lParam)
		{
			if (msg != WM_SETTINGCHANGE || lParam == 0 || Marshal.PtrToStringUni(lParam) != "ImmersiveColorSet")
			{
				return false;
			}
			Setup(window);
			return true;
		}

		/// <summary>
		/// 元の値に戻す
		/// </summary>
		private static void Restore(Window window, DependencyProperty dp, object? value)
		{
			if (value == null || value == DependencyProperty.UnsetValue)
			{
				window.ClearValue(dp);
			}
			else
			{
				window.SetValue(dp, value);
			}
		}
	}
}
