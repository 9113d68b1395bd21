/*
 * Starts the application: it sets per-monitor DPI awareness, resolves the working folder, reads
 * command-line switches, picks the UI culture and colour theme, warns when Excel is unavailable,
 * loads saved settings and shows the main window. The static properties filled here (StoreApp,
 * WorkPath, ArgsFile, VerInfo) hold their values only after OnStartup has run, and AboutDlg reuses
 * VerInfo to build the version dialog.
 */
using ControlLibrary;
using Extraction.Properties;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace Extraction
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 引数にこの文字列が含まれていたら、不要な文字列を取り除く。
        /// </summary>
        private const string ArgsURL = "exceldata-args:";

        /// <summary>
        /// true:UWPアプリ
        /// </summary>
        public static bool StoreApp { get; private set; } = false;

        /// <summary>
        /// 作業用フォルダ
        /// </summary>
        public static string WorkPath { get; private set; } = string.Empty;

        /// <summary>
        /// 起動時に設定ファイルを開く
        /// </summary>
        public static string ArgsFile { get; private set; } = string.Empty;

        /// <summary>
        /// バージョン情報
        /// </summary>
        public static VersionInfo VerInfo { get; private set; } = new VersionInfo(Assembly.GetExecutingAssembly());

        /// <summary>
        /// 起動初期化
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {

            // DPI対応
            _ = Win32API.SetProcessDpiAwarenessContext(Win32API.DPI_AWARENESS_CONTEXT.PROCESS_PER_MONITOR_AWARE_V2);

            // DPI awareness is set before base.OnStartup and before any window exists, because the
            // process-wide awareness context has to be fixed before the first window is created.
            base.OnStartup(e);

            // ユーザー用フォルダを作成してディレクトリを変更する
            StoreApp = Libs.GetStoreLocal(Environment.GetCommandLineArgs()[0], "YOUR_STORE_PACKAGE_ID", out string localPath);
            // GetStoreLocal receives the executable path (the first element of the command-line
            // array), reports whether the program runs as a store package and yields localPath,
            // from which WorkPath is built.
            WorkPath = AssemblyData.GetFilePath(Assembly.GetExecutingAssembly(), localPath);

            // 引数の解析
            string urlLang = string.Empty;
            string urlArgs = string.Empty;
            // argsMode is a one-shot flag: /doc arms it and the next unrecognised token consumes
            // it. For example, "/doc /ja settings.xml" still sets ArgsFile because /ja and /en
            // leave the flag untouched, while "/doc x y" tries only x.
            bool argsMode = false;
            foreach (string one in Libs.ArgumentSplit(e.Args, ArgsURL, out string _))
            {
                // Only the switch comparison ignores case; the file check below uses the token
                // exactly as given.
                switch (one.ToLower())
                {
                    case "/doc":
                        argsMode = true;
                        break;

                    case "/ja":
                        urlLang = "ja-JP";
                        break;

                    case "/en":
                        urlLang = "en-US";
                        break;

                    default:
                        if (argsMode)
                        {
                            // A path that does not exist is dropped without a message and ArgsFile
                            // keeps its earlier value; with several /doc pairs the last existing
                            // file wins.
                            if (File.Exists(one))
                            {
                                ArgsFile = one;
                            }
                        }
                        argsMode = false;
                        break;
                }
            }

            // 言語の取得
            Extraction.Properties.Resources.Culture = Lang.SetCultureInfo(urlLang);

            // カラーテーマを取得
            _ = ColorTheme.DllHook(false, true);

            // Excelが存在しない場合は警告を表示する
            if (ExcelUtil.Available() == false)
            {
                // There is no owner window yet, and startup continues after the warning; the
                // culture was set above, so the text follows /ja or /en.
                _ = MsgBox.Show(null, Extraction.Properties.Resources.E_EXCEL, Extraction.Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // 設定ファイル読み込み
            Settings.Default.LoadSetting();

            // メイン画面を表示
            MainWindow main = new();
            // ウインドウの表示
            main.Show();
        }

        /// <summary>
        /// バージョンダイアログ
        /// </summary>
        /// <param name="hwnd"></param>
        public static void AboutDlg(nint hwnd)
        {
            // Each call overwrites the shared VerInfo fields before a new AboutDialog is built
            // from them, so the title follows the current resource language.
            VerInfo.Title = Extraction.Properties.Resources.AppName + @" Version " + VerInfo.VersionStr;
            VerInfo.VectorUrl = @"https://www.vector.co.jp/soft/winnt/util/se525407.html";
            VerInfo.Copyright = @"Copyright 2023-2026.";
            VerInfo.IconImage = new(new Uri("pack://application:,,,/Resources/Extraction.ico"));
            AboutDialog about = new(VerInfo);
            _ = about.Show3(hwnd, null);
        }
    }
}
