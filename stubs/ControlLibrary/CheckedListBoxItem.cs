// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
namespace ControlLibrary
{
	/// <summary>
	/// チェック付きリストの項目
	/// </summary>
	public class CheckedListBoxItem : ViewModelBase
	{
		private bool _isChecked;
		private string _displayMember = string.Empty;
		private object? _valueMember;

		/// <summary>
		/// チェック状態
		/// </summary>
		public bool IsChecked
		{
			get => _isChecked;
			set { _isChecked = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// 表示する文字列
		/// </summary>
		public string DisplayMember
		{
			get => _displayMember;
			set { _displayMember = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// 項目に付ける値
		/// </summary>
		public object? ValueMember
		{
			get => _valueMember;
			set { _valueMember = value; OnPropertyChanged(); }
		}
	}

	/// <summary>
	/// リストの範囲選択の状態
	/// </summary>
	public static class ListBoxSelector
	{
		/// <summary>
		/// 範囲選択のドラッグ中なら true
		/// </summary>
		public static bool isSelect;
	}
}
