using System;

namespace Blockpuzzle
{
    /// <summary>
    /// ブロックパズルのルール (盤面・ピース・移動・回転・行消去・得点・ゲームオーバー)
    /// </summary>
    public class BlockGame
    {
        /// <summary>
        /// 盤面の幅 (マス)
        /// </summary>
        public const int Width = 10;

        /// <summary>
        /// 盤面の高さ (マス)
        /// </summary>
        public const int Height = 20;

        /// <summary>
        /// ピースの種類 (I, O, T, S, Z, J, L) ごとの枠の大きさ
        /// </summary>
        private static readonly int[] boxSize = { 4, 2, 3, 3, 3, 3, 3 };

        /// <summary>
        /// ピースの種類ごとの 4 マス (枠内の x, y の組)
        /// </summary>
        private static readonly int[][] shapes =
        {
            new[] { 0, 1, 1, 1, 2, 1, 3, 1 },   // I
            new[] { 0, 0, 1, 0, 0, 1, 1, 1 },   // O
            new[] { 1, 0, 0, 1, 1, 1, 2, 1 },   // T
            new[] { 1, 0, 2, 0, 0, 1, 1, 1 },   // S
            new[] { 0, 0, 1, 0, 1, 1, 2, 1 },   // Z
            new[] { 0, 0, 0, 1, 1, 1, 2, 1 },   // J
            new[] { 2, 0, 0, 1, 1, 1, 2, 1 },   // L
        };

        /// <summary>
        /// 同時に消した行数 (0～4) ごとの得点 (レベル倍する)
        /// </summary>
        private static readonly int[] lineScore = { 0, 100, 300, 500, 800 };

        private readonly Random random;

        /// <summary>
        /// 盤面 [y, x] : 0 = 空き、1～7 = 固定されたピースの種類 + 1
        /// </summary>
        public int[,] Field { get; } = new int[Height, Width];

        /// <summary>
        /// 落下中のピースの種類 (0～6)
        /// </summary>
        public int Kind { get; private set; }

        /// <summary>
        /// 落下中のピースの枠の位置 (左上) と回転 (0～3)
        /// </summary>
        public int X { get; private set; }
        public int Y { get; private set; }
        public int Rotation { get; private set; }

        /// <summary>
        /// 得点
        /// </summary>
        public int Score { get; private set; }

        /// <summary>
        /// 消した行数の合計
        /// </summary>
        public int Lines { get; private set; }

        /// <summary>
        /// 新しいピースが入れずに終わった
        /// </summary>
        public bool GameOver { get; private set; }

        /// <summary>
        /// レベル : 消した行 10 行ごとに 1 上がる
        /// </summary>
        public int Level => 1 + Lines / 10;

        /// <summary>
        /// 1 行落ちる間隔 (ミリ秒) : レベルが上がるほど短い
        /// </summary>
        public int Interval => Math.Max(100, 1000 - (Level - 1) * 80);

        //------------------------------------------------------------------------------
        //! @brief  　コンストラクタ : 空の盤面に最初のピースを出す
        //! @param[in]	random  : ピースを選ぶ乱数 (null なら新規)
        //! @return		なし
        //------------------------------------------------------------------------------
        public BlockGame(Random random = null)
        {
            this.random = random ?? new Random();
            NextPiece();
        }
        //------------------------------------------------------------------------------
        //! @brief  　落下中のピースを置き換える (盤面に重なっても置く)
        //! @param[in]	kind    : 種類 (0～6)
        //! @param[in]	x       : 枠の左端
        //! @param[in]	y       : 枠の上端
        //! @param[in]	rotation: 回転 (0～3)
        //! @return		なし
        //------------------------------------------------------------------------------
        public void SetPiece(int kind, int x, int y, int rotation = 0)
        {
            Kind = kind;
            X = x;
            Y = y;
            Rotation = rotation & 3;
        }
        //------------------------------------------------------------------------------
        //! @brief  　ピースの 4 マスの盤面上の位置
        //! @param[in]	x, y, rotation : 枠の位置と回転
        //! @return		(x, y) の配列
        //------------------------------------------------------------------------------
        private (int x, int y)[] Cells(int x, int y, int rotation)
        {
            var shape = shapes[Kind];
            int n = boxSize[Kind];
            var cells = new (int x, int y)[4];
            for (int i = 0; i < 4; ++i)
            {
                int cx = shape[i * 2], cy = shape[i * 2 + 1];
                // 枠の中で右回りに 90 度ずつ回す
                for (int r = 0; r < rotation; ++r)
                {
                    (cx, cy) = (n - 1 - cy, cx);
                }
                cells[i] = (x + cx, y + cy);
            }
            return cells;
        }
        //------------------------------------------------------------------------------
        //! @brief  　落下中のピースの 4 マス (描画用)
        //! @param[in]	なし
        //! @return		(x, y) の配列
        //------------------------------------------------------------------------------
        public (int x, int y)[] PieceCells() => Cells(X, Y, Rotation);

        //------------------------------------------------------------------------------
        //! @brief  　ピースがその位置に置けるか
        //! @param[in]	x, y, rotation : 枠の位置と回転
        //! @return		true = 盤面の中で、空いたマスだけに乗る
        //------------------------------------------------------------------------------
        private bool Fits(int x, int y, int rotation)
        {
            foreach (var (cx, cy) in Cells(x, y, rotation))
            {
                if (cx < 0 || Width <= cx || cy < 0 || Height <= cy || Field[cy, cx] != 0) return false;
            }
            return true;
        }
        //------------------------------------------------------------------------------
        //! @brief  　左右に動かす
        //! @param[in]	dx  : -1 = 左、1 = 右
        //! @return		動いたら true
        //------------------------------------------------------------------------------
        public bool Move(int dx)
        {
            if (GameOver || !Fits(X + dx, Y, Rotation)) return false;
            X += dx;
            return true;
        }
        //------------------------------------------------------------------------------
        //! @brief  　右に回す : 壁や他のブロックに当たるときは左右に少しずらして試す
        //! @param[in]	なし
        //! @return		回ったら true
        //------------------------------------------------------------------------------
        public bool Rotate()
        {
            if (GameOver) return false;
            int rotation = (Rotation + 1) & 3;
            foreach (int dx in new[] { 0, -1, 1, -2, 2 })
            {
                if (Fits(X + dx, Y, rotation))
                {
                    X += dx;
                    Rotation = rotation;
                    return true;
                }
            }
            return false;
        }
        //------------------------------------------------------------------------------
        //! @brief  　1 行下げる : 下がれなければ固定し、揃った行を消して次のピースを出す
        //! @param[in]	なし
        //! @return		下がったら true、固定したら false
        //------------------------------------------------------------------------------
        public bool Down()
        {
            if (GameOver) return false;
            if (Fits(X, Y + 1, Rotation))
            {
                Y++;
                return true;
            }
            foreach (var (cx, cy) in PieceCells())
            {
                Field[cy, cx] = Kind + 1;
            }
            ClearRows();
            NextPiece();
            return false;
        }
        //------------------------------------------------------------------------------
        //! @brief  　一番下まで落として固定する
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        public void Drop()
        {
            while (Down())
            {
            }
        }
        //------------------------------------------------------------------------------
        //! @brief  　揃った行を消して上の行を下ろし、得点を加える
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        private void ClearRows()
        {
            int cleared = 0;
            // 下の行から見て、揃っていない行だけを dst へ詰める
            int dst = Height - 1;
            for (int y = Height - 1; 0 <= y; --y)
            {
                bool full = true;
                for (int x = 0; x < Width; ++x)
                {
                    if (Field[y, x] == 0) full = false;
                }
                if (full)
                {
                    cleared++;
                    continue;
                }
                for (int x = 0; x < Width; ++x)
                {
                    Field[dst, x] = Field[y, x];
                }
                dst--;
            }
            for (; 0 <= dst; --dst)
            {
                for (int x = 0; x < Width; ++x)
                {
                    Field[dst, x] = 0;
                }
            }
            // 得点は消す前のレベルで数える
            Score += lineScore[cleared] * Level;
            Lines += cleared;
        }
        //------------------------------------------------------------------------------
        //! @brief  　次のピースを上端の中央に出す : 入れなければゲームオーバー
        //! @param[in]	なし
        //! @return		なし
        //------------------------------------------------------------------------------
        private void NextPiece()
        {
            int kind = random.Next(shapes.Length);
            SetPiece(kind, (Width - boxSize[kind]) / 2, 0);
            if (!Fits(X, Y, Rotation)) GameOver = true;
        }
    }
}
