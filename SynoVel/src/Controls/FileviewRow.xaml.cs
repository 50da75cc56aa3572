/*
 * Displays one file as a list row with preview, name, size and an optional md5, and when editable
 * lets the user rename or delete it through the transfer API. Renaming swaps the read-only name
 * for an edit box, updates the row locally, calls the API inside SynoVelUtil.RunTask and then
 * restores the read-only view on the dispatcher before raising FileRenamed. Deleting asks for
 * confirmation, then raises FileDeleted. Resizing recomputes how wide the name may grow.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SynoVel.Config;
using SynoVel.Util;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Connector;

namespace SynoVel.Controls {
    public partial class FileviewRow : UserControl {
        public DorvelixPublicCommon.Api.Dto.Entities.File file;
        /// <summary>
        /// Baseline name for RenameFile: equal text means nothing changed, and while it is still
        /// null any text counts as a change.
        /// </summary>
        private string tmpTextWhenFocusWasGained;
        public bool Editable;

        public event RoutedEventHandler FileRenamed;
        public event RoutedEventHandler FileDeleted;

        public FileviewRow(DorvelixPublicCommon.Api.Dto.Entities.File _file, bool _editable = true) {
            InitializeComponent();
            file = _file;
            Editable = _editable;

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(file.mediumpreview, UriKind.Absolute);
            bitmap.EndInit();
            imgPreview.Source = bitmap;
            imgPreview.ToolTip = file.filetypedescription;
            tbFilename.Text = file.filename;
            tbFilenameEditable.Text = file.filename;
            tbFilename.ToolTip = file.filename;

            tbSize.Text = PublicCommonUtil.BytesToString(file.filesize);
            if (!string.IsNullOrEmpty(file.md5)) {
                tbMd5.Text = "md5: " + file.md5;
            }
            else {
                tbMd5.Visibility = Visibility.Collapsed;
            }

            // Read-only rows hide the rename and delete icons and give the size label a right
            // margin instead.
            if (!_editable) {
                faPencil.Visibility = Visibility.Collapsed;
                faTrash.Visibility = Visibility.Collapsed;

                tbSize.Margin = new Thickness(0, 0, 5, 0);
            }
        }

        private void TbFilename_OnMouseUp(object sender, MouseButtonEventArgs e) {
            // Appending with & presumes downloadurl already carries a query string.
            Process.Start(file.downloadurl + "&skipreg=true&skipcheck=true");
        }

        private void RenameFile(object sender, RoutedEventArgs e) {
            // Reached from both Enter and lost focus, so this comparison keeps an unchanged name
            // from reaching the API.
            if (tmpTextWhenFocusWasGained != tbFilenameEditable.Text) {
                var newFilename = tbFilenameEditable.Text;

                file.filename = newFilename; // remember new user filename
                tmpTextWhenFocusWasGained = newFilename;
                faSpinner.Visibility = Visibility.Visible;
                // The label and file.filename take the new name before the API call is made.
                tbFilename.Text = newFilename;

                SynoVelUtil.RunTask(() => {
                    try {
                        ApiTransferFileRename.Invoke(SynoVelConfig.LoginToken, file.fileid, newFilename, false, PublicCommonConst.DorvelixEnvironment.PROD);
                    }
                    catch (Exception ex) {
                        // Errors go first to the login-token handler, then to a message box
                        // marshalled onto the dispatcher.
                        SynoVelUtil.HandleInvalidLoginTokenException(ex);
                        SynoVelUtil.RunTaskInDispachThread(() => {
                            MessageBoxExtended.Show(ex.Message);
                        });
                    }

                    // Runs after the try/catch whether or not the rename threw, so the spinner is
                    // hidden, the read-only label returns and FileRenamed is raised; e is null
                    // here when the rename came from Enter.
                    SynoVelUtil.RunTaskInDispachThread(() => {
                        faSpinner.Visibility = Visibility.Collapsed;
                        tbFilename.Visibility = Visibility.Visible;
                        tbFilenameEditable.Visibility = Visibility.Hidden;
                        FileRenamed?.Invoke(this, e);
                    });
                });
            }
            else {
                // No change: just leave edit mode without any API call.
                tbFilename.Visibility = Visibility.Visible;
                tbFilenameEditable.Visibility = Visibility.Hidden;
            }
        }

        private void TbFilename_OnGotFocus(object sender, RoutedEventArgs e) {
            tmpTextWhenFocusWasGained = tbFilename.Text;
        }

        private void EditFilename(object sender, MouseButtonEventArgs e) {
            tbFilename.Visibility = Visibility.Hidden;
            tbFilenameEditable.Visibility = Visibility.Visible;
            tbFilenameEditable.Focus();
            // Puts the caret at the length of the displayed name, which is the end of the text
            // when both boxes hold the same name.
            tbFilenameEditable.CaretIndex = tbFilename.Text.Length;
        }

        private void DeleteFile(object sender, MouseButtonEventArgs e) {
            var dr = MessageBoxExtended.Show(Window.GetWindow(this), "Delete " + tbFilename.Text + " ?", "SynoVel", MessageBoxButton.YesNo);
            if (dr == MessageBoxResult.Yes) {
                SynoVelUtil.RunTask(() => {
                    try {
                        ApiTransferFileDelete.Invoke(SynoVelConfig.LoginToken, file.fileid, false, PublicCommonConst.DorvelixEnvironment.PROD);
                    }
                    catch (Exception ex) {
                        SynoVelUtil.HandleInvalidLoginTokenException(ex);
                        MessageBox.Show("Unable to delete file " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });

                // Raised after handing the delete to RunTask; nothing here checks whether the API
                // call succeeded.
                FileDeleted?.Invoke(this, e);
            }
        }

        private void TbFilenameEditable_OnKeyUp(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                // Enter triggers the rename directly with null event args, and losing focus
                // afterwards calls it again; that second call finds the text equal to the baseline
                // that RenameFile refreshed.
                RenameFile(sender, null);
            }
        }

        private void FileviewRow_OnSizeChanged(object sender, SizeChangedEventArgs e) {
            // The empty catch absorbs any error from setting MaxWidth, such as a negative width
            // when the row is narrower than the size label plus the margins.
            try {
                // Example: a 400px row with a 60px size label gives 400 - 60 - 45 = 295px, or
                // 240px when editable.
                tbFilename.MaxWidth = (this.ActualWidth - tbSize.ActualWidth) - 45;
                    // 45px = fixed margin bewteen various components
                if (Editable) {
                    tbFilename.MaxWidth = tbFilename.MaxWidth - 55; // space for pencil and trash icons
                }
            }
            catch (Exception) {
            }
        }
    }
}
