/*
 * Lets the user collect files and folders and send them either to email recipients or as a
 * link-only transfer. Files arrive through the file and folder dialogs, drag and drop, or
 * BrowseForFiles, and go into the handler's fileList, which the data grid is bound to. After every
 * change RefreshUI recomputes the counts, the size total, the button visibility and the grid
 * height. Send checks the email fields and fills the options popup according to the account tier.
 * Popup send then builds an OutgoingTransfer from the list and the chosen options, hands it to the
 * transfers page and resets the form. transferTypeEmail decides which fields are shown and used,
 * and countryBlocked caches the result of the upload authorization check made for free users.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SynoVel.Common;
using SynoVel.Config;
using SynoVel.Controls;
using SynoVel.dorvelix;
using SynoVel.Util;
using log4net;
using Microsoft.Win32;

namespace SynoVel.Pages
{
    /// <summary>
    /// Interaction logic for New.xaml
    /// </summary>
    public partial class New : UserControl
    {
        /// <summary>
        /// The logger is keyed to this class's type, so warnings from the dialogs and from the
        /// block check are logged under it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The grid's ItemsSource is this handler's fileList, so rows added, removed or cleared
        /// here appear only after RefreshUI calls Items.Refresh.
        /// </summary>
        public FileAndDirectoryHandler fileAndDirHandler = new FileAndDirectoryHandler();
        /// <summary>
        /// True means email mode and false means link mode; only btnTransferTypeToggled sets it,
        /// and send, popup send and the tab hover handler read it.
        /// </summary>
        private bool transferTypeEmail = true;
        private long totalSize;
        /// <summary>
        /// Counts files on disk rather than list entries, so a folder entry adds every file it
        /// holds.
        /// </summary>
        private long numFiles;
        /// <summary>
        /// Guards the window LocationChanged subscription so it is added once, on the first send
        /// made while a window is active.
        /// </summary>
        private bool popupMoveHandlerSet;
        /// <summary>
        /// The callback given to ShowSizeBlockedPopup, run when that popup's button is clicked.
        /// </summary>
        private Action buttonClickDelegate;
        /// <summary>
        /// Null means the block check has not yet succeeded on this page instance; true or false is
        /// its cached answer.
        /// </summary>
        private bool? countryBlocked;

        public New()
        {
            InitializeComponent();
            InitializeUIAccordingToUser();
            // Binding happens after the user-based reset, and that reset is the step that clears
            // the list.
            dgFiles.ItemsSource = fileAndDirHandler.fileList;
            
            
            // Passing spSendToEmail as the sender starts the page in email mode through the same
            // path a click takes.
            btnTransferTypeToggled(spSendToEmail, null);
            RefreshUI(); //Sets dropFileHere visibility and size
            // In kiosk mode the link option is hidden, so only email transfers can be started.
            if(SynoVelConfig.KioskMode == true)
                borderSendToUrl.Visibility = Visibility.Collapsed;
        }

        public void RefreshUI()
        {
            // The body goes to the dispatch helper, so controls are touched there even when
            // RefreshUI is raised by a folder entry's DataChanged event.
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                // Forces the grid to re-read the bound list, so direct changes to fileList show
                // up.
                dgFiles.Items.Refresh();
                imgDropFilesHere.Visibility = fileAndDirHandler.fileList.Count > 0
                    ? Visibility.Collapsed
                    : Visibility.Visible;


                totalSize = fileAndDirHandler.fileList.Sum(f => f.Size);
                // For example, a folder of 12 files plus one single file gives numFiles 13, while
                // totalSize sums each entry's Size.
                numFiles = fileAndDirHandler.fileList.Sum(f => f.FilesOnDisk.Count);
                // Uses a singular label for one file and a plural label for more, and hides the
                // label when there are none.
                if (numFiles == 1)
                {
                    lblTransferInfo.Content = string.Format("{0} file - {1}", numFiles, DorvelixPublicCommon.PublicCommonUtil.BytesToString(totalSize));
                    lblTransferInfo.Visibility = Visibility.Visible;

                }
                else if (numFiles > 1)
                {
                    lblTransferInfo.Content = string.Format("{0} files - {1}", numFiles, DorvelixPublicCommon.PublicCommonUtil.BytesToString(totalSize));
                    lblTransferInfo.Visibility = Visibility.Visible;
                }
                else
                {
                    lblTransferInfo.Visibility = Visibility.Collapsed;
                }

                // Hidden rather than Collapsed keeps the buttons' layout space, so the page does
                // not shift when the first file is added.
                btnSend.Visibility = fileAndDirHandler.fileList.Any() ? Visibility.Visible : Visibility.Hidden;
                btnRemoveAll.Visibility = btnSend.Visibility;

                //Set height of datagrid
                SynoVelUtil.RunTask(()=>
                {
                    // The short wait on a background task lets layout settle, so the ActualHeight
                    // values read below reflect the new rows.
                    Thread.Sleep(50);
                    SynoVelUtil.RunTaskInDispachThread(() =>
                    {
                        // For example, a main grid 700 high gives a MaxHeight of 260; at 440 or
                        // less the previous MaxHeight is kept.
                        var maxHeight = mainGrid.ActualHeight - 440;
                        if (maxHeight > 0)
                        {
                            dgFiles.MaxHeight = maxHeight;
                            // Centres the drop image on the grid plus 10: a grid 200 high and an
                            // image 80 high give a top margin of 100 - 40 + 10 = 70.
                            imgDropFilesHere.Margin = new Thickness(0,dgFiles.ActualHeight/2 - imgDropFilesHere.ActualHeight/2 + 10,0,0);
                        }
                    });
                });
            });
        }

        private void btnAddFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tbEmailMessage.Focus();
                OpenFileDialog op = new OpenFileDialog();
                op.Multiselect = true;
                // The last folder is reused only while it still exists; otherwise the dialog opens
                // at its own default.
                if (!string.IsNullOrEmpty(SynoVelConfig.LastFileBrowsePath) && Directory.Exists(SynoVelConfig.LastFileBrowsePath))
                    op.InitialDirectory = SynoVelConfig.LastFileBrowsePath;
                op.Title = "Select files to send";
                bool? result = op.ShowDialog();
                if (result == true )
                {
                    // Remembers the folder of the first selected file, which is where the dialog
                    // was showing, and saves it at once.
                    SynoVelConfig.LastFileBrowsePath = Path.GetDirectoryName(op.FileNames[0]);
                    SynoVelConfig.SaveSettingsThreadSafe();
                    // Each selected path is handed to the handler as a string, one at a time.
                    foreach (string fileName in op.FileNames)
                    {
                        fileAndDirHandler.AddFileOrDirectory(fileName);
                    }

                    RefreshUI();
                }
            }
            catch (Exception win32Exception)
            {
                // Any exception, not only Win32 ones, clears and saves the stored path, so the
                // next dialog does not start from a folder that may be the cause.
                log.Warn("Win32Exception occured when opening file/folder - clearing Settings->LastFileBrowsePath ", win32Exception);
                SynoVelConfig.LastFileBrowsePath = "";
                SynoVelConfig.SaveSettingsThreadSafe();
            }
        }

        private void btnAddDirectory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                tbEmailMessage.Focus();

                var fbd = new System.Windows.Forms.FolderBrowserDialog();
                if (!string.IsNullOrEmpty(SynoVelConfig.LastDirectoryBrowsePath) &&
                    Directory.Exists(SynoVelConfig.LastDirectoryBrowsePath))
                    fbd.SelectedPath = SynoVelConfig.LastDirectoryBrowsePath;

                fbd.Description = "Select folder to send using Dorvelix";
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SynoVelConfig.LastDirectoryBrowsePath = fbd.SelectedPath;
                    SynoVelConfig.SaveSettingsThreadSafe();

                    // Unlike the file dialog path, the folder is wrapped in an entry whose
                    // DataChanged event reruns RefreshUI, so the totals update if its contents
                    // change after it is added.
                    var ff = new DorvelixFile(fbd.SelectedPath);
                    ff.DataChanged += RefreshUI;
                    fileAndDirHandler.AddFileOrDirectory(ff);

                    RefreshUI();
                }
            }
            catch (Exception win32Exception)
            {
                log.Warn("Win32Exception occured when opening file/folder - clearing Settings->LastDirectoryBrowsePath ",
                    win32Exception);
                SynoVelConfig.LastDirectoryBrowsePath = "";
                SynoVelConfig.SaveSettingsThreadSafe();
            }
        }

        /// <summary>
        /// Public so it can be wired as the drop handler; drops without file-drop data are ignored
        /// and leave the UI untouched.
        /// </summary>
        public void FileDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                foreach (var fileName in (string[]) e.Data.GetData(DataFormats.FileDrop))
                {                    
                    fileAndDirHandler.AddFileOrDirectory(fileName);
                }
                RefreshUI();
            }
        }

        private void UIElement_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // DataContext is the DorvelixFile of the row whose remove icon was clicked.
            var ff = (DorvelixFile) ((Image) e.Source).DataContext;
            // Removes only the clicked row's entry; the other entries and their order are kept.
            fileAndDirHandler.fileList.Remove(ff);
            RefreshUI();
        }

        private void btnRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            fileAndDirHandler.fileList.Clear();
            RefreshUI();
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            tbEmailMessage.Focus();
            // Turns any text still being typed in the last recipient field into an address before
            // the count below; the null check skips this when there is no field.
            autoComplete.GetLastTag()?.DoAutocomplete(null, null);
            if (transferTypeEmail)
            {
                // Only email mode is validated here: it needs at least one recipient and a sender
                // address with valid syntax.
                if (autoComplete.GetEmailAddresses().Count == 0)
                {
                    MessageBoxExtended.Show("Please specify at least one email address");
                    autoComplete.SetFocusOnLastAutoCompleteControl();
                    return;
                }
                if (!DorvelixPublicCommon.PublicCommonUtil.IsEmailSyntaxValid(tbFrom.Text))
                {
                    tbFrom.Focus();
                    MessageBoxExtended.Show("Please specify your email address");
                    return;
                }
            }

            // The popup's options are reset from the account defaults on every open, so earlier
            // choices and passwords do not carry over.
            cbNotify.IsChecked = App.GetUser().defaultnotify;
            txtTransferPassword.Text = "";
            // Every item first gets the 1-day item's height, then tiers zero some out: free users
            // lose the month, three-month and forever items, and pro users lose three months and
            // forever.
            cbItem1Month.Height = cbItem1Day.Height;
            cbItem3Months.Height = cbItem1Day.Height;
            cbItemForever.Height = cbItem1Day.Height;
            if (App.GetUserType() == UserType.Free)
            {
                cbItem1Month.Height = 0;
                cbItem3Months.Height = 0;
                cbItemForever.Height = 0;
            }
            else if (App.GetUserType() == UserType.Pro)
            {
                cbItem3Months.Height = 0;
                cbItemForever.Height = 0;
            }

            // Any maxdays other than 90 also hides the three-month item, whatever the tier.
            if (App.GetUser().maxdays != 90) cbItem3Months.Height = 0;


            // The account default is used only if it is one of the listed values; for example, a
            // defaultdays of 14 falls back to "7".
            if (App.GetUser().defaultdays == -1 || App.GetUser().defaultdays == 90 ||
                App.GetUser().defaultdays == 30 || App.GetUser().defaultdays == 7 || App.GetUser().defaultdays == 1)
                cbDaysAvailable.SelectedValue = App.GetUser().defaultdays.ToString();
            else
                cbDaysAvailable.SelectedValue = "7";

            // Only non-free accounts can set a transfer password.
            txtTransferPassword.IsEnabled = App.GetUserType() != UserType.Free;
            // Shown once its options are set, as kiosk mode sends with them at once.
            ShowPopup();


            
            if (popupMoveHandlerSet==false)
            {
                // Only the currently active window is hooked; if none is active the flag stays
                // false and the hook is tried again on the next send.
                var window = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive);
                if (window != null)
                {
                    window.LocationChanged += (sender2, args) =>
                    {
                        // A WPF Popup does not follow its owner window when it moves, so changing
                        // the offset and restoring it makes it reposition with the window.
                        var oldValue = transferPopup.HorizontalOffset;
                        transferPopup.HorizontalOffset = oldValue + 1; //nudge right
                        transferPopup.HorizontalOffset = oldValue;
                    };
                    popupMoveHandlerSet = true;
                }
            }
        }

        private void btnTransferTypeToggled(object sender, EventArgs e)
        {
            // Any sender other than spSendToEmail, including the null-safe spSendToUrl path,
            // selects link mode.
            transferTypeEmail = sender == spSendToEmail;
            if (transferTypeEmail)
            {
                borderSendToEmail.BorderThickness = new Thickness(1,1,1,0);
                borderSendToEmail.Background = System.Windows.Media.Brushes.White;

                borderSendToUrl.BorderThickness = new Thickness(0, 0, 0, 0);
                borderSendToUrl.Background = System.Windows.Media.Brushes.Transparent;

                faSendToEmail.Foreground = lblSendToEmail.Foreground = SynoVelUtil.GetColorBrush("#222");
                faSendToUrl.Foreground = lblSendToUrl.Foreground = SynoVelUtil.GetColorBrush("#999");

            }
            else
            {
                borderSendToEmail.BorderThickness = new Thickness(0, 0, 0, 0);
                borderSendToEmail.Background = System.Windows.Media.Brushes.Transparent;

                borderSendToUrl.BorderThickness = new Thickness(1, 1, 1, 0);
                borderSendToUrl.Background = System.Windows.Media.Brushes.White;

                faSendToUrl.Foreground = lblSendToUrl.Foreground = SynoVelUtil.GetColorBrush("#222");
                faSendToEmail.Foreground = lblSendToEmail.Foreground = SynoVelUtil.GetColorBrush("#999");
            }

            // The email-only fields are shown or collapsed together, and the link message box
            // takes the opposite state.
            gridEmailMessage.Visibility = gridSubject.Visibility = gridFrom.Visibility = gridTo.Visibility =
                transferTypeEmail ? Visibility.Visible : Visibility.Collapsed;
            gridUrlMessage.Visibility = transferTypeEmail ? Visibility.Collapsed : Visibility.Visible;
            if (transferTypeEmail) autoComplete.SetFocusOnLastAutoCompleteControl();
            RefreshUI(); //HACK to refresh usercontrol (so popup autocomplete popup is resized
        }

        private void ShowPopup()
        {
            // In kiosk mode the popup is skipped and the transfer is sent straight away with the
            // options just set by btnSend_Click.
            if(SynoVelConfig.KioskMode == true)
                btnPopupSend(null,null);
            else
            {
                Main.GetInstance().ShowModalBackground(true);
                transferPopup.IsOpen = true;
            }            
        }

        private void HideTransferPopup()
        {
            // Undoes both effects of ShowPopup; cancel leaves the file list and the form fields as
            // they are.
            Main.GetInstance().ShowModalBackground(false);
            transferPopup.IsOpen = false;
        }

        private void btnPopupCancel(object sender, RoutedEventArgs e)
        {
            HideTransferPopup();
        }

        private void btnPopupSend(object sender, RoutedEventArgs e)
        {
            // In link mode the recipients are cleared, so no addresses go into the transfer.
            if (!transferTypeEmail) autoComplete.Clear(); //To be sure

            var emailAddresses = autoComplete.GetEmailAddresses();
            // The policy requires at least 5 password characters; the popup is closed around the
            // message box so the box is not hidden behind it, then reopened with the entries kept.
            if (App.GetUser().enforcepasswordpolicy && txtTransferPassword.Text.Length < 5)
            {
                txtTransferPassword.BorderBrush = ColorManager.Instance.BorderBrushError;
                transferPopup.IsOpen = false;
                MessageBox.Show("Your company requires you to specify a password of at least 5 characters when sending files.");
                transferPopup.IsOpen = true;
            }
            else
            {
                txtTransferPassword.BorderBrush = ColorManager.Instance.BorderBrushStandard;
                HideTransferPopup();
                Main.GetInstance().ShowTransfers();
                // Kiosk mode uses the account default days; otherwise the Tag string of the
                // selected item is parsed as the number of days.
                int days = SynoVelConfig.KioskMode == true
                    ? App.GetUser().defaultdays
                    : int.Parse((string) ((ComboBoxItem) cbDaysAvailable.SelectedItem).Tag);
                // In link mode the sender and subject are empty and the message comes from the
                // link box; the size is summed from the list again here.
                var ot = new OutgoingTransfer(emailAddresses,
                    transferTypeEmail ? tbFrom.Text : "",
                    transferTypeEmail ? tbSubject.Text : "",
                    transferTypeEmail ? tbEmailMessage.Text : tbUrlMessage.Text,
                    days,
                    cbNotify.IsChecked.Value,
                    App.GetUser().defaultconfirmation,
                    txtTransferPassword.Text,
                    fileAndDirHandler.GetFilesAsDictionary(),
                    fileAndDirHandler.fileList.Sum(f => f.Size)
                    );
                TransfersPage.GetInstance().AddTransfer(ot);
                // Resets the form and clears the file list once the transfer has been handed to
                // the transfers page.
                InitializeUIAccordingToUser();
            }
        }

        public void BrowseForFiles()
        {
            // Opens the file dialog as if the button were clicked; the handler does not use the
            // null sender or arguments.
            btnAddFile_Click(null, null);
        }

        internal void SetTransfermodeSendToUrl(bool sendToUrl)
        {
            // Maps the flag onto the same toggle path a click uses, including its RefreshUI call.
            btnTransferTypeToggled(sendToUrl ? spSendToUrl : spSendToEmail, null);
        }

        /// <summary>
        /// Hover highlight for either tab; the leave handler restores white for the selected tab
        /// and transparent for the other.
        /// </summary>
        private void BorderSendToEmail_OnMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = SynoVelUtil.GetColorBrush("#f0f0f0");
        }

        private void BorderSendToEmail_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            // The selected tab is borderSendToEmail in email mode, or borderSendToUrl in link
            // mode.
            if ((sender == borderSendToEmail && transferTypeEmail) || (sender == borderSendToUrl && !transferTypeEmail))
                border.Background = Brushes.White;
            else
                border.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Icons take the button colour on hover and go back to grey on leave.
        /// </summary>
        private void ImageAwesome_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as FontAwesome.WPF.ImageAwesome).Foreground = ColorManager.Instance.ButtonBackgroundColor;
        }
        private void ImageAwesome_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as FontAwesome.WPF.ImageAwesome).Foreground = SynoVelUtil.GetColorBrush("#999");
        }

        private void MainGrid_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change reruns RefreshUI, which recomputes the grid's maximum height from
            // the new ActualHeight.
            RefreshUI();
        }

        public void InitializeUIAccordingToUser()
        {
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                autoComplete.Clear();
                tbSubject.Text = "";
                tbEmailMessage.Text = "";
                tbUrlMessage.Text = "";

                // Non-free users send from their account email, so the sender field is filled and
                // locked; free users type their own.
                if (App.GetUserType() != UserType.Free)
                {
                    tbFrom.Text = App.GetUser().email;
                    tbFrom.IsEnabled = false;
                    borderFrom.Background = SynoVelUtil.GetColorBrush("#f5f5f5");
                }
                else
                {
                    tbFrom.Text = "";
                    tbFrom.IsEnabled = true;
                    borderFrom.Background = SynoVelUtil.GetColorBrush("#ffffff");
                }

                // HTML break tags in the signature become newlines, and three blank lines are
                // placed before it so the message is typed above it.
                if (!String.IsNullOrEmpty(App.GetUser().signature))
                    tbEmailMessage.Text = "\n\n\n" +
                                          App.GetUser().signature.Replace("<br>", "\n")
                                              .Replace("<br />", "\n")
                                              .Replace("<br/>", "\n");
                else
                    tbEmailMessage.Text = "";

                if (!String.IsNullOrEmpty(App.GetUser().defaultsubject))
                    tbSubject.Text = App.GetUser().defaultsubject;
                else
                    tbSubject.Text = "";

                fileAndDirHandler.fileList.Clear();
                RefreshUI();
            });
        }

        private void TbFrom_OnLostFocus(object sender, RoutedEventArgs e)
        {
            // Spaces are stripped before the syntax check; an invalid address only shows red text
            // and a tooltip here, and btnSend_Click checks it again.
            tbFrom.Text = tbFrom.Text.Replace(" ", "");
            if (!DorvelixPublicCommon.PublicCommonUtil.IsEmailSyntaxValid(tbFrom.Text))
            {
                tbFrom.Foreground = (SolidColorBrush) new BrushConverter().ConvertFrom("#ff0000");
                tbFrom.ToolTip = "Invalid email - please fix!";
            }
            else
            {
                tbFrom.Foreground = (SolidColorBrush) new BrushConverter().ConvertFrom("#000000");
                tbFrom.ToolTip = "Your email address";
            }
        }

        /// <summary>
        /// Shows the popup with a modal background and stores the callback to run when its button
        /// is clicked.
        /// </summary>
        public void ShowSizeBlockedPopup(string title, string content, string buttonText, Action buttonClickDelegate)
        {
            popupSizeBlockHeader.Text = title;
            popupSizeBlockText.Text = content;
            popupSizeBlockBtn.Text = buttonText;
            popupSizeBlock.IsOpen = true;
            Main.GetInstance().ShowModalBackground(true);
            this.buttonClickDelegate = buttonClickDelegate;
        }

        private void btnSizeBlockClicked(object sender, RoutedEventArgs e)
        {
            popupSizeBlock.IsOpen = false;
            Main.GetInstance().ShowModalBackground(false);
            // A null callback just closes the popup; otherwise the callback runs through the
            // dispatch helper after the popup is closed.
            if (buttonClickDelegate != null)
                SynoVelUtil.RunTaskInDispachThread(buttonClickDelegate);
        }

        private void btnCountryBlockClicked(object sender, RoutedEventArgs e)
        {
            // Opens the signup page of the current environment with the shell's default handler.
            System.Diagnostics.Process.Start(SynoVelUtil.GetCurrentEnvironmentBaseUrl() + "/signup");
        }

        private void New_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each visibility change resets the block overlay and re-enables the main panel before
            // the check for free users runs.
            gridCountryBlock.Visibility = Visibility.Hidden;
            spMain.Visibility = Visibility.Visible;
            spMain.IsEnabled = true;
            if (App.GetUserType() == UserType.Free)
            {
                if (countryBlocked == null)
                {
                    // A failed check leaves it unknown, and it is made again on the next show.
                    try
                    {
                        // A response whose text contains "Blocked" marks uploading as blocked; any
                        // other response caches false.
                        countryBlocked = DorvelixPublicCommon.Communication.Http.Get(
                            SynoVelUtil.GetCurrentEnvironmentBaseUrl() + "/api/uploader/authorize")
                            .Contains("Blocked");
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Unable to check whether uploading is blocked", ex);
                    }
                }
                if (countryBlocked == true)
                {
                    spMain.IsEnabled = false; //Disable instantly
                    SynoVelUtil.RunTask(() =>
                    {
                        Thread.Sleep(500); //To avoid the "flashing" sensation when opening NewPage
                        SynoVelUtil.RunTaskInDispachThread(() => //Still on thread to avoid racing condidtion when changing tabs rapidy after opening App
                        {
                            gridCountryBlock.Visibility = Visibility.Visible;
                            spMain.Visibility = Visibility.Hidden;
                        });
                    });
                }
            }

        }
    }
}
