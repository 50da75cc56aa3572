namespace SynoVel.Properties {

    /// <summary>
    /// The user's saved settings, all user-scoped. Written by hand in the form the settings
    /// designer generates.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LoginToken {
            get {
                return ((string)(this["LoginToken"]));
            }
            set {
                this["LoginToken"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowTop {
            get {
                return ((double)(this["MainWindowTop"]));
            }
            set {
                this["MainWindowTop"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowLeft {
            get {
                return ((double)(this["MainWindowLeft"]));
            }
            set {
                this["MainWindowLeft"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowWidth {
            get {
                return ((double)(this["MainWindowWidth"]));
            }
            set {
                this["MainWindowWidth"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double MainWindowHeight {
            get {
                return ((double)(this["MainWindowHeight"]));
            }
            set {
                this["MainWindowHeight"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastFileBrowsePath {
            get {
                return ((string)(this["LastFileBrowsePath"]));
            }
            set {
                this["LastFileBrowsePath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastDirectoryBrowsePath {
            get {
                return ((string)(this["LastDirectoryBrowsePath"]));
            }
            set {
                this["LastDirectoryBrowsePath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int ChunkSize {
            get {
                return ((int)(this["ChunkSize"]));
            }
            set {
                this["ChunkSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoSyncContacts {
            get {
                return ((string)(this["AutoSyncContacts"]));
            }
            set {
                this["AutoSyncContacts"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("63")]
        public int PacketSize {
            get {
                return ((int)(this["PacketSize"]));
            }
            set {
                this["PacketSize"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.4")]
        public double ThrottleAggressiveness {
            get {
                return ((double)(this["ThrottleAggressiveness"]));
            }
            set {
                this["ThrottleAggressiveness"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.4")]
        public double ThrottlingSmoothingFactor {
            get {
                return ((double)(this["ThrottlingSmoothingFactor"]));
            }
            set {
                this["ThrottlingSmoothingFactor"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int ThrottlingInterval {
            get {
                return ((int)(this["ThrottlingInterval"]));
            }
            set {
                this["ThrottlingInterval"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MinimumSleepInterval {
            get {
                return ((int)(this["MinimumSleepInterval"]));
            }
            set {
                this["MinimumSleepInterval"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlaySoundWhenTransferComplete {
            get {
                return ((bool)(this["PlaySoundWhenTransferComplete"]));
            }
            set {
                this["PlaySoundWhenTransferComplete"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PlaySoundWhenNewTransferInInbox {
            get {
                return ((bool)(this["PlaySoundWhenNewTransferInInbox"]));
            }
            set {
                this["PlaySoundWhenNewTransferInInbox"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AccelerationEnabled {
            get {
                return ((bool)(this["AccelerationEnabled"]));
            }
            set {
                this["AccelerationEnabled"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        public int MaxNumberOfSimultaneousUploads {
            get {
                return ((int)(this["MaxNumberOfSimultaneousUploads"]));
            }
            set {
                this["MaxNumberOfSimultaneousUploads"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MinimizeToTray {
            get {
                return ((bool)(this["MinimizeToTray"]));
            }
            set {
                this["MinimizeToTray"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoDownloadEnabled {
            get {
                return ((bool)(this["AutoDownloadEnabled"]));
            }
            set {
                this["AutoDownloadEnabled"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoDownloadPath {
            get {
                return ((string)(this["AutoDownloadPath"]));
            }
            set {
                this["AutoDownloadPath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<emailfrom>\\<datesent>")]
        public string AutoDownloadFolderStructure {
            get {
                return ((string)(this["AutoDownloadFolderStructure"]));
            }
            set {
                this["AutoDownloadFolderStructure"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool AutoDownloadGetForAllUsers {
            get {
                return ((bool)(this["AutoDownloadGetForAllUsers"]));
            }
            set {
                this["AutoDownloadGetForAllUsers"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long AutoDownloadStartTime {
            get {
                return ((long)(this["AutoDownloadStartTime"]));
            }
            set {
                this["AutoDownloadStartTime"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100")]
        public int UdpPingThreshold {
            get {
                return ((int)(this["UdpPingThreshold"]));
            }
            set {
                this["UdpPingThreshold"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutomaticallySubmitErrorLogs {
            get {
                return ((bool)(this["AutomaticallySubmitErrorLogs"]));
            }
            set {
                this["AutomaticallySubmitErrorLogs"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastDirectoryDownloadedTo {
            get {
                return ((string)(this["LastDirectoryDownloadedTo"]));
            }
            set {
                this["LastDirectoryDownloadedTo"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1970-01-01T00:00:00")]
        public global::System.DateTime LastTimeApiTransferReceivedGet {
            get {
                return ((global::System.DateTime)(this["LastTimeApiTransferReceivedGet"]));
            }
            set {
                this["LastTimeApiTransferReceivedGet"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection AutoDownloadCompletedTransfers {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AutoDownloadCompletedTransfers"]));
            }
            set {
                this["AutoDownloadCompletedTransfers"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection AutoDownloadCancelledTransfers {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["AutoDownloadCancelledTransfers"]));
            }
            set {
                this["AutoDownloadCancelledTransfers"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long GlobalDownloadLimit {
            get {
                return ((long)(this["GlobalDownloadLimit"]));
            }
            set {
                this["GlobalDownloadLimit"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public long GlobalUploadLimit {
            get {
                return ((long)(this["GlobalUploadLimit"]));
            }
            set {
                this["GlobalUploadLimit"] = value;
            }
        }
    }
}
