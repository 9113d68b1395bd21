/*
 * Collects a player name in the User text box and hands it back through MyName once Return sets
 * DialogResult. The window can be dragged with the left mouse button. Alt+Space opens the
 * systemMenu resource through ShowContextMenu. Window messages reach WndProc through a hook
 * installed in Loaded, which passes them to Win32API.SystemMenu with ShowContextMenu as the
 * callback. Move_Click and Close_Click move the window through Windows and close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System;

using ControlLibrary;

namespace Blockpuzzle
{
    public partial class NameDlg : Window
    {
        /// <summary>
        /// Reads the text box live rather than keeping a copy, so the caller should read it after
        /// ShowDialog returns; it can be an empty string if the user pressed Return without typing.
        /// </summary>
        public string MyName => User.Text;

        /// <summary>
        /// WindowInteropHelper yields IntPtr.Zero until the native window exists, so this is only
        /// meaningful from Loaded onward.
        /// </summary>
        private IntPtr Handle => new WindowInteropHelper(this).Handle;
        /// <summary>
        /// The as cast gives null when the entry is not a ContextMenu, which ShowContextMenu checks
        /// before using it.
        /// </summary>
        private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;

        //------------------------------------------------------------------------------
        //! @brief  　コンストラクタ : NameDlg.xaml の 初期化
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        public NameDlg()
        {
            InitializeComponent();
            Loaded += NameDlg_Loaded;
            // DragMove needs the left button to be down, which this event guarantees, so pressing
            // anywhere that does not handle the press itself drags the window.
            MouseLeftButtonDown += (se, ex) => DragMove();

            // Focus is requested here so that typing goes straight into the name box when the
            // dialog appears.
            User.Focus();
        }
        //------------------------------------------------------------------------------
        //! @brief  　イベント : Loaded
        //! @param[in]	sender  : 
        //! @param[in]	e       : 
        //! @return		なし
        //------------------------------------------------------------------------------
        private void NameDlg_Loaded(object sender, RoutedEventArgs e)
        {
            var hwndSource = HwndSource.FromHwnd(Handle);
            // The hook can only be added once an HwndSource exists for the handle, which is why
            // this waits for Loaded; from then on every window message passes through WndProc.
            hwndSource.AddHook(WndProc);
        }
        //------------------------------------------------------------------------------
        //! @brief  　クリックイベント: 移動
        //! @param[in]	se  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Sending the SC_MOVE system command to its own window makes Windows enter its move
            // mode, where the window follows the arrow keys or mouse, as the Move item of a
            // standard system menu does.
            Win32API.SendMessage(Handle, (int)WindowMessage.SYSCOMMAND, (IntPtr)SysCommand.SC_MOVE, IntPtr.Zero);
        }
        //------------------------------------------------------------------------------
        //! @brief  　クリックイベント: 閉じる
        //! @param[in]	se  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        //------------------------------------------------------------------------------
        //! @brief  　 popup の 配置 : contextmenu
        //! @param[in]	popupSize   : ポップアップサイズ
        //! @param[in]	targetSize  : ターゲットサイズ
        //! @param[in]	offset      : オフセット
        //! @return		配置情報
        //------------------------------------------------------------------------------
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            // Matches the CustomPopupPlacementCallback signature but ignores all three arguments,
            // returning one placement that puts the popup's top-left corner at the target's
            // top-left corner with vertical as the primary axis.
            CustomPopupPlacement p = new CustomPopupPlacement
                (
                    new Point(0, 0),
                    PopupPrimaryAxis.Vertical
                );
            return new CustomPopupPlacement[] { p };
        }
        //------------------------------------------------------------------------------
        //! @brief  　メニューを表示する
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        private void ShowContextMenu()
        {
            var menu = this.SystemMenu;
            if (menu == null) return;
            // The dialog is set as the placement target before opening so the menu is positioned
            // against this window.
            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }
        //------------------------------------------------------------------------------
        //! @brief  　オーバーライド : OnKeyDown
        //! @param[in]	e   : イベント情報
        //! @return		なし
        //------------------------------------------------------------------------------
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; the
            // equality test requires Alt alone, so Ctrl+Alt+Space does not match.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                ShowContextMenu();
                e.Handled = true;
                return;
            }
            if (Key.Return == e.Key)
            {
                // Setting DialogResult closes the window and makes ShowDialog return true; it is
                // only valid when the dialog was opened with ShowDialog, otherwise WPF throws
                // InvalidOperationException.
                DialogResult = true;
                e.Handled = true;

                return;
            }
            base.OnKeyDown(e);
        }
        //------------------------------------------------------------------------------
        //! @brief  　メソッド : SystemMenu
        //! @param[in]	hwnd    : ハンドル
        //! @param[in]	msg     : メッセージ
        //! @param[in]	wParam  : 追加情報 1
        //! @param[in]	lParam  : 追加情報 2
        //! @param[in]	handled : 
        //! @return		IntPtr.Zero
        //------------------------------------------------------------------------------
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The message and wParam go to Win32API.SystemMenu, which may set handled; the zero
            // returned here only counts when handled ends up true.
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
            return IntPtr.Zero;
        }
    }
}
