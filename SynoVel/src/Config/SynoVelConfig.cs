/*
 * Wraps the application's saved user settings behind static members, so the rest of the program
 * reads and writes settings through one class. Each settings accessor takes a shared lock around a
 * single get or set of SynoVel.Properties.Settings.Default. Two string collections record transfer
 * ids that were already downloaded or cancelled. The methods that add or remove an id test and
 * change the list under one lock and then save at once, while plain setters wait for an explicit
 * save. The run environment and the kiosk flag come from the command line rather than from
 * settings, and the version string is built from a static field.
 */
using System;
using System.Globalization;
using System.Linq;
using SynoVel.Properties;

namespace SynoVel.Config
{
    /// <summary>
    /// Static facade over the saved user settings. Setters change only the in-memory values.
    /// Nothing reaches disk until SaveSettingsThreadSafe runs.
    /// </summary>
    class SynoVelConfig
    {
        /// <summary>
        /// Every accessor, Save and Reset share this lock, so a read or write never overlaps a save
        /// or reset on another thread. Each lock covers one read or one write only, except that
        /// a transfer list's check and change share one. A caller's read followed by its own write
        /// is not atomic.
        /// </summary>
        private static Object lockObject = new Object();

        /// <summary>
        /// Stored as a double and shown through GetVersionString with four decimals, so a fifth
        /// decimal is rounded away: 2.99246 would print as "2.9925". The field is writable, and a
        /// change shows up in every later call.
        /// </summary>
        public static double Version = 2.9924;

		// Defaults
		public static int DefaultChunksizeMegabyte = 100;
        /// <summary>
        /// These defaults are plain static fields, not constants, and none of the accessors below
        /// reads them; each accessor returns whatever Settings.Default holds. Units appear only in
        /// the names, and nothing in this class converts between them.
        /// </summary>
        public static int DefaultPacketsizeKilobyte = 63;
		public static double DefaultThrottlingAggressiveness = 1.4;
		public static double DefaultThrottlingSmoothingFactor = 0.4;
		public static int DefaultThrottlingInterval = 100;
        public static int DefaultMinimumSleepTime = 10;

		public static string GetProgramNameAndVersion()
        {
            // With the current version this gives "SynoVel 2.9924".
            return "SynoVel " + GetVersionString();
        }
        public static string GetVersionString()
        {
            // The invariant culture keeps a dot as the separator whatever the user's locale, so
            // 2.9924 prints "2.9924", never "2,9924". The four-decimal format pads short values:
            // 2.99 becomes "2.9900".
            return SynoVelConfig.Version.ToString("0.0000", CultureInfo.InvariantCulture);
        }

		public static bool IsTransferAlreadyDownloaded(string strTransferId)
		{
			// Looks in the persisted list, so ids added and saved in an earlier run still count.
			return SynoVel.Properties.Settings.Default.AutoDownloadCompletedTransfers.Contains(strTransferId);
		}

		/// <summary>
		/// Takes no lock of its own. The add methods call it while already holding lockObject,
		/// which keeps the check and the following change inside one lock.
		/// </summary>
		public static bool IsTransferAlreadyCancelled(string strTransferId)
		{
			return SynoVel.Properties.Settings.Default.AutoDownloadCancelledTransfers.Contains(strTransferId);
		}

		public static void AddToListOfDownloadedTransfers(string strTransferId)
		{
			// Returns early when the id is already listed, which avoids both a duplicate entry and
			// a disk write. Each id therefore appears at most once. The comparison is exact and
			// case-sensitive.
			lock (lockObject)
			{
				if (IsTransferAlreadyDownloaded(strTransferId)) return;
				SynoVel.Properties.Settings.Default.AutoDownloadCompletedTransfers.Add(strTransferId);
				// The save runs while this method still holds lockObject. A C# lock is reentrant
				// for the same thread, so SaveSettingsThreadSafe enters it again without blocking.
				// No other accessor in this class can change a value between the add and the
				// write.
				SaveSettingsThreadSafe();
			}
		}

		public static void AddToListOfCancelledTransfers(string strTransferId)
		{
			// Same rule as for downloaded transfers: no duplicate ids, and no save when nothing
			// changed.
			lock (lockObject)
			{
				if (IsTransferAlreadyCancelled(strTransferId)) return;
				SynoVel.Properties.Settings.Default.AutoDownloadCancelledTransfers.Add(strTransferId);
				SaveSettingsThreadSafe();
			}
		}

		public static void RemoveFromListOfDownloadedTransfers(string strTransferId)
		{
			// Saves only when an entry is actually removed. Adds refuse duplicates, so removing
			// the first match clears the id completely.
			lock (lockObject)
			{
				if (!IsTransferAlreadyDownloaded(strTransferId)) return;
				SynoVel.Properties.Settings.Default.AutoDownloadCompletedTransfers.Remove(strTransferId);
				SaveSettingsThreadSafe();
			}
		}

		// Config
		public static string Environment
        {
            get
            {
                // Arguments are tested in a fixed order, so if both "dev" and "localhost" are
                // given, the result is "localhost". Each match must equal a whole argument and is
                // case-sensitive, so "--dev" or "Dev" fall through to "prod". The command line is
                // read again on every call.
                var args = System.Environment.GetCommandLineArgs();
                if (args.Contains("localhost")) return "localhost";
                if (args.Contains("dev")) return "dev";
                if (args.Contains("new")) return "new";
                // This is also the result when the program starts with no extra arguments, because
                // the first element of GetCommandLineArgs is the program's own path.
                return "prod";
            }
        }

        /// <summary>
        /// Not stored in settings and not cached, so it reflects only the current process's
        /// arguments and cannot be switched on by saving a value.
        /// </summary>
        public static bool KioskMode
        {
            get
            {
                var args = System.Environment.GetCommandLineArgs();
				// Uses the same whole-argument, case-sensitive match as Environment.
				return args.Contains("kiosk");
			}
        }

		/// <summary>
		/// Held in memory until SaveSettingsThreadSafe runs. Reset clears it.
		/// </summary>
		public static string LoginToken
		{
			get
			{
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.LoginToken;
                }
			}
			// Null or an empty string is stored as given, because no check happens here.
			set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.LoginToken = value;
                }
			}
		}

        /// <summary>
        /// The four window values are stored exactly as set, with no clamping to a screen or a
        /// minimum size. A position saved off every monitor comes back unchanged on the next read.
        /// </summary>
        public static double MainWindowTop
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.MainWindowTop;
                }
            }
            set 
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.MainWindowTop = value;
                }
            }
        }

        public static double MainWindowLeft
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.MainWindowLeft;
                }
            }
            set 
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.MainWindowLeft = value;
                }
            }
        }

        public static double MainWindowWidth
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.MainWindowWidth;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.MainWindowWidth = value;
                }
            }
        }

        public static double MainWindowHeight
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.MainWindowHeight;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.MainWindowHeight = value;
                }
            }
        }

        public static string LastFileBrowsePath
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.LastFileBrowsePath;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.LastFileBrowsePath = value;
                }
            }
        }

        public static string LastDirectoryBrowsePath
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.LastDirectoryBrowsePath;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.LastDirectoryBrowsePath = value;
                }
            }
        }

        /// <summary>
        /// The setter accepts any int, including zero or a negative number; no range check is made
        /// here.
        /// </summary>
        public static int ChunkSize
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.ChunkSize;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.ChunkSize = value;
                }
            }
        }


        public static string AutoSyncContacts
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.AutoSyncContacts;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.AutoSyncContacts = value;
                }
            }
        }

        /// <summary>
        /// Same rule as ChunkSize: the value passes straight through with no range check.
        /// </summary>
        public static int PacketSize
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.PacketSize;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.PacketSize = value;
                }
            }
        }

		/// <summary>
		/// The throttling settings here and below are stored as given. This class does not relate
		/// them to each other or to the defaults near the top.
		/// </summary>
		public static double ThrottleAggressiveness
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.ThrottleAggressiveness;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.ThrottleAggressiveness = value;
				}
			}
		}

        public static double ThrottlingSmoothingFactor
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.ThrottlingSmoothingFactor;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.ThrottlingSmoothingFactor = value;
				}
			}
		}

        public static int ThrottlingInterval
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.ThrottlingInterval;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.ThrottlingInterval = value;
                }
            }
        }

        /// <summary>
        /// The settings key is MinimumSleepInterval, while the default field at the top is named
        /// DefaultMinimumSleepTime; no code in this class ties the two together.
        /// </summary>
        public static int MinimumSleepInterval
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.MinimumSleepInterval;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.MinimumSleepInterval = value;
                }
            }
        }

        public static bool PlaySoundWhenTransferComplete
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.PlaySoundWhenTransferComplete;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.PlaySoundWhenTransferComplete = value;
                }
            }
        }

        public static bool PlaySoundWhenNewTransferInInbox
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.PlaySoundWhenNewTransferInInbox;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.PlaySoundWhenNewTransferInInbox = value;
                }
            }
        }

        public static bool AccelerationEnabled
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.AccelerationEnabled;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.AccelerationEnabled = value;
                }
            }
        }

        public static int MaxNumberOfSimultaneousUploads
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.MaxNumberOfSimultaneousUploads;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.MaxNumberOfSimultaneousUploads = value;
				}
			}
		}

		public static bool MinimizeToTray
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.MinimizeToTray;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.MinimizeToTray = value;
				}
			}
		}
        
        /// <summary>
        /// This flag is only stored here. The transfer lists below and the add and remove methods
        /// above behave the same whether it is true or false.
        /// </summary>
        public static bool AutoDownloadEnabled
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.AutoDownloadEnabled;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.AutoDownloadEnabled = value;
                }
            }
        }

		public static string AutoDownloadPath
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.AutoDownloadPath;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.AutoDownloadPath = value;
				}
			}
		}

		public static string AutoDownloadFolderStructure
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.AutoDownloadFolderStructure;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.AutoDownloadFolderStructure = value;
				}
			}
		}

		public static bool AutoDownloadGetForAllUsers
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.AutoDownloadGetForAllUsers;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.AutoDownloadGetForAllUsers = value;
				}
			}
		}

		/// <summary>
		/// Held as a long with no conversion in this class, so its unit is set by whatever code
		/// writes it.
		/// </summary>
		public static long AutoDownloadStartTime
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.AutoDownloadStartTime;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.AutoDownloadStartTime = value;
				}
			}
		}

		public static int UdpPingThreshold
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.UdpPingThreshold;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.UdpPingThreshold = value;
				}
			}
		}

		public static bool AutomaticallySubmitErrorLogs
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.AutomaticallySubmitErrorLogs;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.AutomaticallySubmitErrorLogs = value;
				}
			}
		}

		public static string LastDirectoryDownloadedTo
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.LastDirectoryDownloadedTo;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.LastDirectoryDownloadedTo = value;
                }
            }
        }

        /// <summary>
        /// Returned exactly as stored. This class neither changes its DateTimeKind nor compares it
        /// with the current time.
        /// </summary>
        public static DateTime LastTimeApiTransferReceivedGet
        {
            get
            {
                lock (lockObject)
                {
                    return SynoVel.Properties.Settings.Default.LastTimeApiTransferReceivedGet;
                }
            }
            set
            {
                lock (lockObject)
                {
                    SynoVel.Properties.Settings.Default.LastTimeApiTransferReceivedGet = value;
                }
            }
        }

        /// <summary>
        /// This hands out the live collection. Items added through it skip the duplicate check in
        /// AddToListOfDownloadedTransfers and are not written to disk until SaveSettingsThreadSafe
        /// runs.
        /// </summary>
        public static System.Collections.Specialized.StringCollection AutoDownloadCompletedTransfers
		{
			get
			{
				lock (lockObject)
				{
					// The lock covers only fetching the reference. Enumerating or changing the
					// returned collection afterwards happens outside lockObject, so that work is
					// not serialized with AddToListOfDownloadedTransfers or with a save.
					return SynoVel.Properties.Settings.Default.AutoDownloadCompletedTransfers;
				}
			}
			set
			{
				lock (lockObject)
				{
					// Replaces the whole list. A reference obtained earlier from the getter still
					// points to the old collection, so later changes through it no longer reach
					// the saved settings.
					SynoVel.Properties.Settings.Default.AutoDownloadCompletedTransfers = value;
				}
			}
		}

		public static System.Collections.Specialized.StringCollection AutoDownloadCancelledTransfers
		{
			get
			{
				lock (lockObject)
				{
					// Works like the completed list: the lock guards only the handover of the
					// reference, and items added through it bypass the duplicate check in
					// AddToListOfCancelledTransfers.
					return SynoVel.Properties.Settings.Default.AutoDownloadCancelledTransfers;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.AutoDownloadCancelledTransfers = value;
				}
			}
		}

		/// <summary>
		/// Stored as a long and passed through unchanged. This class gives no unit and no special
		/// meaning to zero or negative values.
		/// </summary>
		public static long GlobalDownloadLimit
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.GlobalDownloadLimit;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.GlobalDownloadLimit = value;
				}
			}
		}

		/// <summary>
		/// Same pass-through as GlobalDownloadLimit, with no check on the value.
		/// </summary>
		public static long GlobalUploadLimit
		{
			get
			{
				lock (lockObject)
				{
					return SynoVel.Properties.Settings.Default.GlobalUploadLimit;
				}
			}
			set
			{
				lock (lockObject)
				{
					SynoVel.Properties.Settings.Default.GlobalUploadLimit = value;
				}
			}
		}

		/// <summary>
		/// This is the only method here that writes settings to disk. Call it after using the
		/// setters, because they change memory only.
		/// </summary>
		public static void SaveSettingsThreadSafe()
        {
            lock (lockObject)
            {
                // Holding lockObject during the write means no setter in this class can change a
                // value while Settings.Default is being written out. Any exception from Save is
                // not caught here and reaches the caller, which includes the add and remove
                // methods above.
                SynoVel.Properties.Settings.Default.Save();
            }
        }

		/// <summary>
		/// Restores the default values of all settings, including the login token and both transfer
		/// lists.
		/// </summary>
		public static void Reset()
		{
			lock (lockObject)
			{
				// Runs under the same lock as every accessor, so no setter in this class runs in
				// the middle of the reset. Any exception from Reset is not caught here.
				SynoVel.Properties.Settings.Default.Reset();
			}
		}
    }
}
