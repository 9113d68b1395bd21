/*
 * Loads a CSV or spreadsheet file named in the combo box and shows its rows in a GridView list.
 * The list columns are built from saved header definitions. Each header carries a tag "DIM[n]".
 * That tag is the cell binding path, the sort key, the colour converter parameter and the index
 * into a row's DIM values when copying or dragging. _vColmn keeps every built column in definition
 * order, while _gridColumns holds the visible subset. Hiding, showing and reordering therefore
 * move the same column objects between them. Column order, widths and sort state are restored when
 * the window loads and written back to settings on close. Custom caption buttons and a system menu
 * are driven through a message hook.
 */
using ControlLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Extraction
{
	/// <summary>
	/// MainWindow.xaml の相互作用ロジック
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Header of the column currently sorted, or null when none is. With _CurSortType and
		/// _CurAdorner it forms the sort state that listView_SortClick cycles and Closing saves.
		/// </summary>
		private GridViewColumnHeader? _CurSortCol;
		private SortAdorner? _CurAdorner;
		/// <summary>
		/// Every column SetHeadData built, in definition order. A column's index here is the number
		/// written to ColumnOrder and the n in its "DIM[n]" tag.
		/// </summary>
		private GridViewColumn[] _vColmn;
		/// <summary>
		/// The GridView's live column collection: adding, inserting or removing here changes what
		/// is displayed.
		/// </summary>
		private GridViewColumnCollection _gridColumns;
#pragma warning disable CS8618 // コンストラクター終了時に、null 非許容フィールドに null 以外の値が含まれていなければなりません。Null 許容として宣言することをご検討ください。
		/// <summary>
		/// Re-read on each access; WindowInteropHelper yields zero until the window's native source
		/// exists.
		/// </summary>
		private nint Handle => new System.Windows.Interop.WindowInteropHelper(this).Handle;
#pragma warning restore CS8618 // コンストラクター終了時に、null 非許容フィールドに null 以外の値が含まれていなければなりません。Null 許容として宣言することをご検討ください。
		/// <summary>
		/// Items 0, 1, 2, 4 and 7 of this resource menu are addressed by index; item 7 hosts the
		/// recent-file list.
		/// </summary>
		private ContextMenu? SystemMenu => Resources["systemMenu"] as ContextMenu;
		private ColorTheme _Theme = new ColorTheme();

		/// <summary>
		/// Static collection bound as the list's ItemsSource; after a load the Title reports its
		/// Count.
		/// </summary>
		public static ObservableCollection<ColumData> vListData { get; private set; } = new ObservableCollection<ColumData>();

		private ExcelLoad _excelLoad = new ExcelLoad();
		/// <summary>
		/// One converter instance shared by every cell template; each template passes its own tag
		/// as the parameter.
		/// </summary>
		private static ColmColor _ColmColor = new ColmColor();

		/// <summary>
		/// Orignal means no sort description is applied, so rows show in collection order.
		/// </summary>
		enum SortType { Ascending, Descending, Orignal }
		private SortType _CurSortType = SortType.Orignal;
		/// <summary>
		/// Tag of the header found at the last right-click; with Shift held, copying and dragging
		/// take only this column.
		/// </summary>
		private string _HeaderTag = string.Empty;

		/// <summary>
		/// Path last loaded or checked by HeadCheck; Load_Click compares against it to detect a
		/// different file.
		/// </summary>
		private string _LoadFile = string.Empty;

		public MainWindow()
		{
			InitializeComponent();
			// Column restore, width fitting and the first load wait for Loaded, because they read
			// ActualWidth and ActualHeight, which are zero before layout.
			Loaded += MainWindow_Loaded;

			listView.ItemsSource = vListData;
			// ピン・文字列
			cmbFile.Watermark = Properties.Resources.M_PROMPT;
			cmbFile.ItemsSource = Properties.Settings.Default.MRUManage.List;
			// ピン・文字列

			// Column
			GridView? gridView = listView.View as GridView;
			// Assumes the ListView's View is a GridView; any other view throws here.
			_gridColumns = gridView!.Columns!;
			// Builds the columns and _vColmn before Loaded runs, because SetListColumn and
			// SaveColumn index into _vColmn.
			SetHeadData(Properties.Settings.Default.vColumData);
			// Column

			Closing += (s, e) =>
			{
				// On close the window position, file name, column layout and sort state are
				// stored, then saved together.
				Properties.Settings.Default.MainWindow = Win32API.GetWindowPosition(this);
				Properties.Settings.Default.FileName = cmbFile.Text;

				// Column
				SaveColumn();

				string strSort = string.Empty;
				if (null != _CurSortCol)
				{
					// Sort is stored as "tag,code" with code 0, 1 or 2; for example, DIM[3] sorted
					// descending becomes "DIM[3],1", which SetSortColumn parses back.
					strSort = (_CurSortCol.Tag as string) + (SortType.Ascending == _CurSortType ? ",0" : SortType.Descending == _CurSortType ? ",1" : ",2");
				}
				Properties.Settings.Default.ColumnSort = strSort;
				// Column
				Properties.Settings.Default.SaveSetting();
			};

			Title = Properties.Resources.AppName;

			Properties.Settings.Default.MRUManage.ClickEvent += MRUFile_Click;
			// Reassigning ItemsSource after a deletion makes the combo show the updated list.
			Properties.Settings.Default.MRUManage.DeleteEvent += (s, file) =>
			{
				cmbFile.ItemsSource = Properties.Settings.Default.MRUManage.List;
			};

			// 最近使用したファイルをメニューに作成する
			Properties.Settings.Default.MRUManage.SetMenu(((SystemMenu?.Items[7] as MenuItem)?.Items)!);
		}

		/// <summary>
		/// ウィンドウ表示始め
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			_Theme.Setup(this);
			// _LoadFile starts as the saved name, so reloading that file skips the change prompt;
			// a command-line file differs and triggers it in Load_Click.
			_LoadFile = cmbFile.Text = Properties.Settings.Default.FileName;
			if (!string.IsNullOrEmpty(App.ArgsFile))
			{
				cmbFile.Text = App.ArgsFile;
			}
			// Column
			_ = SetListColumn();
			// Column
			listView.SizeChanged += listView_SizeChanged;
			// Stretches the last column now that the list has an actual size.
			AdjustColumn();

			if (string.IsNullOrEmpty(cmbFile.Text))
			{
				cmbFile.Focus();
			}
			else
			{
				// Loads only when a file name is present; the saved sort is then applied to the
				// loaded rows.
				Load_Click(this, new RoutedEventArgs());
				// Sort is restored only on this path, so with no file name the stored sort is not
				// reapplied.
				_ = SetSortColumn();
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// Restores the saved position before the window is first shown.
			Win32API.SetWindowPosition(Properties.Settings.Default.MainWindow, this, true, false);
			//メッセージフック
			HwndSource.FromHwnd(this.Handle).AddHook(new HwndSourceHook(WndProc));
		}

		// Column

		/// <summary>
		/// ヘッダー設定の保存
		/// </summary>
		private void SaveColumn()
		{
			string strOdr = string.Empty;
			string strWid = string.Empty;
			foreach (var column in _gridColumns!)
			{
				// Position of the visible column in _vColmn. For example, visible columns
				// _vColmn[2] at 80 px then _vColmn[0] at 120 px give ColumnOrder "2,0" and
				// ColumnWidth "80,120".
				int nIndex = Array.IndexOf(_vColmn, column);
				int nWidth = (int)column.ActualWidth;

				strOdr += $"{nIndex},";
				strWid += $"{nWidth},";

				// The width is also written into the header definition, so a later SetHeadData
				// rebuild keeps it.
				Properties.Settings.Default.vColumData[nIndex].Width = nWidth;
			}
			Properties.Settings.Default.ColumnOrder = strOdr.TrimEnd(',');
			Properties.Settings.Default.ColumnWidth = strWid.TrimEnd(',');
		}

		/// <summary>
		/// ヘッダーの初期表示を設定
		/// </summary>
		/// <returns></returns>
		private bool SetListColumn()
		{
			// The saved order may not list more columns than currently exist.
			int nLength = _gridColumns!.Count;
			int[] nIndex = new int[nLength];
			double[] nWidth = new double[nLength];

			char[] delimiterChars = { ',' };
			string[] tOrder = Properties.Settings.Default.ColumnOrder.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
			string[] tWidth = Properties.Settings.Default.ColumnWidth.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
			// An empty, oversized or mismatched saved layout is rejected, leaving the columns as
			// SetHeadData built them.
			if (tOrder.Length < 1 || nLength < tOrder.Length ||
				tOrder.Length != tWidth.Length)
			{
				return false;
			}
			// Every entry is parsed before anything is cleared, so one bad entry leaves the
			// current columns untouched.
			for (int i = 0; i < tOrder.Length; i++)
			{
				if (false == int.TryParse(tOrder[i], out nIndex[i]))
				{
					return false;
				}
				if (false == double.TryParse(tWidth[i], out nWidth[i]))
				{
					return false;
				}
			}

			// Only the listed columns are re-added, so a saved layout with fewer entries keeps the
			// rest hidden.
			_gridColumns.Clear();
			for (int i = 0; i < tOrder.Length; i++)
			{
				// The saved index selects from _vColmn and must lie within it.
				_gridColumns.Add(_vColmn[nIndex[i]]);
				_gridColumns[i].Width = nWidth[i];
			}
			return true;
		}

		/// <summary>
		/// ソートヘッダー表示
		/// </summary>
		/// <returns></returns>
		private bool SetSortColumn()
		{
			if (string.IsNullOrEmpty(Properties.Settings.Default.ColumnSort))
			{
				return false;
			}

			// Tags have the form "DIM[n]" and contain no comma, so a valid value splits into
			// exactly two parts.
			string[] strSort = Properties.Settings.Default.ColumnSort.Split(',');
			if (2 != strSort.Length)
			{
				return false;
			}
			string strKey = strSort[0];
			// orignal
			if ("2" == strSort[1])
			{
				_CurSortType = SortType.Orignal;
				return true;
			}

			// Any code other than "0" is treated as descending.
			ListSortDirection dir = "0" == strSort[1] ? ListSortDirection.Ascending : ListSortDirection.Descending;

			GridViewColumnHeader? gvch = null;
			// Only visible columns are searched; if the sorted column is hidden, no sort is
			// applied.
			foreach (GridViewColumn column in _gridColumns ?? Enumerable.Empty<GridViewColumn>())
			{
				if (column.Header is not GridViewColumnHeader header)
				{
					continue;
				}
				string? str = header.Tag as string;
				if (strKey == str)
				{
					gvch = header;
					break;
				}
			}
			if (null == gvch)
			{
				return false;
			}
			_CurSortType = (ListSortDirection.Ascending == dir) ? SortType.Ascending : SortType.Descending;
			_CurSortCol = gvch;
			_CurAdorner = new SortAdorner(_CurSortCol, dir);
			AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);

			// The property path is the tag, the same path the cell binding uses, so rows are
			// compared by their nth DIM value.
			listView.Items.SortDescriptions!.Add(new SortDescription(strKey, dir));
			return true;
		}
		// Column
		#region オーナードローキャプションボタン処理
		/// <summary>
		/// 元に戻す(WindowState=Normal)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Restores_Click(object sender, RoutedEventArgs e)
		{
			// The caption buttons post WM_SYSCOMMAND to the window's own handle, letting the
			// system perform restore, move, size, minimize and maximize.
			Win32API.SendMessage(this.Handle, (int)WindowMessage.SYSCOMMAND, (IntPtr)SysCommand.SC_RESTORE, IntPtr.Zero);
		}
		/// <summary>
		/// 移動(WindowState=Maximized以外)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Move_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, (int)WindowMessage.SYSCOMMAND, (IntPtr)SysCommand.SC_MOVE, IntPtr.Zero);
		}
		/// <summary>
		/// サイズ(WindowState=Normal)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Size_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, (int)WindowMessage.SYSCOMMAND, (IntPtr)SysCommand.SC_SIZE, IntPtr.Zero);
		}
		/// <summary>
		/// 最小化
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Minimum_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, (int)WindowMessage.SYSCOMMAND, (IntPtr)SysCommand.SC_MINIMIZE, IntPtr.Zero);
		}
		/// <summary>
		/// 最大化
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Maximum_Click(object sender, RoutedEventArgs e)
		{
			Win32API.SendMessage(this.Handle, (int)WindowMessage.SYSCOMMAND, (IntPtr)SysCommand.SC_MAXIMIZE, IntPtr.Zero);
		}
		#endregion
		#region PreviwMenuOpen/Close
		private async void listView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// While ListBoxSelector.isSelect is set, the press is swallowed and no drag starts.
			if (ListBoxSelector.isSelect)
			{
				e.Handled = true;
				return;
			}
			// Position relative to the window root, matching HitTest on this window.
			FrameworkElement? elm = VisualTreeHelper.HitTest(this, e.GetPosition(null))?.VisualHit as FrameworkElement;
			ListViewItem? lvi = Libs.FindAncestor<ListViewItem>(elm);
			// マウス位置に何もアイテムが無い
			if (null == lvi)
			{
				return;
			}
			// マウス保留で選択可能になる前にドラッグしてしまった
			if (2 > listView.SelectedItems.Count)
			{
				// Yields 10 ms so the click's own selection change can be applied before the
				// selected rows are read.
				await Task.Delay(10);
			}
			// The drag carries the same text that Ctrl+C places on the clipboard, offered as a
			// copy.
			DragDrop.DoDragDrop(this, GetSelectData(), DragDropEffects.Copy);
		}


		#endregion
		#region Config/Settings/Version/Close
		private void Config_Click(object sender, RoutedEventArgs e)
		{
			// Surrounding quotes are trimmed so quoted pasted paths still resolve.
			string strFile = cmbFile.Text.Trim('"');
			if (false == System.IO.File.Exists(strFile))
			{
				MsgBox.Show(this, Properties.Resources.E_FILE, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			// Column
			SaveColumn();
			// dlgConfigの呼び出し
			SettingDlg dlgSetting = new SettingDlg(System.IO.Path.GetExtension(strFile).Equals(".csv", StringComparison.OrdinalIgnoreCase));
			dlgSetting.Owner = this;
			// The sort indicator and sort descriptions are removed before the dialog, since the
			// header set may change; _CurSortCol is nulled so no stale sort is saved.
			if (null != _CurSortCol && null != _CurAdorner)
			{
				AdornerLayer.GetAdornerLayer(_CurSortCol)?.Remove(_CurAdorner);
			}
			listView.Items.SortDescriptions!.Clear();
			_CurSortCol = null!;
			// A bool? compared to false: a null result does not rebuild. Columns are rebuilt from
			// the definitions only when the dialog returns false and reports HeadUpdate.
			if (false == dlgSetting.ShowDialog() && dlgSetting.HeadUpdate)
			{
				SetHeadData(Properties.Settings.Default.vColumData);
			}
		}
		private void Setting_Click(object sender, RoutedEventArgs e)
		{
			// パワーアップダイアログ
			HeadListDlg dlgHeadList = new HeadListDlg(this, _gridColumns!, _vColmn, Properties.Settings.Default.HeadListDlg, false);

			// Stays true unless the sorted column survives the dialog; when true, the sort is
			// cleared.
			bool bSort = true;
			string? strSortKey = _CurSortCol?.Tag as string;

			// A cancelled dialog still saves its position, but the columns are left as they were.
			if (false == dlgHeadList.ShowDialog())
			{
				Properties.Settings.Default.HeadListDlg = dlgHeadList.DlgPosition;
				return;
			}
			Properties.Settings.Default.HeadListDlg = dlgHeadList.DlgPosition;
			// The visible columns are rebuilt from the checked items in dialog order, reusing
			// column objects from _vColmn matched by header tag.
			_gridColumns.Clear();
			foreach (var hlb in dlgHeadList.ListData.Items)
			{
				if (hlb is not CheckedListBoxItem lb)
				{
					continue;
				}
				if (lb.IsChecked)
				{
					if (lb.ValueMember is not string strTag)
					{
						continue;
					}
					GridViewColumn? col = Array.Find(_vColmn, x =>
					{
						if (x.Header is not GridViewColumnHeader header)
						{
							return false;
						}
						return (string)header.Tag! == strTag;
					});
					_gridColumns.Add(col);
					// The sort is kept only when its column remains visible.
					if (strSortKey == strTag)
					{
						bSort = false;
					}
				}
			}
			if (bSort)
			{
				listView.Items.SortDescriptions!.Clear();
				_CurSortCol = null;
			}
		}
		private void Version_Click(object sender, RoutedEventArgs e)
		{
			App.AboutDlg(Handle);
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		#endregion

		public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
		{
			// One placement at the target's top-left, with the vertical axis as primary.
			CustomPopupPlacement pl = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);
			return new CustomPopupPlacement[] { pl };
		}

		#region SystemMenu
		/// <summary>
		/// システムメニューの表示切替
		/// </summary>
		private void ShowContextMenu()
		{
			if (null == SystemMenu)
			{
				return;
			}

			SystemMenu.PlacementTarget = this;
			// Item 0 is enabled only when maximized; items 1, 2 and 4 only when not maximized.
			bool b = (WindowState.Maximized == WindowState);

			MenuItem? mi = SystemMenu.Items[0] as MenuItem;
			mi!.IsEnabled = b;
			mi = SystemMenu.Items[1] as MenuItem;
			mi!.IsEnabled = !b;
			mi = SystemMenu.Items[2] as MenuItem;
			mi!.IsEnabled = !b;
			mi = SystemMenu.Items[4] as MenuItem;
			mi!.IsEnabled = !b;

			mi = SystemMenu.Items[7] as MenuItem;
			// Item 7 is enabled only when recent files exist; its submenu is cleared and refilled
			// on every open.
			mi!.IsEnabled = 0 < Properties.Settings.Default.MRUManage.Count;

			mi!.Items!.Clear();
			Properties.Settings.Default.MRUManage.Update(mi!.Items!, false);

			SystemMenu.IsOpen = true;
		}

		void MRUFile_Click(object sender, RoutedEventArgs e)
		{
			// The sender is the file path string rather than a menu item; picking it only sets the
			// combo text and does not load.
			if (sender is not string strFile)
			{
				return;
			}
			cmbFile.Text = strFile;
		}

		/// <summary>
		/// システムメニューの履歴削除
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DeleteMRUList_Click(object sender, RoutedEventArgs e)
		{
			FrameworkElement? elm = sender as FrameworkElement;
			// The delete button sits inside a combo item, so its ancestor ComboBoxItem holds the
			// MRUFile to remove.
			ComboBoxItem cbi = Libs.FindAncestor<ComboBoxItem>(elm);
			if (cbi.Content is not MRUFile item)
			{
				return;
			}
			// 指定アイテム削除
			Properties.Settings.Default.MRUManage.Remove(item.file);

			cmbFile.ItemsSource = Properties.Settings.Default.MRUManage.List;
		}
		#endregion

		/// <summary>
		/// キー処理
		/// </summary>
		/// <param name="e">イベントデータ</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Alt+Space arrives as a system key, so e.SystemKey is tested rather than e.Key.
			if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
			{
				// システムメニュー表示
				ShowContextMenu();
				e.Handled = true;
				return;
			}
			// 選択したデータのコピー
			if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
			{
				// Clearing the tag makes this copy take every visible column, as do later Shift
				// copies until another right-click sets a tag.
				_HeaderTag = string.Empty;
				Clipboard.SetText(GetSelectData());
				e.Handled = true;
				return;
			}

			base.OnKeyDown(e);
		}

		/// <summary>
		/// フックメッセージ
		/// </summary>
		/// <param name="hwnd"></param>
		/// <param name="msg"></param>
		/// <param name="wParam"></param>
		/// <param name="lParam"></param>
		/// <param name="handled"></param>
		/// <returns></returns>
		private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
		{
			// Every message is offered to the system-menu handler and the theme check; the hook
			// always returns zero.
			Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
			if (_Theme.CheckTheme(this, msg, lParam))
			{
				// On a theme change the combo box is repainted and the message is marked handled.
				cmbFile.ChangeTheme();
				handled = true;
			}
			return IntPtr.Zero;
		}

		/// <summary>
		/// キーハンドラー
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnKeyDownHandler(object sender, KeyEventArgs e)
		{
			if (Key.Enter == e.Key)
			{
				// Enter with an empty combo opens the file browser; otherwise it loads the named
				// file.
				e.Handled = true;
				if (string.IsNullOrEmpty(cmbFile.Text))
				{
					Brows_Click(this, new RoutedEventArgs());
				}
				else
				{
					Load_Click(this, new RoutedEventArgs());
				}
				return;
			}
		}

		/// <summary>
		/// 取込み
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Load_Click(object sender, RoutedEventArgs e)
		{
			string strFile = cmbFile.Text.Trim('"');
			if (false == System.IO.File.Exists(strFile))
			{
				MsgBox.Show(this, Properties.Resources.E_FILE, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			// A load needs at least one visible column, because the rows are displayed through the
			// columns' tag bindings.
			if (0 == _gridColumns.Count)
			{
				MsgBox.Show(this, Properties.Resources.E_HEAD, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			if (!_LoadFile.Equals(strFile, StringComparison.OrdinalIgnoreCase))
			{
				// For a file different from _LoadFile, Yes opens the settings dialog instead of
				// loading; No loads with the current headers.
				if (MessageBoxResult.Yes == MsgBox.Show(this, Properties.Resources.W_CHANGE, Properties.Resources.AppName, MessageBoxButton.YesNo, MessageBoxImage.Information))
				{
					Config_Click(this, new RoutedEventArgs());
					return;
				}
			}

			SheetData sheet = new SheetData();
			// The extension is compared case-insensitively: ".csv" uses the CSV loader and
			// anything else goes to the Excel loader.
			if (System.IO.Path.GetExtension(strFile).Equals(".csv", StringComparison.OrdinalIgnoreCase))
			{
				if (false == LoadCSV(strFile, sheet))
				{
					return;
				}
			}
			else
			{
				if (false == LoadExcel(strFile, sheet))
				{
					return;
				}
			}

			// _LoadFile and the recent-file list change only after a successful load.
			_LoadFile = strFile;
			Properties.Settings.Default.UpdateMRU(_LoadFile, cmbFile);

			// Refitted after loading, because whether the scrollbar allowance applies depends on
			// the row count.
			AdjustColumn();
			listView.Focus();
			// CSVのリストがなんかおかしくなる
			listView.SelectedIndex = 0;
			listView.ScrollIntoView(listView.SelectedItem);
		}

		/// <summary>
		/// Excelファイルを開く
		/// </summary>
		/// <returns></returns>
		private bool LoadExcel(string file, SheetData sheet)
		{
			// The loader returns an empty string on success and a message otherwise; on failure
			// the title drops the row count.
			string message = _excelLoad.GetExcelData(file, sheet);
			if (!string.IsNullOrEmpty(message))
			{
				Title = Properties.Resources.AppName;
				MsgBox.Show(this, message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}
			Title = string.Format(Properties.Resources.M_Count, vListData.Count);
			return true;
		}
		/// <summary>
		/// CSVファイルを開く
		/// </summary>
		/// <returns></returns>
		private bool LoadCSV(string file, SheetData sheet)
		{
			// A new CSV loader is made per call, whereas the Excel loader instance is reused.
			CsvLoad csv = new CsvLoad();
			string message = csv.GetExcelData(file, sheet);
			if (!string.IsNullOrEmpty(message))
			{
				Title = Properties.Resources.AppName;
				MsgBox.Show(this, message, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}
			Title = string.Format(Properties.Resources.M_Count, vListData.Count);
			return true;
		}

		/// <summary>
		/// GridViewColumn設定
		/// </summary>
		/// <param name="order"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private GridViewColumn SetColumHead(int order, HeadData data, int height = 26)
		{
			// The tag is built from definition order; for example, the third definition gets
			// "DIM[2]".
			string strTag = $"DIM[{order}]";

			GridViewColumn column = new GridViewColumn()
			{
				Width = data.Width
			};

			// Header
			GridViewColumnHeader header = new GridViewColumnHeader
			{
				Tag = strTag,
				Content = data.Content,
				Height = height,
				ContextMenu = (FindResource("popHead") as ContextMenu)!
			};

			// seting template
			Binding binding = new Binding
			{
				Converter = _ColmColor,
				ConverterParameter = strTag
			};
			// The Binding has no path, so it passes the whole row to ColmColor, with the column
			// tag as parameter, to set the cell background.
			var tmp = new FrameworkElementFactory(typeof(System.Windows.Controls.Grid));
			tmp.SetBinding(Panel.BackgroundProperty, binding);
			// The negative margin extends the background grid past the cell's padding so the
			// colour fills the cell.
			tmp.SetValue(System.Windows.Controls.Grid.MarginProperty, new Thickness(-3, -13, -8, -12));

			FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Emoji.Wpf.TextBlock));
			// Path "DIM[n]" indexes the row's DIM values; the same binding feeds both the text and
			// the tooltip.
			Binding bind = new Binding(strTag);
			factory.SetBinding(Emoji.Wpf.TextBlock.TextProperty, bind);
			factory.SetBinding(System.Windows.Controls.TextBlock.ToolTipProperty, bind);
			factory.SetValue(System.Windows.Controls.TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Left);
			factory.SetValue(System.Windows.Controls.TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
			factory.SetValue(System.Windows.Controls.TextBlock.MarginProperty, new Thickness(6, 0, 7, 0));
			tmp.AppendChild(factory);

			column.CellTemplate = new DataTemplate()
			{
				VisualTree = tmp
			};
			column.Header = header;

			return column;
		}

		/// <summary>
		/// ヘッダー項目表示設定
		/// </summary>
		/// <param name="list"></param>
		public void SetHeadData(List<HeadData> list)
		{
			// An empty definition list is ignored, leaving the current columns and rows intact.
			if (0 == list.Count)
			{
				return;
			}
			// listView列の再設定
			vListData.Clear();
			_gridColumns.Clear();

			int i = 0;
			foreach (var data in list)
			{
				GridViewColumn column = SetColumHead(i, data);
				_gridColumns.Add(column);
				i++;
			}

			// Snapshot of all built columns; later hiding removes them only from _gridColumns,
			// never from this array.
			_vColmn = new GridViewColumn[_gridColumns.Count];
			_gridColumns.CopyTo(_vColmn, 0);
		}

		/// <summary>
		/// ヘッダーチェック
		/// </summary>
		/// <param name="list"></param>
		/// <returns></returns>
		public string HeadCheck(List<HeadData> list, SheetData sheet)
		{
			// Reads the file's header row into list through the matching loader; it returns that
			// loader's message on failure.
			string strFile = cmbFile.Text.Trim('"');
			if (System.IO.Path.GetExtension(strFile).Equals(".csv", StringComparison.OrdinalIgnoreCase))
			{
				CsvLoad csv = new CsvLoad();
				string strMessage = csv.GetHeadData(list, strFile, sheet);
				if (!string.IsNullOrEmpty(strMessage))
				{
					return strMessage;
				}
			}
			else
			{
				string strMessage = _excelLoad.GetHeadData(list, strFile, sheet);
				if (!string.IsNullOrEmpty(strMessage))
				{
					return strMessage;
				}
			}
			// ヘッダー更新
			SetHeadData(list);

			// 実データ再取り込みまで表示をクリアする
			vListData.Add(new ColumData(list.Count));
			// Marking the file as loaded means the next Load_Click skips the change prompt.
			_LoadFile = strFile;
			Title = Properties.Resources.AppName;
			return string.Empty;
		}

		#region Brosw/Go
		/// <summary>
		/// ファイル選択
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Brows_Click(object sender, RoutedEventArgs e)
		{
			// Any exception from the dialog or file check is swallowed. A picked file only enters
			// the combo through UpdateMRU and is not loaded.
			try
			{
				// OpenFileDialogクラスのインスタンスを作成
				Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

				// [ファイルの種類] ボックスに表示される選択肢を指定する
				dlg.Filter = Properties.Resources.M_FileEXT;
				// タイトルを設定する
				dlg.Title = Properties.Resources.M_FileRead;

				// ダイアログを表示する
				if (false == dlg.ShowDialog())
				{
					return;
				}
				FileInfo fi = new FileInfo(dlg.FileName);
				if (false == fi.Exists)
				{
					MsgBox.Show(this, Properties.Resources.E_FILE, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				// MRU(使った順のリスト)リストを更新する
				Properties.Settings.Default.UpdateMRU(dlg.FileName, cmbFile);
			}
			catch (Exception) { }
		}

		#endregion

		/// <summary>
		/// SIZE変更
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			AdjustColumn();
		}

		/// <summary>
		/// 列幅の調整
		/// </summary>
		private void AdjustColumn()
		{
			// Returns the width left for the last column. It subtracts 17 for a vertical scrollbar
			// when rows exceed what fits at 24 px each. Example: a 600×400 list whose other
			// columns total 300 gives 300 for 10 rows (400/24 ≈ 16.7 ≥ 10), but 283 for 30 rows.
			double GetColumOffset(double width)
			{
				width = listView.ActualWidth - width;
				if (0 == listView.Items.Count)
				{
					return width;
				}
				if (listView.ActualHeight / 24 >= listView.Items.Count)
				{
					return width;
				}
				return width - 17;
			}

			double colWidth = 0;
			GridViewColumn? LastCol = null;
			// Counting from 1 makes i == Count identify the last column; all others add to the
			// used width.
			int i = 1;
			foreach (var column in _gridColumns ?? Enumerable.Empty<GridViewColumn>())
			{
				if (i == _gridColumns!.Count)
				{
					LastCol = column;
				}
				else
				{
					colWidth += column.ActualWidth;
				}
				i++;
			}
			if (null == LastCol)
			{
				return;
			}
			colWidth = GetColumOffset(colWidth);
			// The width is applied only above 40, so a crowded list leaves the last column's width
			// unchanged.
			if (40 < colWidth)
			{
				LastCol.Width = colWidth;
			}
		}
		#region コンテキストメニュー
		/// <summary>
		/// コンテキストメニュー表示
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			// 右クリックしたアイテムのヘッダータグを取得する
			Point pt = Mouse.GetPosition(this);
			// Y is moved 2 px below the list's top so the hit test lands on the header row at the
			// pointer's X. This finds the column header even when a data row was right-clicked.
			pt.Y = listView.TranslatePoint(new Point(0, 2), this).Y;
			GridViewColumnHeader? column = Libs.FindAncestor<GridViewColumnHeader>(VisualTreeHelper.HitTest(this, pt).VisualHit as FrameworkElement);
			_HeaderTag = null == column ? string.Empty : (column.Tag as string)!;

			ContextMenu? cm = sender as ContextMenu;
			if (null == cm)
			{
				return;
			}
			// コピー、すべて選択の判定
			int nCount = listView.SelectedItems.Count;
			foreach (var item in cm.Items)
			{
				if (item is not MenuItem mi)
				{
					continue;
				}
				switch (mi.Name)
				{
					case "copy":
						// Copy needs a selection; Select All is disabled once every row is
						// selected, including the case of zero rows.
						mi.IsEnabled = 0 < nCount;
						break;
					case "allsel":
						mi.IsEnabled = !(nCount == listView.Items.Count);
						break;
				}
			}
			// リストのコンテキストメニューに設定
			listView.ContextMenu = cm;
		}

		/// <summary>
		/// すべて選択
		/// </summary>
		private void Allselect_Click(object sender, RoutedEventArgs e)
		{
			listView.SelectAll();
		}

		/// <summary>
		/// コピー
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CopyItem_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(GetSelectData());
		}
		#endregion

		#region ヘッダーコンテキストメニュー
		private void ContextHead_Opened(object sender, RoutedEventArgs e)
		{
			ContextMenu? cm = sender as ContextMenu;
			if (null == cm)
			{
				return;
			}
			// 右クリックしたヘッダーのタグを取得する
			Point pt = Mouse.GetPosition(this);
			GridViewColumnHeader? column = Libs.FindAncestor<GridViewColumnHeader>(VisualTreeHelper.HitTest(this, pt).VisualHit as FrameworkElement);
			_HeaderTag = null == column ? string.Empty : (column.Tag as string)!;
			if (null == column)
			{
				return;
			}
			// メニュー追加
			cm.Items.Clear();
			List<GridViewColumn> lstCol = new(_vColmn);
			foreach (var col in _gridColumns)
			{
				GridViewColumnHeader? header = col.Header as GridViewColumnHeader;
				MenuItem menu = new();
				menu.Header = header!.Content;
				menu.Tag = header.Tag;
				menu.IsCheckable = true;
				menu.IsChecked = true;
				menu.Click += SelectHead_Click;
				cm.Items.Add(menu);
				// Tags compare as objects, which matches because the visible columns are the same
				// header instances held in _vColmn.
				lstCol.RemoveAll(x => (x.Header as GridViewColumnHeader)!.Tag == header!.Tag);
			}
			foreach (var col in lstCol)
			{
				GridViewColumnHeader? header = col.Header as GridViewColumnHeader;
				MenuItem menu = new();
				menu.Header = header!.Content;
				menu.Tag = header.Tag;
				menu.IsCheckable = true;
				menu.IsChecked = false;
				menu.Click += SelectHead_Click;
				cm.Items.Add(menu);
			}
			MenuItem mi = new();
			mi.Header = Properties.Resources.M_Setting;
			mi.Click += Setting_Click;
			Image img = new();
			img.Source = new System.Windows.Media.Imaging.BitmapImage(
				new Uri("pack://application:,,,/Resources/Head.png"));
			img.Width = img.Height = 16;
			mi.Icon = img;
			cm.Items.Add(mi);
			// The menu is attached to the header that was right-clicked.
			column.ContextMenu = cm;
		}

		private void SelectHead_Click(object sender, RoutedEventArgs e)
		{
			if (sender is not MenuItem mi)
			{
				return;
			}
			// 選択
			if (mi.IsChecked)
			{
				int nIndex = 0;
				foreach (var col in _gridColumns)
				{
					GridViewColumnHeader? header = col.Header as GridViewColumnHeader;
					if (_HeaderTag == (string)header!.Tag!)
					{
						foreach (var newCol in _vColmn)
						{
							header = newCol.Header as GridViewColumnHeader;
							if ((string)mi.Tag! == (string)header!.Tag!)
							{
								_gridColumns.Insert(nIndex + 1, newCol);
							}
						}
						// The outer loop stops right after inserting, so the modified collection
						// is never enumerated further.
						break;
					}
					nIndex++;
				}
			} // キャンセル
			else
			{
				foreach (var col in _gridColumns)
				{
					GridViewColumnHeader? header = col.Header as GridViewColumnHeader;
					if ((string)mi.Tag! == (string)header!.Tag!)
					{
						// Removes the column with that tag, then breaks at once for the same
						// reason.
						_gridColumns.Remove(col);
						break;
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// ソートボタンクリック
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listView_SortClick(object sender, RoutedEventArgs e)
		{
			// Only clicks whose original source is a column header change the sort.
			if (e.OriginalSource is not GridViewColumnHeader curCol)
			{
				return;
			}
			string? strSortKey = curCol.Tag as string;

			try
			{
				// The previous indicator and sort descriptions are cleared on every header click.
				if (null != _CurSortCol)
				{
					if (null != _CurAdorner)
					{
						AdornerLayer.GetAdornerLayer(_CurSortCol!).Remove(_CurAdorner);
					}
					listView.Items.SortDescriptions!.Clear();
				}

				// A new column starts at Ascending; clicking the same column cycles Ascending →
				// Descending → Orignal → Ascending.
				SortType sortType = SortType.Ascending;
				if (curCol == _CurSortCol)
				{
					if (SortType.Ascending == _CurSortType)
					{
						sortType = SortType.Descending;
					}
					else if (SortType.Descending == _CurSortType)
					{
						sortType = SortType.Orignal;
					}
				}
				_CurSortCol = curCol;
				_CurSortType = sortType;
				// In Orignal no description is added, so rows return to collection order.
				if (SortType.Orignal != sortType)
				{
					ListSortDirection dir = (SortType.Ascending == sortType) ? ListSortDirection.Ascending : ListSortDirection.Descending;
					_CurAdorner = new SortAdorner(_CurSortCol, dir);
					AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);

					listView.Items.SortDescriptions!.Add(new SortDescription(strSortKey!, dir));
				}
				listView.Items.Refresh();
			}
			catch
			{
			}
			// Keeps the selected row visible after re-sorting.
			if (null != listView.SelectedItem)
			{
				listView.ScrollIntoView(listView.SelectedItem);
			}
		}

		public bool SortColumn(string key)
		{
			// True only when key is the current sort column's tag and a direction is active.
			if (null == _CurSortCol || key != (_CurSortCol!.Tag as string))
			{
				return false;
			}
			return SortType.Orignal != _CurSortType;
		}

		public string GetSelectData()
		{
			// 0:選択アイテム
			string result = string.Empty;
			// Each selected row becomes one line of text. With Shift and a tag set, the line holds
			// only that column. Otherwise it holds the visible columns comma-joined in display
			// order; for example, DIM values "a","b" shown as DIM[1],DIM[0] give "b,a\n". Values
			// are not quoted.
			foreach (var item0 in listView.SelectedItems)
			{
				ColumData? item = item0 as ColumData;
				// シフトキー押下時は右クリックした列のみ
				if (Keyboard.Modifiers == ModifierKeys.Shift && !string.IsNullOrEmpty(_HeaderTag))
				{
					result += columData(_HeaderTag, item!) + "\n";
				}
				else
				{
					// 1:column aggr0
					string strAggr = string.Empty;
					foreach (var col in _gridColumns)
					{
						GridViewColumnHeader? header = col.Header as GridViewColumnHeader;
						string strTag = (header!.Tag as string)!;
						strAggr += columData(strTag, item!) + ",";
					}
					result += strAggr.TrimEnd(',') + "\n";
				}
			}
			return result;
		}
		//ヘッダータグからアイテム値を取得する
		private string columData(string tag, ColumData item)
		{
			//"DIM[]"
			int i = tag.IndexOf('[');
			// Extracts n from the tag; for "DIM[12]", i becomes 4 and j is 6, so the slice is
			// "12".
			int j = tag.IndexOf(']');
			if (0 > i || 0 > j)
			{
				return string.Empty;
			}
			i++;
			if (!int.TryParse(tag[i..j], out int n))
			{
				return string.Empty;
			}
			// n indexes DIM directly, so the row must hold at least n+1 values.
			return item.DIM![n]!;
		}

		private void listView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Wheel handling is delegated; the event is marked handled only when LVWheel reports
			// it consumed it.
			if (Libs.LVWheel(sender as ListView, e))
			{
				e.Handled = true;
			}
		}
	}
}
