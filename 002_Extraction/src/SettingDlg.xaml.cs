/*
 * Edits the sheet and cell range used for reading. The stored range is loaded into text boxes; on
 * OK the input is checked and MainWindow.HeadCheck reads the headers from the file. Only when
 * HeadCheck reports no error are the range and headers saved to Settings and the old column layout
 * cleared. The dialog always closes with DialogResult false, so the caller tells success from
 * cancel by HeadUpdate alone.
 */
using ControlLibrary;
using Extraction.Properties;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;

namespace Extraction
{
	/// <summary>
	/// 読み込み範囲の設定ダイアログ
	/// </summary>
	public partial class SettingDlg : Window
	{
		private nint Handle => new WindowInteropHelper(this).Handle;
		private ColorTheme _Theme = new ColorTheme();

		/// <summary>
		/// true:範囲とヘッダーを更新した (ShowDialog は false を返す)
		/// </summary>
		public bool HeadUpdate { get; private set; } = false;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="isCsv">true:CSVファイル (シートなし)</param>
		public SettingDlg(bool isCsv)
		{
			InitializeComponent();

			Title = Properties.Resources.M_Setting;

			txtSheet.Text = Settings.Default.Sheet;
			txtMinColum.Text = Settings.Default.MinColum;
			txtMaxColum.Text = Settings.Default.MaxColum;
			txtHeadLine.Text = $"{Settings.Default.HeadLine}";
			txtMinLine.Text = $"{Settings.Default.MinLine}";
			txtMaxLine.Text = $"{Settings.Default.MaxLine}";
			// Sheet names do not apply to CSV, so the box is disabled. Its enabled state later
			// decides both the initial focus and whether OK keeps the stored sheet.
			txtSheet.IsEnabled = !isCsv;

			Loaded += (s, e) =>
			{
				_Theme.Setup(this);
				if (txtSheet.IsEnabled)
				{
					txtSheet.Focus();
					txtSheet.SelectAll();
				}
				else
				{
					txtMinColum.Focus();
					txtMinColum.SelectAll();
				}
			};
			Closing += (s, e) =>
			{
				// Saves the position however the dialog closes, whether by OK, Cancel or the
				// window frame.
				Settings.Default.SettingDlg = Win32API.GetWindowPosition(this);
			};
		}

		/// <summary>
		/// 位置の復元とメッセージフック
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// Runs once the HWND exists, restoring the position saved by the Closing handler.
			Win32API.SetWindowPosition(Settings.Default.SettingDlg, this, false, false);
			HwndSource.FromHwnd(Handle)?.AddHook(WndProc);
		}

		/// <summary>
		/// フックメッセージ (テーマ変更)
		/// </summary>
		private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
		{
			_Theme.CheckTheme(this, msg, lParam);
			return IntPtr.Zero;
		}

		/// <summary>
		/// OK: 範囲をチェックしてヘッダーを読み直す
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// HeadCheck lives on MainWindow, so with any other owner the dialog closes as if
			// cancelled.
			if (Owner is not MainWindow main)
			{
				DialogResult = false;
				return;
			}

			// 入力値のチェック
			string minColum = txtMinColum.Text.Trim().ToUpperInvariant();
			string maxColum = txtMaxColum.Text.Trim().ToUpperInvariant();
			if (!IsColum(minColum) || !IsColum(maxColum)
				|| !int.TryParse(txtHeadLine.Text.Trim(), out int headLine) || headLine < 1
				|| !int.TryParse(txtMinLine.Text.Trim(), out int minLine) || minLine < 1
				|| !int.TryParse(txtMaxLine.Text.Trim(), out int maxLine) || maxLine < minLine)
			{
				MsgBox.Show(this, Properties.Resources.E_AREA, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			SheetData sheet = new SheetData
			{
				Name = txtSheet.Text.Trim(),
				MinColum = minColum,
				MaxColum = maxColum,
				HeadLine = headLine,
				MinLine = minLine,
				MaxLine = maxLine,
			};
			// For CSV the stored sheet name is kept unchanged, so switching back to a workbook
			// still has it.
			if (!txtSheet.IsEnabled)
			{
				// CSVはシートを使わないので元の値のまま
				sheet.Name = Settings.Default.Sheet;
			}

			// ファイルからヘッダーを読む (成功時は MainWindow の列も更新される)
			List<HeadData> list = new List<HeadData>();
			// A non-empty message means failure. The dialog stays open and nothing is saved.
			string message = main.HeadCheck(list, sheet);
			if (!string.IsNullOrEmpty(message))
			{
				MsgBox.Show(this, message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// 範囲を保存
			Settings.Default.Sheet = sheet.Name;
			Settings.Default.MinColum = sheet.MinColum;
			Settings.Default.MaxColum = sheet.MaxColum;
			Settings.Default.HeadLine = sheet.HeadLine;
			Settings.Default.MinLine = sheet.MinLine;
			Settings.Default.MaxLine = sheet.MaxLine;
			// The header list filled in by HeadCheck is saved alongside the range that produced
			// it.
			Settings.Default.vColumData = list;

			// 列が変わったので、前の並び・幅・ソートは使えない
			Settings.Default.ColumnOrder = string.Empty;
			// The old layout strings would refer to the previous columns, so all three are emptied
			// together.
			Settings.Default.ColumnWidth = string.Empty;
			Settings.Default.ColumnSort = string.Empty;

			HeadUpdate = true;
			// MainWindow.Config_Click は false と HeadUpdate で更新を判定する
			DialogResult = false;
		}

		/// <summary>
		/// キャンセル
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			// Resets the flag, so a cancelled dialog is never mistaken for an update.
			HeadUpdate = false;
			DialogResult = false;
		}

		/// <summary>
		/// 列名 (A～XFD) のチェック
		/// </summary>
		/// <param name="colum"></param>
		/// <returns></returns>
		private static bool IsColum(string colum)
		{
			// Checks only the form, one to three letters from A to Z. It does not check whether
			// the letters fall within a real column range.
			return Regex.IsMatch(colum, @"^[A-Z]{1,3}$");
		}
	}
}
