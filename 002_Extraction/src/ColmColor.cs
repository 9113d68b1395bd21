using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Extraction
{
	/// <summary>
	/// セルの背景色 (ソート中の列を強調する)
	/// </summary>
	public class ColmColor : IValueConverter
	{
		/// <summary>
		/// ソート中の列の背景
		/// </summary>
		private static readonly Brush _SortBrush = CreateBrush();

		/// <summary>
		/// 列タグ ("DIM[0]" など) がソート中の列なら強調色、それ以外は透明
		/// </summary>
		/// <param name="value">行のデータ (使わない)</param>
		/// <param name="targetType"></param>
		/// <param name="parameter">列タグ</param>
		/// <param name="culture"></param>
		/// <returns></returns>
		public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		{
			if (parameter is string tag
				&& Application.Current?.MainWindow is MainWindow mw
				&& mw.SortColumn(tag))
			{
				return _SortBrush;
			}
			return Brushes.Transparent;
		}

		/// <summary>
		/// 逆変換はしない
		/// </summary>
		public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// 強調色のブラシを作る (半透明の青)
		/// </summary>
		/// <returns></returns>
		private static Brush CreateBrush()
		{
			SolidColorBrush brush = new SolidColorBrush(Color.FromArgb(0x28, 0x00, 0x78, 0xD7));
			brush.Freeze();
			return brush;
		}
	}
}
