// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;

namespace ControlLibrary
{
	/// <summary>
	/// バージョン情報ダイアログ
	/// </summary>
	public class AboutDialog : Window
	{
		private readonly bool _dark;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="info">表示する情報</param>
		public AboutDialog(VersionInfo info)
		{
			_dark = info.AutoMode ? ColorTheme.IsSystemDark() : info.DarkMode;
			Brush fore = _dark ? Brushes.White : SystemColors.WindowTextBrush;

			Title = info.Title;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			ShowInTaskbar = false;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
			Background = _dark ? new SolidColorBrush(ColorTheme.DarkBack) : SystemColors.WindowBrush;
			Foreground = fore;

			Hyperlink link = new(new Run(info.VectorUrl));
			if (Uri.TryCreate(info.VectorUrl, UriKind.Absolute, out Uri? uri))
			{
				link.NavigateUri = uri;
			}
			if (_dark)
			{
				link.Foreground = new SolidColorBrush(Color.FromRgb(0x99, 0xCC, 0xFF));
			}
			link.RequestNavigate += (s, e) =>
			{
				Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
				e.Handled = true;
			};

			Button ok = new() { Content = "OK", Width = 80, IsDefault = true, IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
			ok.Click += (s, e) => DialogResult = true;

			StackPanel text = new() { Margin = new Thickness(12, 0, 0, 0) };
			text.Children.Add(new TextBlock { Text = info.Title, FontWeight = FontWeights.Bold, Foreground = fore });
			text.Children.Add(new TextBlock { Text = info.Copyright, Margin = new Thickness(0, 6, 0, 0), Foreground = fore });
			text.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 6, 0, 0) });
			text.Children.Add(ok);

			StackPanel root = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(16) };
			root.Children.Add(new Image { Source = info.IconImage, Width = 48, Height = 48, VerticalAlignment = VerticalAlignment.Top });
			root.Children.Add(text);
			Content = root;

			SourceInitialized += (s, e) => Win32API.SetDarkModeCaption(this, _dark);
		}

		/// <summary>
		/// ネイティブのウィンドウを親にしてモーダル表示する
		/// </summary>
		/// <param name="ownerHandle">親ウィンドウのハンドル</param>
		/// <param name="param">予備（使わない）</param>
		/// <returns>ShowDialog の結果</returns>
		public bool? Show3(nint ownerHandle, object? param)
		{
			if (ownerHandle == 0)
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			else
			{
				new WindowInteropHelper(this).Owner = ownerHandle;
			}
			return ShowDialog();
		}
	}
}
