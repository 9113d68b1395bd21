// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ControlLibrary
{
	/// <summary>
	/// ウィンドウメッセージ
	/// </summary>
	public enum WindowMessage
	{
		/// <summary>WM_NCLBUTTONDOWN</summary>
		NCLBUTTONDOWN = 0x00A1,
		/// <summary>WM_NCRBUTTONUP</summary>
		NCRBUTTONUP = 0x00A5,
		/// <summary>WM_SYSCOMMAND</summary>
		SYSCOMMAND = 0x0112,
	}

	/// <summary>
	/// WM_SYSCOMMAND のコマンド
	/// </summary>
	public enum SysCommand
	{
		/// <summary>サイズ変更</summary>
		SC_SIZE = 0xF000,
		/// <summary>移動</summary>
		SC_MOVE = 0xF010,
		/// <summary>最小化</summary>
		SC_MINIMIZE = 0xF020,
		/// <summary>最大化</summary>
		SC_MAXIMIZE = 0xF030,
		/// <summary>元に戻す</summary>
		SC_RESTORE = 0xF120,
	}

	/// <summary>
	/// Win32 API の呼び出し
	/// </summary>
	public static class Win32API
	{
		/// <summary>
		/// DPI 対応の種類
		/// </summary>
		public enum DPI_AWARENESS_CONTEXT
		{
			/// <summary>DPI 非対応</summary>
			UNAWARE = -1,
			/// <summary>システム DPI 対応</summary>
			SYSTEM_AWARE = -2,
			/// <summary>モニター毎 DPI 対応</summary>
			PER_MONITOR_AWARE = -3,
			/// <summary>モニター毎 DPI 対応 V2</summary>
			PROCESS_PER_MONITOR_AWARE_V2 = -4,
			/// <summary>DPI 非対応（GDI スケーリング）</summary>
			UNAWARE_GDISCALED = -5,
		}

		private const int HTCAPTION = 2;
		private const int HTSYSMENU = 3;
		private const int SC_MOUSEMENU = 0xF090;
		private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

		[DllImport("user32.dll", EntryPoint = "SetProcessDpiAwarenessContext")]
		private static extern bool NativeSetProcessDpiAwarenessContext(IntPtr value);

		[DllImport("user32.dll", EntryPoint = "SendMessageW")]
		private static extern IntPtr NativeSendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("dwmapi.dll")]
		private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int value, int size);

		/// <summary>
		/// プロセスの DPI 対応を設定する
		/// </summary>
		/// <param name="value">DPI 対応の種類</param>
		/// <returns>成功したら true</returns>
		public static bool SetProcessDpiAwarenessContext(DPI_AWARENESS_CONTEXT value)
		{
			try
			{
				return NativeSetProcessDpiAwarenessContext((IntPtr)(int)value);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// メッセージを送る
		/// </summary>
		public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			return NativeSendMessage(hWnd, msg, wParam, lParam);
		}

		/// <summary>
		/// システムメニューを開くメッセージなら独自のメニューを表示する
		/// </summary>
		/// <param name="show">メニュー表示処理</param>
		/// <param name="msg">メッセージ</param>
		/// <param name="wParam">WPARAM</param>
		/// <param name="handled">処理済みにしたら true</param>
		public static void SystemMenu(Action show, int msg, IntPtr wParam, ref bool handled)
		{
			int w = (int)wParam;
			bool open = msg switch
			{
				(int)WindowMessage.NCRBUTTONUP => w == HTCAPTION || w == HTSYSMENU,
				(int)WindowMessage.NCLBUTTONDOWN => w == HTSYSMENU,
				(int)WindowMessage.SYSCOMMAND => (w & 0xFFF0) == SC_MOUSEMENU,
				_ => false,
			};
			if (open)
			{
				show();
				handled = true;
			}
		}

		/// <summary>
		/// タイトルバーをダークモードにする
		/// </summary>
		/// <param name="window">対象ウィンドウ</param>
		/// <param name="dark">ダークなら true</param>
		public static void SetDarkModeCaption(Window window, bool dark)
		{
			IntPtr hwnd = new WindowInteropHelper(window).Handle;
			if (hwnd == IntPtr.Zero)
			{
				return;
			}
			int value = dark ? 1 : 0;
			try
			{
				_ = DwmSetWindowAttribute(hwnd, DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// ウィンドウ位置を文字列にする（left,top,width,height,state）
		/// </summary>
		/// <param name="window">対象ウィンドウ</param>
		/// <returns>位置の文字列</returns>
		public static string GetWindowPosition(Window window)
		{
			Rect r = window.RestoreBounds;
			if (window.WindowState == WindowState.Normal || r.IsEmpty)
			{
				r = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
			}
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
				r.Left, r.Top, r.Width, r.Height, (int)window.WindowState);
		}

		/// <summary>
		/// 文字列からウィンドウ位置を戻す
		/// </summary>
		/// <param name="position">GetWindowPosition の文字列</param>
		/// <param name="window">対象ウィンドウ</param>
		/// <param name="withSize">サイズも戻す</param>
		/// <param name="withState">最大化状態も戻す</param>
		public static void SetWindowPosition(string position, Window window, bool withSize, bool withState)
		{
			string[] parts = (position ?? string.Empty).Split(',');
			if (parts.Length < 5)
			{
				return;
			}
			double[] v = new double[4];
			for (int i = 0; i < 4; i++)
			{
				if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]) || double.IsNaN(v[i]))
				{
					return;
				}
			}
			if (!int.TryParse(parts[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out int state) || v[2] <= 0 || v[3] <= 0)
			{
				return;
			}
			Rect screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
				SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
			if (!screen.IntersectsWith(new Rect(v[0], v[1], v[2], v[3])))
			{
				return;
			}
			window.WindowStartupLocation = WindowStartupLocation.Manual;
			window.Left = v[0];
			window.Top = v[1];
			if (withSize)
			{
				window.Width = v[2];
				window.Height = v[3];
			}
			if (withState && state == (int)WindowState.Maximized)
			{
				window.WindowState = WindowState.Maximized;
			}
		}
	}
}
