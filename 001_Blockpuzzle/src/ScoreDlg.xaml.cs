/*
 * Shows up to five ranking entries from the list given to the constructor in five fixed rows, each
 * with a score label and a name text block. Empty places are filled with "---". Loaded turns on
 * the dark caption through Win32API, installs a window message hook and focuses the OK button.
 * Dragging, the Alt+Space menu, the move and close commands and the placement callback work as in
 * NameDlg. Return has no special handling here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Collections.Generic;
using System;

using ControlLibrary;
using Blockpuzzle.Properties;

namespace Blockpuzzle
{
    public partial class ScoreDlg: Window
    {
        /// <summary>
        /// IntPtr.Zero until the native window exists; it is used from Loaded on and by Move_Click.
        /// </summary>
        private IntPtr Handle => new WindowInteropHelper(this).Handle;
        private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;

        //------------------------------------------------------------------------------
        //! @brief  　コンストラクタ : ScoreDlg.xaml の 初期化
        //! @param[in]	vRank   : 順位テーブル
        //! @return		なし
        //------------------------------------------------------------------------------
        public ScoreDlg(List<Ranking> vRank)
        {
            InitializeComponent();
            Loaded += ScoreDlg_Loaded;
            MouseLeftButtonDown += (se, ex) => DragMove();

            string sScore, sName;
            // The loop always runs five times and indexes the list with i - 1; entries past the
            // fifth are ignored and missing ones become "---". For example, with [{score 12345,
            // name "Ann"}, {score 0, name ""}], row 1 shows 12,345 and Ann (with comma grouping
            // under cultures that use it), row 2 shows --- and ---, and rows 3 to 5 show --- and
            // ---.
            for (int i = 1; i <= 5; ++i)
            {
                if (i - 1 < vRank.Count)
                {
                    sName = vRank[i - 1].name;
                    // "#,0" gives group separators and no decimals; a score of zero or below shows
                    // "---" instead of a number.
                    if (0 < vRank[i - 1].score)     sScore = vRank[i - 1].score.ToString("#,0");
                    else                            sScore = "---";
                    // The name check is independent of the score, so a row can show a score with
                    // "---" as its name or a name with "---" as its score.
                    if (string.IsNullOrEmpty(sName))    sName = "---";
                }
                else
                {
                    sScore = "---";
                    sName = "---";
                }

                // Each row is a separate named control pair rather than a collection, so the loop
                // index is mapped by hand; a sixth row would need both a larger loop bound and a
                // new case.
                switch (i)
                {
                    case 1: No1.Content = sScore; Name1.Text = sName; break;
                    case 2: No2.Content = sScore; Name2.Text = sName; break;
                    case 3: No3.Content = sScore; Name3.Text = sName; break;
                    case 4: No4.Content = sScore; Name4.Text = sName; break;
                    case 5: No5.Content = sScore; Name5.Text = sName; break;
                }
            }
            // The title comes from the localised resource M_Rank.
            Title = Properties.Resources.M_Rank;
        }
        //------------------------------------------------------------------------------
        //! @brief  　イベント : Loaded
        //! @param[in]	sender  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void ScoreDlg_Loaded(object sender, RoutedEventArgs e)
        {
            // The dark caption call and the hook both need the native handle, which exists by
            // Loaded; focusing OK here makes keyboard input start at that button.
            Win32API.SetDarkModeCaption(this, true);
            var hwndSource = HwndSource.FromHwnd(Handle);
            hwndSource.AddHook(WndProc);

            OK.Focus();
        }
        //------------------------------------------------------------------------------
        //! @brief  　クリックイベント: 移動
        //! @param[in]	sender  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Sends SC_MOVE to its own window so Windows enters its move mode, where the window
            // follows the arrow keys or mouse.
            Win32API.SendMessage(Handle, (int)WindowMessage.SYSCOMMAND, (IntPtr)SysCommand.SC_MOVE, IntPtr.Zero);
        }
        //------------------------------------------------------------------------------
        //! @brief  　クリックイベント: 閉じる
        //! @param[in]	se   : コントローラ
        //! @param[in]	e    : 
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
            // Matches the CustomPopupPlacementCallback signature but ignores its arguments,
            // returning one placement at the target's top-left corner with vertical as the primary
            // axis.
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
            // The dialog becomes the placement target before the menu opens, so the menu is
            // positioned against this window.
            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }
        //------------------------------------------------------------------------------
        //! @brief  　オーバーライド : OnKeyDown
        //! @param[in]	e    : イベント情報
        //! @return		なし
        //------------------------------------------------------------------------------
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // With Alt held, WPF puts the real key in SystemKey; the equality test requires Alt
            // alone, so other modifier combinations fall through to the base handler.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                ShowContextMenu();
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
            // The message and wParam are handed to Win32API.SystemMenu, which may set handled; the
            // returned zero only counts when handled is true.
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
            return IntPtr.Zero;
        }
    }
}
