/*
 * Holds a main window string and five ranking strings in one shared instance, Default, and stores
 * them as an XML file under App.WorkPath. SaveSetting writes a Settings root element with Version
 * followed by each property as a child element. LoadSetting walks the file and, at the first
 * element it meets, hands the reader to GetSettings. GetSettings copies each recognised child
 * through Libs.CheckValue until the closing Settings tag. Both methods catch every exception and
 * discard it, so a missing or unreadable file leaves the current values unchanged and the caller
 * gets no error.
 */
using System;
using System.IO;
using System.Windows;
using System.Xml;

using ControlLibrary;

namespace Blockpuzzle.Properties
{
    //設定情報------------------------------------------------------------------
    //!	@class	Settings
    //!	@brief	環境設定を取得・保存する
    //---------------------------------------------------------------------------
    internal sealed class Settings : ControlLibrary.ViewModelBase
    {
        /// <summary>
        /// Save and load both combine this same relative name with App.WorkPath, so they always
        /// refer to the same file.
        /// </summary>
        private const string _strFileName = @"Setting.xml";

        //設定情報
        public string MainWindow { get; set; } = string.Empty;
        //---
        public string Rank1 { get; set; } = string.Empty;
        /// <summary>
        /// All rank properties start as empty strings, so when no file or no matching element is
        /// found they read as empty, never null.
        /// </summary>
        public string Rank2 { get; set; } = string.Empty;
        public string Rank3 { get; set; } = string.Empty;
        public string Rank4 { get; set; } = string.Empty;
        public string Rank5 { get; set; } = string.Empty;

        /// <summary>
        /// This is filled only by GetSettings, which passes the element text together with the
        /// field's current value, 0 at first, to Libs.CheckValue.
        /// </summary>
        int Version;

        //------------------------------------------------------------------------------
        //! @brief  　コンストラクタ
        //------------------------------------------------------------------------------
        public Settings() { }

        //------------------------------------------------------------------------------
        //! @brief  　設定情報の保存
        //! @param[in]  なし
        //! @return		なし
        //------------------------------------------------------------------------------
        public void SaveSetting()
        {
            var settings = new XmlWriterSettings()          // XmlWriterSettingsとはXmlWriter出力の様式を決める
            {
                Indent = true,                              // 要素をインデント形式にするかどうかのフラグ
                IndentChars = "    "                        // インデントに1レベルにつき使用される文字列
            };
            string strPath = Path.Combine(App.WorkPath, _strFileName);
            try
            {
                // XmlWriter.Create creates the file or overwrites an existing one; disposing the
                // writer at the end of the using block flushes the closing tag to disk.
                using (XmlWriter w = XmlWriter.Create(strPath, settings))
                {
                    w.WriteStartElement("Settings");
                        // The version comes from App.VerInfo.VersionNum rather than the loaded
                        // Version field, so every save records the running version.
                        w.WriteElementString("Version", string.Format("{0}", App.VerInfo.VersionNum));
                        w.WriteElementString("MainWindow", MainWindow);
                        w.WriteElementString("Rank1", Rank1);
                        w.WriteElementString("Rank2", Rank2);
                        w.WriteElementString("Rank3", Rank3);
                        w.WriteElementString("Rank4", Rank4);
                        w.WriteElementString("Rank5", Rank5);
                    w.WriteEndElement();
                }
            }
            catch
            {
            }
        }
        //------------------------------------------------------------------------------
        //! @brief  　設定情報の取得
        //! @param[in]  なし
        //! @return		なし
        //------------------------------------------------------------------------------
        public void LoadSetting()
        {
            string strPath = Path.Combine(App.WorkPath, _strFileName);
            try
            {
                using (XmlReader reader = XmlReader.Create(strPath))
                {
                    // Only the first element met here, the root, triggers GetSettings, which then
                    // consumes children up to the closing Settings tag; if the root has another
                    // name, GetSettings simply reads on to the end of the document.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)     // 開始タグ
                        {
                            GetSettings(reader);                        // 設定値読込
                        }
                    }
                }
            }
            catch
            {
            }
        }
        //------------------------------------------------------------------------------
        //! @brief  　設定値一括読み込み
        //! @param[in]	reader  : XML Reader
        //! @return		なし
        //------------------------------------------------------------------------------
        private void GetSettings(XmlReader reader)
        {
            // Reading continues from the root; elements with names not in the switch are skipped,
            // and a repeated name overwrites the value read earlier.
            while (reader.Read())
            {
                //終了タグをチェック
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings")
                {
                    break;
                }
                //開始タグをチェック
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // Each case passes the element's text and the member's current value to
                        // Libs.CheckValue and stores whatever it returns.
                        case "Version":         Version = Libs.CheckValue(reader.ReadString(), Version); break;
                        case "MainWindow":      MainWindow = Libs.CheckValue(reader.ReadString(), MainWindow); break;

                        case "Rank1":    Rank1 = Libs.CheckValue(reader.ReadString(), Rank1); break;
                        case "Rank2":    Rank2 = Libs.CheckValue(reader.ReadString(), Rank2); break;
                        case "Rank3":    Rank3 = Libs.CheckValue(reader.ReadString(), Rank3); break;
                        case "Rank4":    Rank4 = Libs.CheckValue(reader.ReadString(), Rank4); break;
                        case "Rank5":    Rank5 = Libs.CheckValue(reader.ReadString(), Rank5); break;
                    }
                }
            }
        }

        // 設定値: staticプロパティ値 Default 作る
        private static Settings defaultInstance = new Settings();

        /// <summary>
        /// Returns the single instance created when the type is initialised, so all callers share
        /// one set of values, and a load or save through it affects every reader.
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}
