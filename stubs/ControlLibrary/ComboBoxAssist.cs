// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace ControlLibrary
{
	/// <summary>
	/// 透かし文字付きの編集可能なコンボボックス
	/// </summary>
	public class ComboBoxAssist : ComboBox
	{
		/// <summary>
		/// 透かし文字の依存関係プロパティ
		/// </summary>
		public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
			nameof(Watermark), typeof(string), typeof(ComboBoxAssist), new PropertyMetadata(string.Empty));

		private WatermarkAdorner? _adorner;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ComboBoxAssist()
		{
			IsEditable = true;
			Loaded += (s, e) =>
			{
				if (_adorner == null && AdornerLayer.GetAdornerLayer(this) is AdornerLayer layer)
				{
					_adorner = new WatermarkAdorner(this);
					layer.Add(_adorner);
				}
				ChangeTheme();
			};
		}

		/// <summary>
		/// 空の時に表示する透かし文字
		/// </summary>
		public string Watermark
		{
			get => (string)GetValue(WatermarkProperty);
			set => SetValue(WatermarkProperty, value);
		}

		/// <summary>
		/// システムのライト／ダーク設定を当て直す
		/// </summary>
		public void ChangeTheme()
		{
			TextBox? box = GetTemplateChild("PART_EditableTextBox") as TextBox;
			if (ColorTheme.IsSystemDark())
			{
				Brush back = new SolidColorBrush(Color.FromRgb(0x2B, 0x2B, 0x2B));
				Background = back;
				Foreground = Brushes.White;
				if (box != null)
				{
					box.Background = back;
					box.Foreground = Brushes.White;
					box.CaretBrush = Brushes.White;
				}
			}
			else
			{
				ClearValue(BackgroundProperty);
				ClearValue(ForegroundProperty);
				box?.ClearValue(BackgroundProperty);
				box?.ClearValue(ForegroundProperty);
				box?.ClearValue(TextBoxBase.CaretBrushProperty);
			}
		}

		/// <inheritdoc/>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.Property == TextProperty || e.Property == WatermarkProperty || e.Property == IsKeyboardFocusWithinProperty)
			{
				_adorner?.InvalidateVisual();
			}
		}

		/// <summary>
		/// 透かし文字を描く装飾
		/// </summary>
		private sealed class WatermarkAdorner : Adorner
		{
			private readonly ComboBoxAssist _combo;

			public WatermarkAdorner(ComboBoxAssist combo) : base(combo)
			{
				_combo = combo;
				IsHitTestVisible = false;
			}

			protected override void OnRender(DrawingContext dc)
			{
				if (!string.IsNullOrEmpty(_combo.Text) || _combo.IsKeyboardFocusWithin || string.IsNullOrEmpty(_combo.Watermark))
				{
					return;
				}
				FormattedText ft = new(_combo.Watermark, CultureInfo.CurrentUICulture, _combo.FlowDirection,
					new Typeface(_combo.FontFamily, _combo.FontStyle, _combo.FontWeight, _combo.FontStretch),
					_combo.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
				ft.MaxTextWidth = Math.Max(1, _combo.ActualWidth - _combo.Padding.Left - 24);
				ft.MaxLineCount = 1;
				ft.Trimming = TextTrimming.CharacterEllipsis;
				dc.DrawText(ft, new Point(_combo.Padding.Left + 3, (_combo.ActualHeight - ft.Height) / 2));
			}
		}
	}
}
