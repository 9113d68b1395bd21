/*
 * Runs a falling-block game on a window with no standard frame. A fixed grid of Rectangles is
 * built once, and Draw only recolours it from a BlockGame. Every game action, whether from a key
 * press or a DispatcherTimer tick, goes through Step. Step applies the action, redraws, and either
 * adjusts the tick interval for the current level or hands over to EndGame. EndGame stops the
 * timer, offers the ranking and shows the scores. The top-five ranking is read from Settings at
 * start-up and written back after a new entry and again on closing, together with the window
 * position.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System;

using ControlLibrary;
using Blockpuzzle.Properties;

namespace Blockpuzzle
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 1 マスの大きさ (px)
        /// </summary>
        private const double CellSize = 24;

        /// <summary>
        /// 空きマスとピースの種類 (I, O, T, S, Z, J, L) ごとの色 : 盤面の値で引く
        /// </summary>
        private static readonly Brush[] cellBrushes =
        {
            Brushes.Black, Brushes.Cyan, Brushes.Gold, Brushes.MediumPurple,
            Brushes.LimeGreen, Brushes.Red, Brushes.RoyalBlue, Brushes.Orange,
        };

        /// <summary>
        /// Indexed [y, x] like BlockGame.Field, so Draw can copy the board cell by cell with the
        /// same indices.
        /// </summary>
        private readonly Rectangle[,] cells = new Rectangle[BlockGame.Height, BlockGame.Width];
        /// <summary>
        /// Each tick moves the piece down one row. Its interval follows game.Interval; for example,
        /// 25 lines gives level 3, which gives 1000 - 2 * 80 = 840 ms.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Loaded from the five saved slots in the constructor; it outlives individual games
        /// because NewGame replaces only the game.
        /// </summary>
        private readonly RankList rank;
        /// <summary>
        /// Replaced by each NewGame. The tick and key lambdas read this field when they run, so
        /// they always act on the current game.
        /// </summary>
        private BlockGame game;

        /// <summary>
        /// Stays zero until the HWND exists, so it is used only from Loaded onward.
        /// </summary>
        private IntPtr Handle => new WindowInteropHelper(this).Handle;
        /// <summary>
        /// The "as" cast yields null when the resource is not a ContextMenu, and ShowContextMenu
        /// returns early in that case.
        /// </summary>
        private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;

        //------------------------------------------------------------------------------
        //! @brief  　コンストラクタ : MainWindow.xaml の 初期化
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        public MainWindow()
        {
            // InitializeComponent must run first, because the loop below adds to Board and the
            // NewGame call at the end draws into the score texts and reads GameOverText.
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
            // Any left-button press on the window body starts a window drag, which stands in for a
            // title bar.
            MouseLeftButtonDown += (se, ex) => DragMove();
            Title = Properties.Resources.AppName;

            // 盤面のマスを並べておき、描画では色だけを変える
            for (int y = 0; y < BlockGame.Height; ++y)
            {
                for (int x = 0; x < BlockGame.Width; ++x)
                {
                    // One pixel smaller than the grid step, so neighbouring cells leave a
                    // one-pixel gap between them.
                    var cell = new Rectangle { Width = CellSize - 1, Height = CellSize - 1 };
                    // Cell positions are index times CellSize; for example, x = 3 is placed at 72
                    // px.
                    Canvas.SetLeft(cell, x * CellSize);
                    Canvas.SetTop(cell, y * CellSize);
                    Board.Children.Add(cell);
                    cells[y, x] = cell;
                }
            }

            var set = Settings.Default;
            // RankList skips empty or unreadable slots, so a first run starts with an empty
            // ranking.
            rank = new RankList(set.Rank1, set.Rank2, set.Rank3, set.Rank4, set.Rank5);
            // The handler is attached before NewGame starts the timer, so the first tick already
            // has somewhere to go.
            timer.Tick += (se, ex) => Step(() => game.Down());
            NewGame();
        }
        //------------------------------------------------------------------------------
        //! @brief  　オーバーライド : OnSourceInitialized (前回の位置に戻す)
        //! @param[in]	e   : イベント情報
        //! @return		なし
        //------------------------------------------------------------------------------
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Runs once the HWND exists, which is earlier than Loaded, so the saved position is
            // applied before the window is laid out on screen.
            Win32API.SetWindowPosition(Settings.Default.MainWindow, this, false, false);
        }
        //------------------------------------------------------------------------------
        //! @brief  　イベント : Loaded
        //! @param[in]	sender  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Win32API.SetDarkModeCaption(this, true);
            // Handle is only non-zero from here on, which is why the hook is added in Loaded and
            // not in the constructor.
            var hwndSource = HwndSource.FromHwnd(Handle);
            hwndSource.AddHook(WndProc);
            // キーを受けるのはウインドウ自身
            Focus();
        }
        //------------------------------------------------------------------------------
        //! @brief  　イベント : Closing (位置とランキングを保存)
        //! @param[in]	sender  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The timer is stopped first, so no tick can run Step while settings are being saved.
            timer.Stop();
            Settings.Default.MainWindow = Win32API.GetWindowPosition(this);
            // The ranking is stored again even when EndGame has already stored it, which keeps the
            // Settings slots matching rank on every exit path.
            StoreRank();
            Settings.Default.SaveSetting();
        }
        //------------------------------------------------------------------------------
        //! @brief  　新しいゲームを始める
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        private void NewGame()
        {
            // Discards any running game without a ranking check. The new BlockGame has already
            // placed its first piece on an empty board.
            game = new BlockGame();
            GameOverText.Visibility = Visibility.Hidden;
            // The interval is reset to the level-1 value, 1000 ms, because the previous game may
            // have shortened it.
            timer.Interval = TimeSpan.FromMilliseconds(game.Interval);
            timer.Start();
            Draw();
        }
        //------------------------------------------------------------------------------
        //! @brief  　1 手進めて描き直す : 終わっていれば終了処理へ
        //! @param[in]	action  : ゲームへの操作
        //! @return		なし
        //------------------------------------------------------------------------------
        private void Step(Action action)
        {
            // Ignores input and ticks once the game is over, so keys other than F2 do nothing
            // until a new game starts.
            if (game.GameOver) return;
            action();
            // Drawing happens before EndGame, so the final board is visible behind the name and
            // score dialogs.
            Draw();
            if (game.GameOver)
            {
                EndGame();
                return;
            }
            // レベルが上がると間隔が縮む
            var interval = TimeSpan.FromMilliseconds(game.Interval);
            // Comparing first leaves the timer untouched in the usual case where the level has not
            // changed. The interval reaches its 100 ms floor at level 13, where 1000 - 12 * 80 =
            // 40.
            if (timer.Interval != interval) timer.Interval = interval;
        }
        //------------------------------------------------------------------------------
        //! @brief  　盤面・落下中のピース・得点を描く
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        private void Draw()
        {
            for (int y = 0; y < BlockGame.Height; ++y)
            {
                for (int x = 0; x < BlockGame.Width; ++x)
                {
                    // Field holds 0 for empty and 1 to 7 for locked pieces, which maps directly
                    // onto the eight brushes.
                    cells[y, x].Fill = cellBrushes[game.Field[y, x]];
                }
            }
            // 入れなかったピースは盤面に重ねない
            if (!game.GameOver)
            {
                foreach (var (x, y) in game.PieceCells())
                {
                    // Kind runs from 0 to 6, so adding 1 gives the same colour that the piece will
                    // have once Down locks it into Field.
                    cells[y, x].Fill = cellBrushes[game.Kind + 1];
                }
            }
            // The "#,0" format groups thousands in the current culture; for example, 12345 becomes
            // "12,345" with a comma separator.
            ScoreText.Text = game.Score.ToString("#,0");
            LevelText.Text = game.Level.ToString();
            LinesText.Text = game.Lines.ToString();
        }
        //------------------------------------------------------------------------------
        //! @brief  　ゲーム終了 : ランキングに入れば名前を聞き、ランキングを見せる
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        private void EndGame()
        {
            // Stopped before the modal dialogs, because ShowDialog keeps dispatching, so ticks
            // would otherwise keep arriving while the dialogs are open.
            timer.Stop();
            GameOverText.Visibility = Visibility.Visible;
            // IsEntry rejects a score of 0, so a game that clears no lines never asks for a name.
            if (rank.IsEntry(game.Score))
            {
                var dlg = new NameDlg { Owner = this };
                dlg.ShowDialog();
                // 名前は入力のまま (空なら ScoreDlg が "---" と表示する)
                rank.Add(game.Score, dlg.MyName);
                // Written straight away, so Settings hold the new entry even before Closing saves
                // them.
                StoreRank();
            }
            new ScoreDlg(rank.List) { Owner = this }.ShowDialog();
        }
        //------------------------------------------------------------------------------
        //! @brief  　ランキングを設定 Rank1～Rank5 へ書き戻す
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        private void StoreRank()
        {
            // ToStrings always returns exactly RankList.Max (5) strings, padding with empty ones,
            // so indices 0 to 4 are always valid.
            var ranks = rank.ToStrings();
            var set = Settings.Default;
            set.Rank1 = ranks[0];
            set.Rank2 = ranks[1];
            set.Rank3 = ranks[2];
            set.Rank4 = ranks[3];
            set.Rank5 = ranks[4];
        }
        //------------------------------------------------------------------------------
        //! @brief  　クリックイベント: 移動
        //! @param[in]	sender  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Sends the window its own move command, which starts a keyboard move, because the
            // window has no caption of its own to drag.
            Win32API.SendMessage(Handle, (int)WindowMessage.SYSCOMMAND, (IntPtr)SysCommand.SC_MOVE, IntPtr.Zero);
        }
        //------------------------------------------------------------------------------
        //! @brief  　クリックイベント: バージョン情報
        //! @param[in]	sender  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            App.AboutDlg(Handle);
        }
        //------------------------------------------------------------------------------
        //! @brief  　クリックイベント: 閉じる
        //! @param[in]	sender  : コントローラ
        //! @param[in]	e   :
        //! @return		なし
        //------------------------------------------------------------------------------
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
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
            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }
        //------------------------------------------------------------------------------
        //! @brief  　オーバーライド : OnKeyDown (キーをピースの操作にする)
        //! @param[in]	e   : イベント情報
        //! @return		なし
        //------------------------------------------------------------------------------
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // With Alt held, Space arrives as Key.System and the real key is in SystemKey. This
            // opens the custom ContextMenu instead of the native system menu.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                ShowContextMenu();
                e.Handled = true;
                return;
            }
            // Only the keys listed here are marked handled; any other key goes to the base class
            // unchanged.
            switch (e.Key)
            {
                case Key.Left:  Step(() => game.Move(-1)); break;
                case Key.Right: Step(() => game.Move(1)); break;
                case Key.Up:    Step(() => game.Rotate()); break;
                case Key.Down:  Step(() => game.Down()); break;
                // Drop calls Down until it returns false, so one Space press locks the piece and
                // brings in the next piece within a single Step.
                case Key.Space: Step(() => game.Drop()); break;
                // F2 bypasses Step, so it also works after game over.
                case Key.F2:    NewGame(); break;
                default:
                    base.OnKeyDown(e);
                    return;
            }
            e.Handled = true;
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
            // The hook always returns zero; whether the message was consumed is reported only
            // through handled.
            Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);
            return IntPtr.Zero;
        }
    }
}
