/*
 * Keeps the five best scores as Ranking entries with the highest first. The list is parsed from
 * "score,name" strings and written back as exactly five strings. IsEntry decides whether a score
 * qualifies, and Add inserts it at its place and trims the list back to five.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Blockpuzzle
{
    /// <summary>
    /// 上位 5 件のランキング ("得点,名前" の文字列で保存する)
    /// </summary>
    public class RankList
    {
        /// <summary>
        /// 残す件数
        /// </summary>
        public const int Max = 5;

        /// <summary>
        /// 得点の高い順の一覧 (最大 5 件)
        /// </summary>
        public List<Ranking> List { get; }

        //------------------------------------------------------------------------------
        //! @brief  　コンストラクタ : "得点,名前" の文字列から読み込む
        //! @param[in]	ranks   : 保存された文字列 (空や読めないものは飛ばす)
        //! @return		なし
        //------------------------------------------------------------------------------
        public RankList(params string[] ranks)
        {
            var list = new List<Ranking>();
            foreach (string rank in ranks)
            {
                // 名前にカンマがあってもよいよう、最初のカンマで分ける
                int comma = string.IsNullOrEmpty(rank) ? -1 : rank.IndexOf(',');
                // Strings that are null or empty, or that have no comma, are skipped.
                if (comma < 0) continue;
                // The score is parsed with the invariant culture, matching how ToStrings writes
                // it, so a saved value reads back the same under any culture.
                if (!int.TryParse(rank.Substring(0, comma), NumberStyles.Integer, CultureInfo.InvariantCulture, out int score)) continue;
                list.Add(new Ranking { score = score, name = rank.Substring(comma + 1) });
            }
            // OrderByDescending is a stable sort, so equal scores keep their saved order; at most
            // five entries are kept even if more strings are given.
            List = list.OrderByDescending(r => r.score).Take(Max).ToList();
        }
        //------------------------------------------------------------------------------
        //! @brief  　得点がランキングに入るか
        //! @param[in]	score   : 得点
        //! @return		true = 5 件に満たないか 5 位より高い (0 点は入らない)
        //------------------------------------------------------------------------------
        public bool IsEntry(int score)
        {
            // Once the list is full, a new score must be strictly higher than fifth place. If
            // fifth place holds 1000, a new 1000 does not enter.
            return 0 < score && (List.Count < Max || List[Max - 1].score < score);
        }
        //------------------------------------------------------------------------------
        //! @brief  　その順位に加える : 同点は先にいた方が上、6 位以下は落とす
        //! @param[in]	score   : 得点
        //! @param[in]	name    : 名前
        //! @return		なし
        //------------------------------------------------------------------------------
        public void Add(int score, string name)
        {
            // Finds the first entry with a strictly lower score, so a new score goes below
            // existing equal scores. For example, adding 500 to [900, 500, 500] gives index 3.
            int index = List.FindIndex(r => r.score < score);
            // No lower entry was found, so the new score is appended at the end.
            if (index < 0) index = List.Count;
            List.Insert(index, new Ranking { score = score, name = name ?? string.Empty });
            // Drops whatever was pushed to sixth place, keeping Count at no more than five.
            if (Max < List.Count) List.RemoveRange(Max, List.Count - Max);
        }
        //------------------------------------------------------------------------------
        //! @brief  　保存用の 5 つの文字列 (ないところは "")
        //! @param[in]	なし
        //! @return		"得点,名前" の配列
        //------------------------------------------------------------------------------
        public string[] ToStrings()
        {
            var ranks = new string[Max];
            for (int i = 0; i < Max; ++i)
            {
                // A name containing commas round-trips, because the constructor splits only at the
                // first comma.
                ranks[i] = i < List.Count ? List[i].score.ToString(CultureInfo.InvariantCulture) + "," + List[i].name : string.Empty;
            }
            return ranks;
        }
    }
}
