// Stand-in for the Emoji.Wpf package, which is not served here.
// Its two controls are the plain WPF TextBox and TextBlock: text shows, without colour emoji.
namespace Emoji.Wpf
{
	/// <summary>
	/// 絵文字対応テキストボックスの代替 (通常の TextBox)
	/// </summary>
	public class TextBox : System.Windows.Controls.TextBox
	{
	}

	/// <summary>
	/// 絵文字対応テキストブロックの代替 (通常の TextBlock)
	/// </summary>
	public class TextBlock : System.Windows.Controls.TextBlock
	{
	}
}
