namespace Extraction
{
	/// <summary>
	/// 読み込み範囲 (シート・列・行)
	/// </summary>
	public class SheetData
	{
		/// <summary>
		/// シート名
		/// </summary>
		public string Name { get; set; } = Properties.Settings.Default.Sheet;

		/// <summary>
		/// 開始列 (A～)
		/// </summary>
		public string MinColum { get; set; } = Properties.Settings.Default.MinColum;

		/// <summary>
		/// 終了列
		/// </summary>
		public string MaxColum { get; set; } = Properties.Settings.Default.MaxColum;

		/// <summary>
		/// ヘッダー行
		/// </summary>
		public int HeadLine { get; set; } = Properties.Settings.Default.HeadLine;

		/// <summary>
		/// 開始行
		/// </summary>
		public int MinLine { get; set; } = Properties.Settings.Default.MinLine;

		/// <summary>
		/// 終了行
		/// </summary>
		public int MaxLine { get; set; } = Properties.Settings.Default.MaxLine;
	}
}
