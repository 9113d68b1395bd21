// Stand-in for the maker's ControlLibrary (not served anywhere), written from its callers.
// 注意: コンストラクタとフィールド初期化では WPF のオブジェクトを作らない（WPF の無い環境でも new できるように）。
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ControlLibrary
{
	/// <summary>
	/// 最近使ったファイルの管理
	/// </summary>
	public class MruManage
	{
		private readonly bool _showFullPath;
		private int _max = 10;
		private readonly Dictionary<string, string> _iconUris = new(StringComparer.OrdinalIgnoreCase);
		// 値は ImageSource（WPF の型を初期化で読み込まないよう object で持つ）
		private readonly Dictionary<string, object> _icons = new(StringComparer.OrdinalIgnoreCase);
		// 値は ItemCollection（同上）
		private object? _menu;

		/// <summary>
		/// メニュー項目がクリックされた（sender はファイル名の文字列）
		/// </summary>
		public event RoutedEventHandler? ClickEvent;

		/// <summary>
		/// ファイルが履歴から削除された
		/// </summary>
		public event EventHandler<string>? DeleteEvent;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="showFullPath">メニューにフルパスを表示するなら true、ファイル名だけなら false</param>
		public MruManage(bool showFullPath)
		{
			_showFullPath = showFullPath;
		}

		/// <summary>
		/// 履歴の一覧（新しい順）
		/// </summary>
		public ObservableCollection<MRUFile> List { get; } = new();

		/// <summary>
		/// 履歴の数
		/// </summary>
		public int Count => List.Count;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="folder">作業フォルダ（ここでは使わない）</param>
		/// <param name="max">最大件数</param>
		/// <param name="b">予備（ここでは使わない）</param>
		public void Initialize(string folder, int max, bool b)
		{
			_max = max;
		}

		/// <summary>
		/// 拡張子ごとのアイコンを登録する
		/// </summary>
		/// <param name="extension">拡張子（例: .xlsx）</param>
		/// <param name="packUri">画像の pack URI</param>
		public void AddIcon(string extension, string packUri)
		{
			_iconUris[extension] = packUri;
			_icons.Remove(extension);
		}

		/// <summary>
		/// 履歴を全て消す
		/// </summary>
		public void Clear()
		{
			List.Clear();
			Refresh();
		}

		/// <summary>
		/// 末尾に追加する（設定ファイルの読み込み用）
		/// </summary>
		/// <param name="file">ファイル名</param>
		public void Add(string file)
		{
			if (string.IsNullOrEmpty(file) || IndexOf(file) >= 0 || List.Count >= _max)
			{
				return;
			}
			List.Add(new MRUFile(this, file));
		}

		/// <summary>
		/// 先頭に移動または追加する
		/// </summary>
		/// <param name="file">ファイル名</param>
		public void Update(string file)
		{
			if (string.IsNullOrEmpty(file))
			{
				return;
			}
			int i = IndexOf(file);
			if (i >= 0)
			{
				List.RemoveAt(i);
			}
			List.Insert(0, new MRUFile(this, file));
			while (List.Count > _max)
			{
				List.RemoveAt(List.Count - 1);
			}
			Refresh();
		}

		/// <summary>
		/// メニューに履歴を並べる
		/// </summary>
		/// <param name="items">メニューの項目</param>
		/// <param name="withDelete">予備（ここでは使わない）</param>
		public void Update(ItemCollection items, bool withDelete)
		{
			items.Clear();
			foreach (MRUFile mru in List)
			{
				string file = mru.file;
				MenuItem mi = new()
				{
					Header = new TextBlock { Text = _showFullPath ? mru.FilePath : mru.FileName },
				};
				if (mru.Icon is ImageSource icon)
				{
					mi.Icon = new Image { Source = icon, Width = 16, Height = 16 };
				}
				mi.Click += (s, e) => ClickEvent?.Invoke(file, new RoutedEventArgs());
				items.Add(mi);
			}
		}

		/// <summary>
		/// 履歴を表示するメニューを登録して、今の履歴を並べる
		/// </summary>
		/// <param name="items">メニューの項目</param>
		public void SetMenu(ItemCollection items)
		{
			_menu = items;
			Refresh();
		}

		/// <summary>
		/// 履歴から削除する
		/// </summary>
		/// <param name="file">ファイル名</param>
		public void Remove(string file)
		{
			int i = IndexOf(file);
			if (i < 0)
			{
				return;
			}
			List.RemoveAt(i);
			Refresh();
			DeleteEvent?.Invoke(this, file);
		}

		/// <summary>
		/// 拡張子のアイコンを返す（初回に作る）
		/// </summary>
		internal ImageSource? GetIcon(string file)
		{
			string ext = Path.GetExtension(file);
			if (_icons.TryGetValue(ext, out object? cached))
			{
				return cached as ImageSource;
			}
			if (!_iconUris.TryGetValue(ext, out string? uri))
			{
				return null;
			}
			BitmapImage image = new(new Uri(uri));
			image.Freeze();
			_icons[ext] = image;
			return image;
		}

		private int IndexOf(string file)
		{
			for (int i = 0; i < List.Count; i++)
			{
				if (string.Equals(List[i].file, file, StringComparison.OrdinalIgnoreCase))
				{
					return i;
				}
			}
			return -1;
		}

		private void Refresh()
		{
			if (_menu != null)
			{
				RefreshMenu();
			}
		}

		// WPF の型はメニューがある時だけ読み込む
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshMenu()
		{
			Update((ItemCollection)_menu!, false);
		}
	}

	/// <summary>
	/// 履歴の 1 ファイル
	/// </summary>
	public class MRUFile
	{
		private readonly MruManage _owner;

		/// <summary>
		/// ファイルのパス
		/// </summary>
		public string file;

		internal MRUFile(MruManage owner, string file)
		{
			_owner = owner;
			this.file = file;
		}

		/// <summary>
		/// ファイルのパス（バインド用）
		/// </summary>
		public string FilePath => file;

		/// <summary>
		/// ファイル名（バインド用）
		/// </summary>
		public string FileName => Path.GetFileName(file);

		/// <summary>
		/// 拡張子のアイコン（バインド用）
		/// </summary>
		public ImageSource? Icon => _owner.GetIcon(file);
	}
}
