/*
 * Keeps the extraction tool's window layouts, column setup, sheet range and recently used file
 * list in one shared instance, and stores them as an indented XML file named DefaultData.xml under
 * App.WorkPath. LoadSetting registers file-type icons with the MRU manager and clears the column
 * and MRU lists. It then walks the XML and hands the root element to GetSettings, which assigns
 * plain values and passes the nested ColumData and MRUFiles blocks to their own readers.
 * SaveSetting writes the same element names back in one pass, so a name changed on one side must
 * also change on the other. Both methods swallow exceptions: a missing or broken file on load
 * keeps whatever values were set before the failure, and a failed save is not reported.
 */
using static ControlLibrary.Libs;
using System.Collections.Generic;
using System.Xml;

namespace Extraction.Properties
{
    /// <summary>
    /// Reached through Default; the public constructor still allows separate instances that don't
    /// share state with it.
    /// </summary>
    internal sealed class Settings : ControlLibrary.ViewModelBase
    {
        /// <summary>
        /// LoadSetting and SaveSetting both combine this name with App.WorkPath, so they read and
        /// write the same file.
        /// </summary>
        const string _strFileName = "DefaultData.xml";
        /// <summary>
        /// Caps the MRU list: it is passed to MRUManage.Initialize on load, and WriteXmlMRU uses it
        /// to stop after this many File entries.
        /// </summary>
        const int MRUCount = 20;
        /// <summary>
        /// Filled from the Version element on load; SaveSetting writes App.VerInfo.VersionNum, not
        /// this field.
        /// </summary>
        int Version = 0;

        #region public
        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Fallback header used when loading ends with no column entries, for example when the file
        /// is missing or has no Param blocks.
        /// </summary>
        HeadData[] _headData = new HeadData[]
        {
            new HeadData { Width=100, Content = "Empty" },
        };

        /// <summary>
        /// Column headers saved as Param blocks under ColumData; cleared at the start of each load
        /// and refilled from the file or from _headData.
        /// </summary>
        public List<HeadData> vColumData { get; set; } = new List<HeadData>();
        public string MainWindow { get; set; } = string.Empty;
        public string HeadListDlg { get; set; } = string.Empty;
        public string SettingDlg { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;
        public string ColumnOrder { get; set; } = string.Empty;
        public string ColumnWidth { get; set; } = string.Empty;
        public string ColumnSort { get; set; } = string.Empty;

        /// <summary>
        /// These initial values stay until LoadSetting finds the matching element; each read hands
        /// CheckValue the file text together with the current value.
        /// </summary>
        public string Sheet { get; set; } = "Sheet1";
        public string MinColum { get; set; } = "A";
        public string MaxColum { get; set; } = "J";
        public int HeadLine { get; set; } = 1;
        public int MinLine { get; set; } = 2;
        public int MaxLine { get; set; } = 100;

        /// <summary>
        /// Reinitialized and cleared on every LoadSetting; its List is what SaveSetting writes and
        /// what UpdateMRU binds to the combo box.
        /// </summary>
        public ControlLibrary.MruManage MRUManage { get; private set; } = new ControlLibrary.MruManage(false);

        public Settings()
        {
        }

        // ファイルに設定を保存する
        public void SaveSetting()
        {
            string strPath = System.IO.Path.Combine(App.WorkPath, _strFileName);
            XmlWriterSettings setting = new XmlWriterSettings
            {
                Indent = true,
                IndentChars = "    "
            };
            // Any failure here, such as an unwritable WorkPath, is swallowed, so the caller gets
            // no sign that the file wasn't saved.
            try
            {
                using (XmlWriter writer = XmlWriter.Create(strPath, setting))
                {
                    // The root must be named Settings, since GetSettings stops reading at that end
                    // tag.
                    writer.WriteStartElement("Settings");
                    writer.WriteElementString("Version", $"{App.VerInfo.VersionNum}");
                    writer.WriteElementString("MainWindow", MainWindow);
                    writer.WriteElementString("HeadListDlg", HeadListDlg);
                    writer.WriteElementString("SettingDlg", SettingDlg);
                    writer.WriteElementString("FileName", FileName);
                    writer.WriteElementString("ColumnOrder", ColumnOrder);
                    writer.WriteElementString("ColumnWidth", ColumnWidth);
                    writer.WriteElementString("ColumnSort", ColumnSort);

                    writer.WriteElementString("Sheet", Sheet);
                    writer.WriteElementString("MinColum", MinColum);
                    writer.WriteElementString("MaxColum", MaxColum);
                    writer.WriteElementString("HeadLine", $"{HeadLine}");
                    writer.WriteElementString("MinLine", $"{MinLine}");
                    writer.WriteElementString("MaxLine", $"{MaxLine}");

                    // The nested blocks follow the plain values; GetSettings dispatches on their
                    // names ColumData and MRUFiles.
                    WriteXmlHead(writer);
                    WriteXmlMRU(writer);

                    writer.WriteEndElement();
                }
            }
            catch
            { }
        }

        // ファイルから設定を読み込む
        public void LoadSetting()
        {
            // MRUファイルの読み込み
            MRUManage.Initialize(App.WorkPath, MRUCount, false);
            // Icons are keyed by extension, so .xls, .xlsx and .xlsm share the Excel image.
            MRUManage.AddIcon(".xls", "pack://application:,,,/Resources/Excel.png");
            MRUManage.AddIcon(".xlsx", "pack://application:,,,/Resources/Excel.png");
            MRUManage.AddIcon(".xlsm", "pack://application:,,,/Resources/Excel.png");
            MRUManage.AddIcon(".csv", "pack://application:,,,/Resources/Csv.png");
            MRUManage.AddIcon(".txt", "pack://application:,,,/Resources/Txt.png");
            MRUManage.AddIcon(".log", "pack://application:,,,/Resources/Log.png");

            string strPath = System.IO.Path.Combine(App.WorkPath, _strFileName);
            // Clearing both lists before reading keeps a second load from appending duplicates of
            // entries already held.
            MRUManage.Clear();
            vColumData.Clear();
            try
            {
                // A missing file makes XmlReader.Create throw; the catch below ignores it and the
                // properties keep their current values.
                using (XmlReader reader = XmlReader.Create(strPath))
                {
                    while (reader.Read())
                    {
                        // The first element found is the Settings root; GetSettings reads on to
                        // its end tag, so this loop only finishes the remaining nodes.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            GetSettings(reader);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // Runs even after a failed read, so the column list never ends up empty: with no file
            // it holds the single 100-wide "Empty" header.
            if (vColumData.Count == 0)
            {
                foreach (var item in _headData)
                {
                    vColumData.Add(item);
                }
            }
        }

        /// <summary>
        /// Reads the children of the Settings root until its end tag, assigns each known name to
        /// its property and skips unknown names, so files with extra or missing elements still
        /// load.
        /// </summary>
        private void GetSettings(XmlReader reader)
        {
            while (reader.Read())
            {
                // ノードの終了を確認
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings") break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Version":
                            Version = CheckValue(reader.ReadString(), Version);
                            break;
                        case "MainWindow":
                            MainWindow = CheckValue(reader.ReadString(), MainWindow);
                            break;
                        case "HeadListDlg":
                            HeadListDlg = CheckValue(reader.ReadString(), HeadListDlg);
                            break;
                        case "SettingDlg":
                            SettingDlg = CheckValue(reader.ReadString(), SettingDlg);
                            break;

                        case "FileName":
                            FileName = CheckValue(reader.ReadString(), FileName);
                            break;
                        case "ColumnOrder":
                            ColumnOrder = CheckValue(reader.ReadString(), ColumnOrder);
                            break;
                        case "ColumnWidth":
                            ColumnWidth = CheckValue(reader.ReadString(), ColumnWidth);
                            break;
                        case "ColumnSort":
                            ColumnSort = CheckValue(reader.ReadString(), ColumnSort);
                            break;

                        case "Sheet":
                            Sheet = CheckValue(reader.ReadString(), Sheet);
                            break;
                        case "MinColum":
                            MinColum = CheckValue(reader.ReadString(), MinColum);
                            break;
                        case "MaxColum":
                            MaxColum = CheckValue(reader.ReadString(), MaxColum);
                            break;
                        case "HeadLine":
                            HeadLine = CheckValue(reader.ReadString(), HeadLine);
                            break;
                        case "MinLine":
                            MinLine = CheckValue(reader.ReadString(), MinLine);
                            break;
                        case "MaxLine":
                            MaxLine = CheckValue(reader.ReadString(), MaxLine);
                            break;

                        // The helpers consume their whole block up to its closing tag, so inner
                        // Param, Width, Content and File elements never reach this switch.
                        case "ColumData":
                            if (reader.NodeType == System.Xml.XmlNodeType.EndElement) continue;
                            ReadXmlHead(reader);
                            break;
                        case "MRUFiles":
                            if (reader.NodeType != System.Xml.XmlNodeType.EndElement)
                            {
                                ReadXmlMRU(reader);
                            }
                            break;

                        default:
                            break;
                    } 
                }
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Writes one Param per column entry in list order, with Width as text and Content as
        /// given; ReadXmlHead expects exactly this nesting.
        /// </summary>
        void WriteXmlHead(XmlWriter writer)
        {
            writer.WriteStartElement("ColumData");
            foreach (HeadData item in vColumData)
            {
                writer.WriteStartElement("Param");
                writer.WriteElementString("Width", $"{item.Width}");
                writer.WriteElementString("Content", item.Content);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Treats every element before the closing ColumData as the start of a Param, whatever its
        /// name, and reads its children into a new HeadData.
        /// </summary>
        void ReadXmlHead(XmlReader reader)

        {
            while (reader.Read())
            {
                // ノードの終了を確認
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "ColumData") break;
                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // A fresh HeadData for each Param; it is added only when the closing Param tag
                    // is reached, so a block cut off before its end tag adds nothing.
                    HeadData param = new HeadData();
                    while (reader.Read())
                    {
                        // ノードの終了を確認
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Param")
                        {
                            vColumData.Add(param);
                            break;
                        }
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.Name)
                            {
                                // 100 is handed to CheckValue with the text, matching the default
                                // header width; for example Width 120 and Content Name give an
                                // entry 120 wide titled Name.
                                case "Width":
                                    param.Width = CheckValue(reader.ReadString(), 100);
                                    break;
                                case "Content":
                                    param.Content = CheckValue(reader.ReadString(), string.Empty);
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        // 編集履歴の書き込み
        void WriteXmlMRU(XmlWriter writer)
        {
            writer.WriteStartElement("MRUFiles");
            // x counts ahead of the entries: after the first File it is 2, and after the twentieth
            // it is 21, which exceeds MRUCount and ends the loop, so at most 20 files are written.
            int x = 1;
            foreach (var item in MRUManage.List)
            {
                writer.WriteElementString("File", item.file);
                if (MRUCount < ++x) break;
            }
            writer.WriteEndElement();
        }

        // 編集履歴の読み込み
        void ReadXmlMRU(XmlReader reader)
        {
            // Numbering continues after the entries already held, so with an empty list the first
            // expected tag is MRU01.
            int x = MRUManage.Count + 1;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MRUFiles") break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // The counter advances for every element, File tags included, and :00 pads to
                    // two digits, so 1 becomes MRU01 and 12 becomes MRU12.
                    string strtemp = $"MRU{x++:00}";
                    if (reader.Name == strtemp)
                    {
                        string file = reader.ReadString();
                        // Numbered entries with empty text are skipped, while File entries below
                        // are added whatever their text.
                        if (0 < file.Length)
                            MRUManage.Add(file);
                    }
                    else if ("File" == reader.Name)
                    {
                        MRUManage.Add(reader.ReadString());
                    }
                }
            }
        }

        // MRUファイルをコンボボックスに反映
        public void UpdateMRU(string name, ControlLibrary.ComboBoxAssist cmbo)
        {
            // The MRU list is updated first, so the combo box is bound to a list that already
            // includes name, and its text then shows that name.
            MRUManage.Update(name);
            cmbo.ItemsSource = MRUManage.List;
            cmbo.Text = name;
        }
        #endregion

        /// <summary>
        /// Created once when the type initializes; Default returns this same object, so every
        /// caller that loads or saves through Default shares its state.
        /// </summary>
        private static Settings defaultInstance = new Settings();
    }
}
