using ControlLibrary;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Extraction
{
	/// <summary>
	/// 表示する列と並び順の設定ダイアログ
	/// </summary>
	public partial class HeadListDlg : Window
	{
		private nint Handle => new WindowInteropHelper(this).Handle;
		private ColorTheme _Theme = new ColorTheme();

		/// <summary>
		/// 列の一覧 (ListData の中身)
		/// </summary>
		private ObservableCollection<CheckedListBoxItem> _Items = new ObservableCollection<CheckedListBoxItem>();

		/// <summary>
		/// 復元するウィンドウ位置
		/// </summary>
		private string _Position;

		/// <summary>
		/// true:チェックなし (列なし) でも OK できる
		/// </summary>
		private bool _AllowEmpty;

		/// <summary>
		/// 閉じた時のウィンドウ位置
		/// </summary>
		public string DlgPosition { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="owner">親ウィンドウ</param>
		/// <param name="shown">表示中の列 (表示順)</param>
		/// <param name="all">すべての列</param>
		/// <param name="position">ウィンドウ位置</param>
		/// <param name="allowEmpty">true:チェックなしでも OK できる</param>
		public HeadListDlg(Window owner, GridViewColumnCollection shown, GridViewColumn[] all, string position, bool allowEmpty)
		{
			InitializeComponent();

			Owner = owner;
			Title = Properties.Resources.M_Setting;
			_Position = DlgPosition = position ?? string.Empty;
			_AllowEmpty = allowEmpty;

			// 表示中の列 (チェックあり) → 残りの列 (チェックなし)
			foreach (GridViewColumn col in shown)
			{
				AddItem(col, true);
			}
			foreach (GridViewColumn col in all ?? Array.Empty<GridViewColumn>())
			{
				if (!shown.Contains(col))
				{
					AddItem(col, false);
				}
			}
			ListData.ItemsSource = _Items;
			if (0 < _Items.Count)
			{
				ListData.SelectedIndex = 0;
			}

			Loaded += (s, e) =>
			{
				_Theme.Setup(this);
				if (ListData.ItemContainerGenerator.ContainerFromIndex(ListData.SelectedIndex) is ListBoxItem lbi)
				{
					lbi.Focus();
				}
				else
				{
					ListData.Focus();
				}
			};
			Closing += (s, e) =>
			{
				DlgPosition = Win32API.GetWindowPosition(this);
			};
		}

		/// <summary>
		/// 位置の復元とメッセージフック
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			Win32API.SetWindowPosition(_Position, this, true, false);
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
		/// 列を一覧に追加 (表示名はヘッダーの文字、値はヘッダーのタグ)
		/// </summary>
		/// <param name="col"></param>
		/// <param name="check"></param>
		private void AddItem(GridViewColumn col, bool check)
		{
			if (col.Header is not GridViewColumnHeader header)
			{
				return;
			}
			_Items.Add(new CheckedListBoxItem
			{
				IsChecked = check,
				DisplayMember = header.Content?.ToString() ?? string.Empty,
				ValueMember = header.Tag as string,
			});
		}

		/// <summary>
		/// 選択項目を移動
		/// </summary>
		/// <param name="offset">-1:上へ 1:下へ</param>
		private void MoveItem(int offset)
		{
			int index = ListData.SelectedIndex;
			int next = index + offset;
			if (0 > index || 0 > next || _Items.Count <= next)
			{
				return;
			}
			_Items.Move(index, next);
			ListData.SelectedIndex = next;
			ListData.ScrollIntoView(ListData.SelectedItem);
		}

		/// <summary>
		/// 上へ
		/// </summary>
		private void Up_Click(object sender, RoutedEventArgs e)
		{
			MoveItem(-1);
		}

		/// <summary>
		/// 下へ
		/// </summary>
		private void Down_Click(object sender, RoutedEventArgs e)
		{
			MoveItem(1);
		}

		/// <summary>
		/// OK
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OK_Click(object sender, RoutedEventArgs e)
		{
			// 列が 1 つも無いとヘッダーメニューが出せなくなる
			if (!_AllowEmpty && !_Items.Any(x => x.IsChecked))
			{
				MsgBox.Show(this, Properties.Resources.E_HEAD, Properties.Resources.AppName, MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			DialogResult = true;
		}

		/// <summary>
		/// キャンセル
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
