/*
 * Loads the user's account defaults and the local configuration into the settings controls each
 * time the page becomes visible, and writes them back when one of its save buttons is clicked.
 * Account-level defaults (notify, confirmation, subject, signature, days available) are sent to
 * the server through ApiUserUpdate on a background task. Application, advanced and auto-download
 * settings are written to SynoVelConfig and stored with SaveSettingsThreadSafe. Which controls and
 * options appear depends on comparisons of App.GetUserType against the UserType levels, so the
 * ordering of that enum decides feature access. Save handlers read back the controls, so they
 * write whatever the last visibility refresh or the user put there.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SynoVel.Config;
using SynoVel.Util;
using Microsoft.Win32;
using Newtonsoft.Json;
using FontAwesome.WPF;
using log4net;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api.Dto.Login;
using Path = System.IO.Path;

namespace SynoVel.Pages
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The constructor binds this list instance as the grid's ItemsSource, and
        /// PopulateCustomFields clears and refills the same instance rather than replacing it, so
        /// the grid keeps pointing at it.
        /// </summary>
        private List<Object> listOfCustomFields { get; set;}

        public SettingsPage()
        {
            InitializeComponent();
            // The list must exist before it is bound and before InitializeUIAccordingToUser fills
            // it through PopulateCustomFields.
            this.listOfCustomFields = new List<Object>();
            dgCustomFields.ItemsSource = listOfCustomFields;
            InitializeUIAccordingToUser();

            // Contains on the argument array matches whole elements, so only an argument exactly
            // equal to "advanced" shows the advanced panel; the first element is the executable
            // path.
            if (Environment.GetCommandLineArgs().Contains("advanced"))
            {
                this.stackPanelAdvanced.Visibility = Visibility.Visible;
            }
            
            
        }

        public void InitializeUIAccordingToUser()
        {

            // UserType is compared with <, so every type ordered below Business loses the
            // download-settings save button; Hidden keeps its layout space, unlike Collapsed.
            if (App.GetUserType() < UserType.Business)
            {
                this.btnDownloadSettingsSave.Visibility = Visibility.Hidden;
            }
            else
            {
                this.btnDownloadSettingsSave.Visibility = Visibility.Visible;
                
            }

            // Get logged in user
            App.GetUser(true);
            // Runs after App.GetUser(true), since PopulateCustomFields reads the user type and the
            // company's custom fields.
            PopulateCustomFields();
        }
        private void btnSaveTransferSettings_Click(object sender, RoutedEventArgs e)
        {
            Main.GetInstance().SetTaskbarMessageNoTimeout("Saving...", true);
            // All control values are read here on the UI thread, because WPF controls cannot be
            // accessed from the background task below.
            bool defaultNotify = toggleButtonNotify.IsChecked;
            bool defaultConfirmation = toggleButtonConfirmation.IsChecked;
            var defaultSubject = txtDefaultSubject.Text;
            var defaultSignature = txtSignature.Text;
            // The selected item's Tag holds the day count as a string, for example "7" becomes 7.
            var daysAvailable = int.Parse((string)((ComboBoxItem) cbDaysAvailable.SelectedItem).Tag);


           
            SynoVelUtil.RunTask(() =>
            {
                try
                {
                    var token = SynoVelConfig.LoginToken;
                    // The captured values are passed positionally together with the current
                    // environment, so argument order must match the Invoke signature.
                    DorvelixPublicCommon.Connector.ApiUserUpdate.Invoke(token, null, null, null, null, true, defaultNotify,
                        defaultConfirmation, null, daysAvailable, defaultSubject, defaultSignature, null, null, false,
                        null, null, null, false, SynoVelUtil.GetCurrentEnvironment());
                    // Refreshes the user with true so the next visibility refresh shows the values
                    // just saved.
                    App.GetUser(true);

                    Main.GetInstance().SetTaskbarMessageNoTimeout("Settings saved!", false);


                }
                catch (Exception exception)
                {
                    // A failed save replaces "Saving..." on the taskbar with its own message.
                    SynoVelUtil.HandleInvalidLoginTokenException(exception);
                    log.Error("Error saving settings", exception);
                    Main.GetInstance().SetTaskbarMessage("Settings were not saved", false, 5000);
                }
            });
        }

        /// <summary>
        /// Fires both when the page is shown and when it is hidden; the IsVisible check limits the
        /// refresh to showing.
        /// </summary>
        private void StackPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                this.InitializeUIAccordingToUser();

                //Get values from config
                this.cbAccelerateTransfers.IsChecked = SynoVelConfig.AccelerationEnabled;


                // Heights are restored first because an earlier visit may have set them to 0, for
                // example before a logout changed the user type.
                cbItem1Month.Height = cbItem1Day.Height;
                cbItem3Months.Height = cbItem1Day.Height;
                cbItemForever.Height = cbItem1Day.Height;

                if (App.GetUserType() == UserType.Pro)
                {
                    // Height 0 hides an item while keeping it in the combo box; Pro users get
                    // neither the three-month nor the forever option.
                    cbItem3Months.Height = 0;
                    cbItemForever.Height = 0;
                }

                 if (App.GetUser(false).maxdays != 90)
                {
                    // The three-month option is offered only when the account's maxdays is exactly
                    // 90.
                    cbItem3Months.Height = 0;
                }


                

                // Only the five values that have matching items are selected; any other stored
                // value, for example 14, falls back to "7".
                if (App.GetUser(false).defaultdays == -1 || App.GetUser(false).defaultdays == 90 ||
                    App.GetUser(false).defaultdays == 30 || App.GetUser(false).defaultdays == 7 ||
                    App.GetUser(false).defaultdays == 1)
                {
                    cbDaysAvailable.SelectedValue = App.GetUser(false).defaultdays.ToString();
                }
                else
                {
                    cbDaysAvailable.SelectedValue = "7";
                }

                toggleButtonNotify.IsChecked = App.GetUser(false).defaultnotify;
                toggleButtonConfirmation.IsChecked = App.GetUser(false).defaultconfirmation;
                txtDefaultSubject.Text = App.GetUser(false).defaultsubject;
                if (!string.IsNullOrEmpty(App.GetUser(false).signature))
                {
                    // The stored signature uses <br>, <br /> or <br/> as line breaks, which are
                    // turned into newlines for the text box; the save sends the text with
                    // newlines.
                    txtSignature.Text = App.GetUser(false).signature.Replace("<br>", "\n").Replace("<br />", "\n")
                        .Replace("<br/>", "\n");
                }
                else
                {
                    txtSignature.Text = "";
                }

                toggleSound.IsChecked = SynoVelConfig.PlaySoundWhenTransferComplete;
                sliderMaxTransfers.Value = SynoVelConfig.MaxNumberOfSimultaneousUploads;

                toggleMinimize.IsChecked = SynoVelConfig.MinimizeToTray;
                toggleSubmitErrorLogs.IsChecked = SynoVelConfig.AutomaticallySubmitErrorLogs;
                
                // The Outlook sync option is shown only when the Outlook COM ProgID is registered
                // on this machine.
                if (Type.GetTypeFromProgID("Outlook.Application") != null)
                {
                    gridSyncOutlookContacts.Visibility = Visibility.Visible;
                }
                else
                {
                    gridSyncOutlookContacts.Visibility = Visibility.Collapsed;
                }
                // The config stores this setting as the string "YES" or "NO"; any other value
                // shows as off.
                toggleSyncOutlookContacts.IsChecked = SynoVelConfig.AutoSyncContacts == "YES";



                //AUTO DOWNLOAD 
                toggleAutodownloadOnOff.IsChecked = SynoVelConfig.AutoDownloadEnabled;


                // A Height of 0 hides the panel in a way that SlideShow can reverse when the
                // toggle is switched on; when the setting is on, the panel takes its natural height.
                if (!SynoVelConfig.AutoDownloadEnabled)
                {
                    // Height 0 collapses the panel while the setting is off, matching the state
                    // SlideShow starts from.
                    spAutoDownloadSettings.Height = 0;
                }
                else
                {
                    // NaN is WPF's automatic height, so the panel sizes to its content.
                    spAutoDownloadSettings.Height = double.NaN;
                }
                


                // These are the values btnSaveAdvanced_Click writes back and
                // btnResetAdvanced_Click overwrites with defaults.
                this.cbAccelerateTransfers.IsChecked = SynoVelConfig.AccelerationEnabled;
                sliderChunksize.Value = SynoVelConfig.ChunkSize;
                sliderPacketsize.Value = SynoVelConfig.PacketSize;
                sliderThrottlingAggressiveness.Value = SynoVelConfig.ThrottleAggressiveness;
                sliderThrottelingSmoothingFactor.Value = SynoVelConfig.ThrottlingSmoothingFactor;
                sliderThrottlingInterval.Value = SynoVelConfig.ThrottlingInterval;
                sliderMinimumSleepInterval.Value = SynoVelConfig.MinimumSleepInterval;

                sliderMaxTransfers.Value = SynoVelConfig.MaxNumberOfSimultaneousUploads;
                


                if (App.GetUserType() >= UserType.Business)
                {
                    // Visibility is set independently of the Height chosen above, so Business
                    // users see the panel only when auto-download is also on.
                    spAutoDownloadSettings.Visibility = Visibility.Visible;
                    SetupAutoDownloadSettings();
                }
                else
                {
                    spAutoDownloadSettings.Visibility = Visibility.Collapsed;
                }
                
                
            }
            
        }

        /// <summary>
        /// Repeats the Business check, so calling it for lower user types leaves the controls
        /// untouched.
        /// </summary>
        private void SetupAutoDownloadSettings()
        {
         
               if (App.GetUserType() >= UserType.Business)
               {
                   if (String.IsNullOrEmpty(SynoVelConfig.AutoDownloadPath))
                   {
                       // An empty download path is replaced with the Downloads known folder and
                       // saved at once, so the label and later saves always have a path.
                       SynoVelConfig.AutoDownloadPath = KnownFolders.GetPath(KnownFolder.Downloads);
                        SynoVelConfig.SaveSettingsThreadSafe();

                   }
                   
                   txtDownloadFolderPath.Content = SynoVelConfig.AutoDownloadPath;
                   txtAutoDownloadFolderStructure.Text = SynoVelConfig.AutoDownloadFolderStructure;
                   toggleSoundInbox.IsChecked = SynoVelConfig.PlaySoundWhenNewTransferInInbox;

                   if (App.GetUserType() != UserType.BusinessAdmin)
                   {
                       // Only BusinessAdmin can choose to download for all users; other Business
                       // types see only the current user option.
                       cbItemAllUsers.Visibility = Visibility.Collapsed;
                   }
                   else
                   {
                       cbItemAllUsers.Visibility = Visibility.Visible;
                   }

                   //Make sure no item is selected
                   comboBoxStartTime.SelectedItem = null;

                   //Determine which item to select
                   if (SynoVelConfig.AutoDownloadStartTime < PublicCommonUtil.ToUnixTime(DateTime.Now.AddDays(-90)))
                   {
                       // Maps the stored Unix start time to the widest matching item: 0, which the
                       // save writes for 90 days, is older than 90 days and selects cb90; a time
                       // 10 days ago fails the 90- and 30-day tests but is older than 7 days, so
                       // cb7 is selected; a time within the last day selects nothing because the
                       // selection was cleared above.
                       cb90.IsSelected = true;
                   }
                   else if (SynoVelConfig.AutoDownloadStartTime < PublicCommonUtil.ToUnixTime(DateTime.Now.AddDays(-30)))
                   {
                       cb30.IsSelected = true;
                   }
                   else if (SynoVelConfig.AutoDownloadStartTime < PublicCommonUtil.ToUnixTime(DateTime.Now.AddDays(-7)))
                   {
                       cb7.IsSelected = true;
                   }
                   else if (SynoVelConfig.AutoDownloadStartTime < PublicCommonUtil.ToUnixTime(DateTime.Now.AddDays(-1)))
                   {
                       cb1.IsSelected = true;
                   }

                    // The current-user item is labelled with the account's email address.
                    cbItemThisUser.Content = App.GetUser(false).email;

                    if (SynoVelConfig.AutoDownloadGetForAllUsers)
                    {
                        cbItemAllUsers.IsSelected = true;
                    }
                    else
                    {
                        cbItemThisUser.IsSelected = true;
                    }



                }


        }

        /// <summary>
        /// An ExpandoObject with Label and Description lets the grid bind to those properties by
        /// name; the label is wrapped in angle brackets, so "domain" shows as "&lt;domain&gt;".
        /// </summary>
        private void AddToListOfCustomFields(string label, string desc)
        {
            dynamic item = new ExpandoObject();
            item.Label = "<" + label + ">";
            item.Description = desc;
            listOfCustomFields.Add(item);
            
        }

        private void PopulateCustomFields()
        {
            // Below Pro2 the list is left untouched, so it stays empty from construction.
            if (App.GetUserType() >= UserType.Pro2)
            {
                // Clearing first prevents duplicate rows, since this runs on every visibility
                // refresh.
                listOfCustomFields.Clear();
                AddToListOfCustomFields("domain", "The domain of the sender. E.g. studio.example");
                AddToListOfCustomFields("emailfrom", "The email of the sender. E.g. alex@studio.example");
                AddToListOfCustomFields("datesent", "The date the files were sent - YYYY-MM-DD HH MM AM");
                AddToListOfCustomFields("subject", "The subject specified by the sender");
                AddToListOfCustomFields("id", "The unique ID of the transfer. 15 characters. E.g. abdjfrtjdiejgye");
                AddToListOfCustomFields("emailto", "The recipient(s) of the transfer");
                
                foreach (var customfield in App.GetCompany(false).customfields)
                {
                    // Company fields labelled exactly To, From, Subject or Message are skipped;
                    // the comparison is case-sensitive.
                    if (customfield.label != "To" && customfield.label != "From" && customfield.label != "Subject" && customfield.label != "Message" )
                    {
                        AddToListOfCustomFields(customfield.label, customfield.description);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Only resets the controls to the config defaults; nothing is stored until the advanced
        /// save button is clicked.
        /// </summary>
        private void btnResetAdvanced_Click(object sender, RoutedEventArgs e)
        {
            cbAccelerateTransfers.IsChecked = true;
            sliderChunksize.Value = SynoVelConfig.DefaultChunksizeMegabyte;
            sliderPacketsize.Value = SynoVelConfig.DefaultPacketsizeKilobyte;
            sliderThrottlingAggressiveness.Value = SynoVelConfig.DefaultThrottlingAggressiveness;
            sliderThrottelingSmoothingFactor.Value = SynoVelConfig.DefaultThrottlingSmoothingFactor;
            sliderThrottlingInterval.Value = SynoVelConfig.DefaultThrottlingInterval;
            sliderMinimumSleepInterval.Value = SynoVelConfig.DefaultMinimumSleepTime;
        }

        private void btnSaveAdvanced_Click(object sender, RoutedEventArgs e)
        {
            SynoVelConfig.AccelerationEnabled = (bool) cbAccelerateTransfers.IsChecked;
            // The integer casts truncate slider values, for example 4.7 becomes 4, while
            // aggressiveness and smoothing factor keep their double values.
            SynoVelConfig.ChunkSize = (int) sliderChunksize.Value;
            SynoVelConfig.PacketSize = (int) sliderPacketsize.Value;
            SynoVelConfig.ThrottleAggressiveness = sliderThrottlingAggressiveness.Value;
            SynoVelConfig.ThrottlingSmoothingFactor = sliderThrottelingSmoothingFactor.Value;
            SynoVelConfig.ThrottlingInterval = (int) sliderThrottlingInterval.Value;
            SynoVelConfig.MinimumSleepInterval = (int) sliderMinimumSleepInterval.Value;

            SynoVelConfig.SaveSettingsThreadSafe();
            Main.GetInstance().SetTaskbarMessage("Settings saved!", false, 5000);
        }

        private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the profile page of the current environment, for example the base URL followed
            // by /myprofile.
            System.Diagnostics.Process.Start(SynoVelUtil.GetCurrentEnvironmentBaseUrl()+ "/myprofile");
        }

        private void btnSaveApplicationSettings_Click(object sender, RoutedEventArgs e)
        {
            SynoVelConfig.PlaySoundWhenTransferComplete = toggleSound.IsChecked;
            SynoVelConfig.MaxNumberOfSimultaneousUploads = (int) sliderMaxTransfers.Value;
            SynoVelConfig.MinimizeToTray = toggleMinimize.IsChecked;
            SynoVelConfig.AutomaticallySubmitErrorLogs = toggleSubmitErrorLogs.IsChecked;
            // The Outlook sync setting is stored as "YES" or "NO", matching the string check used
            // when the page is loaded.
            SynoVelConfig.AutoSyncContacts = toggleSyncOutlookContacts.IsChecked ? "YES" : "NO";
            SynoVelConfig.SaveSettingsThreadSafe();

            if (toggleSyncOutlookContacts.IsChecked)
            {
               // Synchronisation runs right after saving, on the UI thread, and only when the
               // toggle is on.
               OutlookImporter.SyncAddresses();
            }
            Main.GetInstance().SetTaskbarMessage("Settings saved!", false, 5000);
        }

        private void BtnSetDownloadFolder_OnClick(object sender, RoutedEventArgs e)
        {
             // present folder select dialog
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();

            fileDialog.InitialDirectory = SynoVelConfig.AutoDownloadPath;
            fileDialog.Title = "Select a Directory";
            fileDialog.Filter = "Directory|*.this.directory";
            fileDialog.FileName = "select";
           
            if (fileDialog.ShowDialog() == true)
            {
                string path = fileDialog.FileName;
                // Remove fake filename from resulting path
                path = path.Replace("\\select.this.directory", "");
                path = path.Replace(".this.directory", "");
                // If user has changed the filename, create the new directory
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Our final value is in path
                txtDownloadFolderPath.Content = path;
                // The path goes into the config in memory only; it is stored when the download
                // settings save button calls SaveSettingsThreadSafe.
                SynoVelConfig.AutoDownloadPath = path;


            }

           

        }

        private void BtnDownloadSettingsSave_OnClick(object sender, RoutedEventArgs e)
        {
            // The enabled flag is saved before the early return, so switching auto-download off is
            // stored even though the other download fields are not.
            SynoVelConfig.AutoDownloadEnabled = toggleAutodownloadOnOff.IsChecked;
            SynoVelConfig.SaveSettingsThreadSafe();
            // Updates the main window's auto-download icon to match the flag just saved.
            Main.GetInstance().SetAutoDownloaderIcon();

            if (!toggleAutodownloadOnOff.IsChecked)
            {
                Main.GetInstance().SetTaskbarMessage("Automatic download disabled", false, 5000);
                return;
            }

            // The label's path is used only if that directory exists; otherwise the previous
            // config path stays.
            if (Directory.Exists(txtDownloadFolderPath.Content.ToString()))
            {
                SynoVelConfig.AutoDownloadPath = txtDownloadFolderPath.Content.ToString();
            }

            SynoVelConfig.AutoDownloadGetForAllUsers = cbItemAllUsers.IsSelected;
            // The 90-day option stores 0, which SetupAutoDownloadSettings reads back as cb90; if
            // no item is selected, the stored start time is left unchanged.
            if (cb90.IsSelected)
                SynoVelConfig.AutoDownloadStartTime = 0;
            else if (cb30.IsSelected)
                SynoVelConfig.AutoDownloadStartTime = PublicCommonUtil.ToUnixTime(DateTime.Now.AddDays(-30));
            else if (cb7.IsSelected)
                SynoVelConfig.AutoDownloadStartTime = PublicCommonUtil.ToUnixTime(DateTime.Now.AddDays(-7));
            else if (cb1.IsSelected)
                SynoVelConfig.AutoDownloadStartTime = PublicCommonUtil.ToUnixTime(DateTime.Now.AddDays(-1));


            SynoVelConfig.AutoDownloadFolderStructure = txtAutoDownloadFolderStructure.Text;
            SynoVelConfig.PlaySoundWhenNewTransferInInbox = toggleSoundInbox.IsChecked;
            SynoVelConfig.SaveSettingsThreadSafe();
            Main.GetInstance().SetTaskbarMessageNoTimeout("Automatic download enabled", true);

        }

        private void ToggleAutodownloadOnOff_OnClick(object sender, RoutedEventArgs e)
        {
            // Users below Business are told about the requirement, sent to the business signup
            // page, and the toggle is switched back off.
            if (App.GetUserType() < UserType.Business)
            {
                MessageBoxExtended.Show(Window.GetWindow(this),
                    "You need a Business Account in order to activate this feature.",
                    "SynoVel",
                    MessageBoxButton.OK);

                Process.Start(SynoVelUtil.GetCurrentEnvironmentBaseUrl() + "/business/signup");

                this.toggleAutodownloadOnOff.IsChecked = false;
                return;
            }



            if (this.toggleAutodownloadOnOff.IsChecked)
            {
                // SlideShow and SlideHide change the panel's visible size, starting from the
                // height set in StackPanel_IsVisibleChanged.
                spAutoDownloadSettings.SlideShow();
            }
            else
            {
                spAutoDownloadSettings.SlideHide();
            }

        }

        private void DorvelixButton_OnClick(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBoxExtended.Show(Window.GetWindow(this),
                "Are you sure you want to log out and clear settings?",
                "SynoVel",
                MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                // On confirmation the tray icon is hidden, the config is reset and stored, the App
                // cache is cleared, and the main window rebuilds its UI for the logged-out state
                // before ShowNew.
                Main.GetInstance().taskbarNotificationIcon.Visible = false;
                SynoVelConfig.Reset();
                SynoVelConfig.SaveSettingsThreadSafe();
                App.ClearCache();
                Main.GetInstance().InitializeUIAccordingToUser();
                Main.GetInstance().ShowNew();
               
                
            }
        }

        private void SendLogfiles(object sender, RoutedEventArgs e)
        {
            // The success message is shown only when the send worked.
            MessageBoxExtended.Show(Window.GetWindow(this),
                SynoVelUtil.SendLogfilesToDorvelix() ? "Logfiles were successfully sent to Dorvelix.com!" : "Logfiles could not be sent.",
                "SynoVel",
                MessageBoxButton.OK);
        }
    }
}
