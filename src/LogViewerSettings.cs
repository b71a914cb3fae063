/*
 * Holds the log viewer's preferences and persists them as XML in one file under the common
 * application data folder. Each instance subscribes to its own PropertyChanged, so every property
 * setter rewrites the whole file through SerializeToXml. ReadSettings loads the file under a named
 * global mutex that writers also take, then deserializes with a per-thread flag set so the setters
 * the XmlSerializer calls do not save. ApplySettings copies a read instance into another through
 * backing fields and saves nothing.
 */
using Rendario.Infra.LogViewer.Classes;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace Rendario.Infra.LogViewer
{
    /// <summary>
    /// Public, with a public parameterless constructor and public read/write properties, which
    /// XmlSerializer needs in order to write and recreate it.
    /// </summary>
    public class LogViewerSettings : INotifyPropertyChanged
    {
        static LogViewerSettings()
        {
            // Built by string concatenation with a backslash separator, so the path takes the
            // Windows form; every instance and process uses this one file.
            _appSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\RENDARIO\logviewer\logviewer.config";
            // The doubled braces are literal braces, giving Global\{LogViewerSettings}. The Global
            // prefix shares the mutex across sessions, so viewers in other sessions wait on the
            // same lock.
            mutexId = string.Format("Global\\{{{0}}}", nameof(LogViewerSettings));
            // The mutex is not owned on creation; if another process already created the name,
            // this opens that same mutex.
            settingsSaveMutex = new Mutex(false, mutexId);
        }
        /// <summary>
        /// Saving is hooked to the instance's own event, so every property setter writes the file.
        /// The XmlSerializer also calls setters while reading; ReadSettings sets reading meanwhile,
        /// so deserializing an instance saves nothing.
        /// </summary>
        public LogViewerSettings() { PropertyChanged += this.AppConfiguration_PropertyChanged; }

        /// <summary>
        /// Per-thread, so deserializing on one thread does not stop saves made by setters on
        /// another; it stays false until ReadSettings sets it.
        /// </summary>
        [ThreadStatic] private static bool reading;
        /// <summary>
        /// Runs for every property, even when the value is unchanged, so each setter call is one
        /// full file write.
        /// </summary>
        private void AppConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e) { if (!reading) Save(); }
        /// <summary>
        /// Raised by every setter with that property's name; the save runs inside this call, on the
        /// setter's thread.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e) { PropertyChanged?.Invoke(this, e); }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// These strings are the property names, which data binding relies on to refresh the right
        /// property; listeners can compare e.PropertyName against them.
        /// </summary>
        public const string LogMessagesHeaderProperty = "LogMessagesHeader";
        public const string HighLightFiltersProperty = "HighLightFilters";
        public const string EnableHighLightFiltersProperty = "EnableHighLightFilters";
        public const string AutoRefreshProperty = "AutoRefresh";
        public const string AutoScrollProperty = "AutoScroll";
        public const string AlwaysOnTopProperty = "AlwaysOnTop";
        public const string CallUpgradeProperty = "CallUpgrade";
        public const string RefreshFrequencyProperty = "RefreshFrequency";

        public const string LastUsedDirProperty = "LastUsedDir";
        public const string SplitFilesProperty = "SplitFiles";
        public const string AutoMoveProperty = "AutoMove";

        public const string LastPeriodValueProperty = "LastPeriodValue";
        public const string LastPeriodProperty = "LastPeriod";
        public const string OffsetForwardValueProperty = "OffsetForwardValue";
        public const string OffsetForwardProperty = "OffsetForward";
        public const string OffsetBackwardValueProperty = "OffsetBackwardValue";
        public const string OffsetBackwardProperty = "OffsetBackward";


        private static string mutexId;
        private static Mutex settingsSaveMutex;

        private static string _appSettingsPath; // The settings file is kept under the CommonApplicationData folder.

        /// <summary>
        /// The defaults below are what a fresh instance has. They also stay in place for any
        /// element missing from a read file, since the serializer leaves unmatched members as
        /// constructed.
        /// </summary>
        private string _highLightFilters = string.Empty;
        private bool _alwaysOnTop = true;
        private bool _callUpgrade = true;
        private string _lastUsedDir = string.Empty;
        private bool _autoRefresh = true;
        private bool _autoScroll = true;
        private UInt32 _refreshFrequency = 1;
        private bool _enableHighLightFilters = true;

        private string _lastPeriod = "minutes";
        private UInt32 _lastPeriodValue = 60;
        private string _offsetForward = "minutes";
        private UInt32 _offsetForwardValue = 5;
        private string _offsetBackward = "minutes";
        private UInt32 _offsetBackwardValue = 60;
        private bool _splitFiles = false;
        private bool _autoMove;
        /// <summary>
        /// Null until ApplySettings fills it or a read file supplies it.
        /// </summary>
        private LogHeaderList _logMessagesHeader;

        /// <summary>
        /// Writes this whole object. An I/O exception propagates back to the setter that triggered
        /// the save.
        /// </summary>
        public void Save() { SerializeToXml(this); }

        /// <summary>
        /// Copies backing fields rather than properties, so no PropertyChanged is raised and
        /// nothing is written until a later save. savedSettings must not be null, and its values,
        /// null strings included, replace the current ones.
        /// </summary>
        public void ApplySettings(LogViewerSettings savedSettings)
        {
            _enableHighLightFilters = savedSettings.EnableHighLightFilters;
            _autoRefresh = savedSettings.AutoRefresh;
            _autoScroll = savedSettings.AutoScroll;
            _alwaysOnTop = savedSettings.AlwaysOnTop;
            _callUpgrade = savedSettings.CallUpgrade;
            _refreshFrequency = savedSettings.RefreshFrequency;
            _lastUsedDir = savedSettings.LastUsedDir;
            _highLightFilters = savedSettings.HighLightFilters;
            // The header list is shared by reference with savedSettings, not copied.
            _logMessagesHeader = savedSettings.LogMessagesHeader;
            _splitFiles = savedSettings.SplitFiles;

            _lastPeriod = savedSettings.LastPeriod;
            _lastPeriodValue = savedSettings.LastPeriodValue;
            _offsetBackward = savedSettings.OffsetBackward;
            _offsetBackwardValue = savedSettings.OffsetBackwardValue;
            _offsetForward = savedSettings.OffsetForward;
            _offsetForwardValue = savedSettings.OffsetForwardValue;
            _autoMove = savedSettings.AutoMove;
            

            // A missing or empty header list is replaced with the default columns, so after this
            // call the header list is never null.
            if (_logMessagesHeader == null || _logMessagesHeader.Count == 0)
            {
                _logMessagesHeader = new LogHeaderList();
                _logMessagesHeader.SetDefaultColumnHeader();
            }
        }
        /// <summary>
        /// Parses from an in-memory string, so no file handle or mutex is held while the object is
        /// built.
        /// </summary>
        private static T DeserializeFromXml<T>(string xml)
        {
            T result;
            XmlSerializer ser = new XmlSerializer(typeof(T));
            using (TextReader tr = new StringReader(xml))
            {
                result = (T)ser.Deserialize(tr);
            }
            return result;
        }
        /// <summary>
        /// Overwrites any earlier backup. File.Copy throws if the settings file does not exist yet.
        /// </summary>
        public static void BackupSettings()
        {
            File.Copy( _appSettingsPath, BackupSettingsPath, true);
        }
        /// <summary>
        /// typeof(T) sets the layout, so the element structure follows the static type passed in;
        /// for Save that is LogViewerSettings.
        /// </summary>
        public static void SerializeToXml<T>(T obj)
        {
            // CreateDirectory builds every missing folder on the path, so a first save works even
            // when the folder tree is absent.
            string path = Path.GetDirectoryName(_appSettingsPath);
            if(!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // Waits indefinitely, so one writer blocking here blocks every other viewer's save. If
            // a process dies while holding the mutex, the next WaitOne throws
            // AbandonedMutexException, and this thread owns the mutex all the same.
            try { settingsSaveMutex.WaitOne(); } catch (AbandonedMutexException) { }
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T));
                // FileMode.Create truncates the file before writing. A reader that opens it partway
                // through can see an incomplete document, which is why writers and ReadSettings take
                // the mutex.
                using (FileStream fs = new FileStream(_appSettingsPath, FileMode.Create, FileAccess.ReadWrite))
                {
                    ser.Serialize(fs, obj);
                }
            }
            finally
            {
                // Released even when serialization throws, so other viewers' saves do not block.
                settingsSaveMutex.ReleaseMutex();
            }
        }
        

        /// <summary>
        /// The config path with .bak appended, e.g. logviewer.config.bak, in the same folder as the
        /// original.
        /// </summary>
        static public string BackupSettingsPath
        {
            get
            {
                return _appSettingsPath + ".bak";
            }
        }


        /// <summary>
        /// Returns a new default instance when no file exists. A malformed file, or XML that does
        /// not match the type, throws instead of returning defaults.
        /// </summary>
        static public LogViewerSettings ReadSettings()
        {
            LogViewerSettings rst = new LogViewerSettings();

            if (File.Exists(_appSettingsPath))
            {
                XmlDocument _XMLDoc = new XmlDocument();
                // A null resolver keeps the load from fetching external DTDs or entities.
                _XMLDoc.XmlResolver = null;
                // The mutex keeps a viewer that is saving from truncating the file while it loads.
                try { settingsSaveMutex.WaitOne(); } catch (AbandonedMutexException) { }
                // The mutex is held only while the file is read into memory; parsing into objects
                // happens after it is released.
                try { _XMLDoc.Load(_appSettingsPath); } finally { settingsSaveMutex.ReleaseMutex(); }
                reading = true;
                // The finally clears the flag even when deserializing throws, so later setter
                // calls on this thread still save.
                try { rst = DeserializeFromXml<LogViewerSettings>(_XMLDoc.InnerXml); } finally { reading = false; }
            }

            // The returned instance is wired to save, so any setter on it rewrites the file.
            return rst;
        }

        /// <summary>
        /// The element names form the file format; renaming one makes existing files fall back to
        /// the default for that value.
        /// </summary>
        [XmlElement("highLightFilters")]
        public string HighLightFilters
        {
            get
            {
                return _highLightFilters;
            }
            set
            {
                _highLightFilters = value;
                OnPropertyChanged(new PropertyChangedEventArgs(HighLightFiltersProperty));
            }
        }
        [XmlElement("alwaysOnTop")]
        public bool AlwaysOnTop
        {
            get
            {
                return _alwaysOnTop;
            }
            set
            {
                _alwaysOnTop = value;
                OnPropertyChanged(new PropertyChangedEventArgs(AlwaysOnTopProperty));
            }
        }
        /// <summary>
        /// Read-only, so XmlSerializer neither writes nor reads it. True only when both flags are
        /// on; e.g. AutoRefresh true with AutoScroll false gives false.
        /// </summary>
        public bool IsAutoScrollEnabled
        {
            get
            {
                return _autoRefresh && _autoScroll;
            }
        }
        [XmlElement("callUpgrade")]
        public bool CallUpgrade
        {
            get
            {
                return _callUpgrade;
            }
            set
            {
                _callUpgrade = value;
                OnPropertyChanged(new PropertyChangedEventArgs(CallUpgradeProperty));
            }
        }

        [XmlElement("lastUsedDir")]
        public string LastUsedDir
        {
            get
            {
                return _lastUsedDir;
            }
            set
            {
                _lastUsedDir = value;
                OnPropertyChanged(new PropertyChangedEventArgs(LastUsedDirProperty));
            }
        }

        [XmlElement("autoRefresh")]
        public bool AutoRefresh
        {
            get
            {
                return _autoRefresh;
            }
            set
            {
                _autoRefresh = value;
                OnPropertyChanged(new PropertyChangedEventArgs(AutoRefreshProperty));
            }
        }

        [XmlElement("splitFiles")]
        public bool SplitFiles
        {
            get
            {
                return _splitFiles;
            }
            set
            {
                _splitFiles = value;
                OnPropertyChanged(new PropertyChangedEventArgs(SplitFilesProperty));
            }
        }

        [XmlElement("autoMove")]
        public bool AutoMove
        {
            get
            {
                return _autoMove;
            }
            set
            {
                _autoMove = value;
                OnPropertyChanged(new PropertyChangedEventArgs(AutoMoveProperty));
            }
        }

        [XmlElement("autoScroll")]
        public bool AutoScroll
        {
            get
            {
                return _autoScroll;
            }
            set
            {
                _autoScroll = value;
                OnPropertyChanged(new PropertyChangedEventArgs(AutoScrollProperty));
            }
        }
        /// <summary>
        /// Stored as given with no range check, so 0 is accepted.
        /// </summary>
        [XmlElement("refreshFrequency")]
        public UInt32 RefreshFrequency
        {
            get
            {
                return _refreshFrequency;
            }
            set
            {
                _refreshFrequency = value;
                OnPropertyChanged(new PropertyChangedEventArgs(RefreshFrequencyProperty));
            }
        }
        [XmlElement("enableHighLightFilters")]
        public bool EnableHighLightFilters
        {
            get
            {
                return _enableHighLightFilters;
            }
            set
            {
                _enableHighLightFilters = value;
                OnPropertyChanged(new PropertyChangedEventArgs(EnableHighLightFiltersProperty));
            }
        }


        /// <summary>
        /// LastPeriod and the offset strings hold a unit word, such as the default "minutes",
        /// paired with a count in the matching Value property. The text is not checked here.
        /// </summary>
        [XmlElement("lastPeriod")]
        public string LastPeriod
        {
            get
            {
                return _lastPeriod;
            }
            set
            {
                _lastPeriod = value;
                OnPropertyChanged(new PropertyChangedEventArgs(LastPeriodProperty));
            }
        }
        [XmlElement("lastPeriodValue")]
        public UInt32 LastPeriodValue
        {
            get
            {
                return _lastPeriodValue;
            }
            set
            {
                _lastPeriodValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(LastPeriodValueProperty));
            }
        }
        [XmlElement("offsetForward")]
        public string OffsetForward
        {
            get
            {
                return _offsetForward;
            }
            set
            {
                _offsetForward = value;
                OnPropertyChanged(new PropertyChangedEventArgs(OffsetForwardProperty));
            }
        }
        [XmlElement("offsetForwardValue")]
        public UInt32 OffsetForwardValue
        {
            get
            {
                return _offsetForwardValue;
            }
            set
            {
                _offsetForwardValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(OffsetForwardValueProperty));
            }
        }
        [XmlElement("offsetBackward")]
        public string OffsetBackward
        {
            get
            {
                return _offsetBackward;
            }
            set
            {
                _offsetBackward = value;
                OnPropertyChanged(new PropertyChangedEventArgs(OffsetBackwardProperty));
            }
        }
        [XmlElement("offsetBackwardValue")]
        public UInt32 OffsetBackwardValue
        {
            get
            {
                return _offsetBackwardValue;
            }
            set
            {
                _offsetBackwardValue = value;
                OnPropertyChanged(new PropertyChangedEventArgs(OffsetBackwardValueProperty));
            }
        }

        /// <summary>
        /// With no XmlElement attribute, the element is named after the property. Only replacing
        /// the list raises PropertyChanged; this class subscribes to no event of the list, so edits
        /// inside it are written on the next save.
        /// </summary>
        public LogHeaderList LogMessagesHeader
        {
            get
            {
                return _logMessagesHeader;
            }
            set
            {
                _logMessagesHeader = value;
                OnPropertyChanged(new PropertyChangedEventArgs(LogMessagesHeaderProperty));
            }
        }
    }
}
