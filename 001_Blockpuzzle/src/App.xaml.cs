/*
 * Starts the WPF application and shows its about dialog. OnStartup sets per-monitor DPI awareness,
 * resolves the working path depending on whether it runs as a store package, picks a UI culture
 * from command-line switches, loads user settings and then shows the main window. AboutDlg fills
 * the shared version info with a title, link, icon and display flags before showing the dialog
 * over the given window handle.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using ControlLibrary;
using Blockpuzzle.Properties;

namespace Blockpuzzle
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// 実パス名
		/// </summary>
		public static string WorkPath { get; private set; } = string.Empty;

		/// <summary>
		/// ストア版フラグ
		/// </summary>
		public static bool StoreApp { get; private set; } = false;

		/// <summary>
		/// Application 情報
		/// </summary>

		public static VersionInfo VerInfo { get; private set; } = new VersionInfo( Assembly.GetExecutingAssembly() );

		/// <summary>
		/// アプリケーション開始
		/// </summary>
		/// <param name="e">初期化イベントデータ</param>
		protected override void OnStartup( StartupEventArgs e )
		{
			// Set before the main window is constructed, so that window is created per-monitor
			// aware.
			Win32API.SetProcessDpiAwarenessContext( Win32API.DPI_AWARENESS_CONTEXT.PROCESS_PER_MONITOR_AWARE_V2 );
			base.OnStartup( e );

			// 実パスを取得
			StoreApp = Libs.GetStoreLocal( Environment.GetCommandLineArgs()[0], "YOUR_PACKAGE_FAMILY_NAME", out string localPath );
			WorkPath = AssemblyData.GetFilePath( Assembly.GetExecutingAssembly(), localPath );
			// コマンドラインパラメータの取得
			string cultureName = string.Empty;
			// Later switches win, so "/en /ja" gives ja-JP; unknown switches are ignored, and with
			// no switch cultureName stays empty when passed to Lang.SetCultureInfo.
			foreach( string param in e.Args )
			{
				switch( param.ToLower() )
				{
				case "/ja":
					cultureName = "ja-JP";
					break;

				case "/en":
					cultureName = "en-US";
					break;
				}
			}
			Blockpuzzle.Properties.Resources.Culture = Lang.SetCultureInfo( cultureName );

			// ユーザー設定の読み込み
			Settings.Default.LoadSetting();

			MainWindow window = new MainWindow();
			window.Show();
		}

		/// <summary>
		/// バージョン情報ダイヤログ
		/// </summary>
		/// <param name="hwnd">親ウインドウのハンドル</param>
		public static void AboutDlg( nint hwnd )
		{
			// The link depends on StoreApp, which OnStartup sets, so this is meant to be called
			// after startup.
			string url = StoreApp ? @"https://blog.example/article/Blockpuzzle.html" : @"https://downloads.example/soft/game/blockpuzzle.html";
			VerInfo.Title = Blockpuzzle.Properties.Resources.AppName + " Version " + VerInfo.VersionStr;
			VerInfo.VectorUrl = url;
			VerInfo.Copyright = "Copyright 2019-2026.";
			VerInfo.IconImage = new BitmapImage( new Uri( "pack://application:,,,/Resources/Blockpuzzle.ico" ) );
			VerInfo.DarkMode = true;
			VerInfo.AutoMode = false;

			AboutDialog dlg = new AboutDialog( VerInfo );
			dlg.Show3( hwnd, null );
		}
	}
}
