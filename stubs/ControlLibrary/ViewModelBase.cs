// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ControlLibrary
{
	/// <summary>
	/// プロパティ変更通知の基底クラス
	/// </summary>
	public class ViewModelBase : INotifyPropertyChanged
	{
		/// <summary>
		/// プロパティ変更イベント
		/// </summary>
		public event PropertyChangedEventHandler? PropertyChanged;

		/// <summary>
		/// プロパティ変更を通知する
		/// </summary>
		/// <param name="name">プロパティ名</param>
		protected void OnPropertyChanged([CallerMemberName] string? name = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
