using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Extraction
{
	/// <summary>
	/// 列ヘッダーのソート方向の矢印
	/// </summary>
	public class SortAdorner : Adorner
	{
		/// <summary>
		/// 昇順 (上向きの三角)
		/// </summary>
		private static readonly Geometry _AscGeometry = Geometry.Parse("M 0,5 L 4.5,0 L 9,5 Z");

		/// <summary>
		/// 降順 (下向きの三角)
		/// </summary>
		private static readonly Geometry _DescGeometry = Geometry.Parse("M 0,0 L 4.5,5 L 9,0 Z");

		/// <summary>
		/// 矢印の色
		/// </summary>
		private static readonly Brush _ArrowBrush = CreateBrush();

		/// <summary>
		/// ソート方向
		/// </summary>
		public ListSortDirection Direction { get; private set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="element">列ヘッダー</param>
		/// <param name="dir">ソート方向</param>
		public SortAdorner(UIElement element, ListSortDirection dir)
			: base(element)
		{
			Direction = dir;
			IsHitTestVisible = false;
		}

		/// <summary>
		/// 矢印の描画 (ヘッダーの右端・上下中央)
		/// </summary>
		/// <param name="drawingContext"></param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			Size size = AdornedElement.RenderSize;
			if (size.Width < 20)
			{
				return;
			}
			drawingContext.PushTransform(new TranslateTransform(size.Width - 15, (size.Height - 5) / 2));
			drawingContext.DrawGeometry(_ArrowBrush, null,
				ListSortDirection.Ascending == Direction ? _AscGeometry : _DescGeometry);
			drawingContext.Pop();
		}

		/// <summary>
		/// 矢印のブラシを作る
		/// </summary>
		/// <returns></returns>
		private static Brush CreateBrush()
		{
			SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(0x60, 0x60, 0x60));
			brush.Freeze();
			return brush;
		}
	}
}
