namespace Blockpuzzle
{
	/// <summary>
	/// ランキング情報を保持
	/// </summary>
	public class Ranking
	{
		public int score;

		public string name;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Ranking()
		{
		}
	}
}
