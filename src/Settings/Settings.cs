/*
 * Holds the program's options and reads or writes them as XML. The plug-in list is built in code
 * and kept out of the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GVDownloader.Main;

namespace GVDownloader.Settings {
    public class ProxySettings {
        public bool Enabled = false;
        public String Host = "";
        public int Port = 8080;
    }

    // Kept as XML in the user's application data folder (~/.config/GVDownloader/Settings.xml under Mono).
    public class Settings {
        public bool wDownloaders = true;
        public bool wStatus = true;
        public int RefreshRate = 1;
        public int PluginIndex = 0;
        public ProxySettings Proxy = new ProxySettings();
        [XmlIgnore]
        public VideoDownloader[] Plugins = new VideoDownloader[] { new GoogleVideoDownloader() };

        private static String FileName {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GVDownloader"), "Settings.xml"); }
        }

        /// <summary>
        /// A missing file keeps the defaults, and a file that fails to parse throws out of here.
        /// Fields are copied one by one, so this instance keeps its own Plugins.
        /// </summary>
        public void LoadSettings() {
            if(!File.Exists(FileName)) {
                return;
            }
            Settings Stored;
            using(StreamReader Reader = new StreamReader(FileName)) {
                Stored = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(Reader);
            }
            this.wDownloaders = Stored.wDownloaders;
            this.wStatus = Stored.wStatus;
            this.RefreshRate = Stored.RefreshRate;
            this.PluginIndex = Stored.PluginIndex;
            this.Proxy = Stored.Proxy;
        }

        public void SaveSettings() {
            // CreateDirectory does nothing if the folder exists. The file is rewritten whole each
            // time.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using(StreamWriter Writer = new StreamWriter(FileName)) {
                new XmlSerializer(typeof(Settings)).Serialize(Writer, this);
            }
        }
    }
}
