/*
 * Displays one transfer as a row in a sent or received list. The constructor stores the transfer
 * and its direction, fills every label through PopulateFields, and caches a comma-joined recipient
 * string. Setting TransferStatus calls SetCorrectIcon, which uses SetVisibleIcon to leave one of
 * five status icons showing. GetTransfer can refetch the transfer through ApiTransferGet while
 * keeping the local icon colour, letter and password, then repopulates the row. Mouse enter and
 * leave, together with SetSelected, switch the background and side stripe using static brushes
 * shared by every row.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SynoVel.Config;
using SynoVel.Util;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Connector;
using FontAwesome.WPF;

namespace SynoVel.Controls
{
    public partial class TransferMenuItem
    {
        #region Fields
        /// <summary>
        /// These brushes are static, so every row shares the same instances.
        /// </summary>
        public static Brush SelectedBackgroundColor = SynoVelUtil.GetColorBrush("#f5f5f5");
        public static Brush HoverColor = SynoVelUtil.GetColorBrush("#fafafa");
        public static Brush BackgroundColor = SynoVelUtil.GetColorBrush("#fff");
        private TransferType transferType = TransferType.Outgoing;
        public DorvelixPublicCommon.Api.Dto.Entities.Transfer transfer;
        /// <summary>
        /// This is set true after the first server fetch, and later GetTransfer calls skip the
        /// fetch unless forced.
        /// </summary>
        public bool detailsRetrieved;
        public bool Selected;
        /// <summary>
        /// This is joined once in the constructor from the initial transfer. It is not rebuilt when
        /// GetTransfer replaces the transfer.
        /// </summary>
        string Recipients;
        private ReceivedTransferStatus _transferStatus;
        #endregion

        public enum ReceivedTransferStatus
        {
            Idle, Downloading, Complete, Cancelled, WaitingToBeDownloaded
        }

        #region Constructors

        public ColorManager ColorManager => ColorManager.Instance;

        public TransferMenuItem(DorvelixPublicCommon.Api.Dto.Entities.Transfer t, TransferType _transferType = TransferType.Outgoing)
        {
            InitializeComponent();
            transferType = _transferType;
            transfer = t;
            PopulateFields();
            this.Recipients = string.Join(",", t.to);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Each call hides the progress bar, then maps the status to an icon. Complete falls
        /// through to the check icon. Downloading also clears the tooltip on iconCancelled.
        /// </summary>
        public void SetCorrectIcon()
        {
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                miniProgressbar.Visibility = Visibility.Hidden;
                if (TransferStatus == ReceivedTransferStatus.Idle)
                {
                    SetVisibleIcon(iconCircle);
                }
                else if (TransferStatus == ReceivedTransferStatus.Downloading)
                {
                    SetVisibleIcon(iconSpinnerDownloading);
                    iconCancelled.ToolTip = "";
                }
                else if (TransferStatus == ReceivedTransferStatus.Cancelled)
                {
                    SetVisibleIcon(iconCancelled);
                } else if (TransferStatus == ReceivedTransferStatus.WaitingToBeDownloaded)
                {
                    SetVisibleIcon(iconHourGlass);
                }
                else
                {
                    SetVisibleIcon(iconCheckComplete);
                }
            });
        }

        /// <summary>
        /// This touches WPF controls directly rather than through the dispatch helper, so callers
        /// must already be on the UI thread. The bar stays visible until the next SetCorrectIcon
        /// hides it.
        /// </summary>
        public void SetProgressBarProgress(double progress)
        {
            miniProgressbar.Visibility = Visibility.Visible;
            miniProgressbar.Value = progress;
        }

        public ReceivedTransferStatus TransferStatus
        {
            get
            {
                return _transferStatus;
            }
            set
            {
                // An unchanged value returns early, so the icon refresh, and the progress-bar
                // hiding that comes with it, runs only on a real change.
                if (_transferStatus == value)
                {
                    return;
                }

                _transferStatus = value;
                SetCorrectIcon();
            }
        }

        /// <summary>
        /// Every icon is hidden first, so only the requested one remains visible.
        /// </summary>
        void SetVisibleIcon(ImageAwesome ia)
        {
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                iconCheckComplete.Visibility = Visibility.Hidden;
                iconCircle.Visibility = Visibility.Hidden;
                iconHourGlass.Visibility = Visibility.Hidden;
                iconSpinnerDownloading.Visibility = Visibility.Hidden;
                iconCancelled.Visibility = Visibility.Hidden;
                ia.Visibility = Visibility.Visible;
            });
        }

        public DorvelixPublicCommon.Api.Dto.Entities.Transfer GetTransfer(bool includeDetailsFromServer = false, bool forceRefreshFromServerEvenIfDetailsAreAlreadyRetrieved = false, string password = null)
        {
            // A fetch happens only when details are requested and either none were fetched yet or
            // a refresh is forced. For example, a second call with (true, false) skips the server
            // and returns the cached transfer.
            if (includeDetailsFromServer && (!detailsRetrieved || forceRefreshFromServerEvenIfDetailsAreAlreadyRetrieved))
            {
                // The fetched object replaces transfer entirely, so these display values and the
                // stored password are captured first and restored afterward.
                string color = transfer.iconcolor;
                string letter = transfer.iconletter;
                var _password = transfer.password;

                // The server argument is "/sent" for outgoing rows and null otherwise. The
                // password sent is the method argument, not the stored one.
                transfer = ApiTransferGet.Invoke(
                   transferid: transfer.id,
                   transferkey: null,
                   password: password,
                   token: SynoVelConfig.LoginToken,
                   includeDetails: false,
                   hostComponent: SynoVelUtil.GetCurrentEnvironment(),
                   server: transferType == TransferType.Outgoing ? "/sent" : null).transfer;

                transfer.iconcolor = color;
                transfer.iconletter = letter;
                // The previous password is restored only if it was non-empty, otherwise whatever
                // the server returned stays.
                if (!String.IsNullOrEmpty(_password))
                {
                    transfer.password = _password;
                }

                detailsRetrieved = true;
                PopulateFields();
            }

            // A non-empty argument overrides the stored password even when no fetch happened.
            if (!String.IsNullOrEmpty(password))
            {
                transfer.password = password;
            }

            return transfer;
        }

        public string GetRecipients()
        {
            return this.Recipients;
        }

        public void PopulateFields()
        {
            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                borderEmailColor.Background = SynoVelUtil.GetColorBrush(transfer.iconcolor);
                lblEmailLetter.Content = transfer.iconletter;
                // A "?" letter swaps the letter for a link icon. Other letters leave the current
                // visibility unchanged.
                if (transfer.iconletter == "?")
                {
                    lblEmailLetter.Visibility = Visibility.Hidden;
                    iconLink.Visibility = Visibility.Visible;
                }

                // Outgoing rows show the recipients, or the URL when there are none. They shift
                // the three labels to a left margin of 49 and hide the inbox status icons.
                // Incoming rows show the sender instead.
                if (transferType == TransferType.Outgoing)
                {
                    if (transfer.to.Any())
                    {
                        String recipients = string.Join(",", transfer.to);
                        lblEmail.Text = recipients;
                        lblEmail.ToolTip = "To: " + recipients;
                    }
                    else
                    {
                        lblEmail.Text = transfer.url;
                    }
                    lblEmail.Margin = new Thickness(49, lblEmail.Margin.Top, lblEmail.Margin.Right, lblEmail.Margin.Bottom);
                    lblUrl.Margin = new Thickness(49, lblUrl.Margin.Top, lblUrl.Margin.Right, lblUrl.Margin.Bottom);
                    lblSubject.Margin = new Thickness(49, lblSubject.Margin.Top, lblSubject.Margin.Right, lblSubject.Margin.Bottom);
                    spInboxStatusIcons.Visibility = Visibility.Hidden;
                }
                else
                {
                    lblEmail.Text = transfer.from;
                }

                // The subject falls back to the message. The tooltip keeps the full text, while
                // the label turns each \r\n, \r or \n into a space and trims, so "Hi\r\nthere"
                // shows as "Hi there".
                lblSubject.Text = null;
                if (!String.IsNullOrEmpty(transfer.subject))
                {
                    lblSubject.Text = transfer.subject;
                }
                else
                {
                    if (!String.IsNullOrEmpty(transfer.message))
                    {
                        lblSubject.Text = transfer.message;
                    }
                }
                lblSubject.ToolTip = lblSubject.Text;

                lblSubject.Text = Regex.Replace(lblSubject.Text, @"\r\n?|\n", " ");
                lblSubject.Text = lblSubject.Text.Trim();

                // size must have a value, because .Value on an empty nullable throws
                // InvalidOperationException.
                lblSize.Text = PublicCommonUtil.BytesToString(transfer.size.Value);
                lblSize.ToolTip = "The total filesize is " + PublicCommonUtil.BytesToString(transfer.size.Value);
                // The label shows a short day-and-month form, and the tooltip holds the full date
                // and time.
                lblDate.Text = SynoVelUtil.ToDateTime(transfer.sentdate).ToString("d MMM");
                lblDate.ToolTip = SynoVelUtil.ToDateTime(transfer.sentdate).ToString();
                lblFiles.Content = transfer.numberoffiles;
                if (transfer.numberoffiles == 1)
                {
                    lblFiles.ToolTip = "This transfer contains one file";
                }
                else
                {
                    lblFiles.ToolTip = $"This transfer contains {transfer.numberoffiles} files";
                }

                // Both download icons are hidden first. Zero downloads shows the gray icon, one
                // shows green with a singular tooltip, and more shows green with the count.
                iconCheckDownloadedGray.Visibility = Visibility.Hidden;
                iconCheckDownloadedGreen.Visibility = Visibility.Hidden;
                if (transfer.numberofdownloads == 0)
                {
                    iconCheckDownloadedGray.Visibility = Visibility.Visible;
                    iconCheckDownloadedGray.ToolTip = "This transfer has NOT been downloaded yet";
                }
                else if (transfer.numberofdownloads == 1)
                {
                    iconCheckDownloadedGreen.ToolTip = "This transfer has been downloaded one time";
                    iconCheckDownloadedGreen.Visibility = Visibility.Visible;
                }
                else
                {
                    iconCheckDownloadedGreen.Visibility = Visibility.Visible;
                    iconCheckDownloadedGreen.ToolTip = $"This transfer has been downloaded {transfer.numberofdownloads} times";
                }

                // Expired rows are greyed out, and this replaces the "To:" tooltip set earlier on
                // lblEmail.
                if (transfer.isexpired)
                {
                    lblEmail.FontWeight = FontWeights.Normal;
                    lblEmail.Foreground = SynoVelUtil.GetColorBrush("#999");
                    lblEmail.ToolTip = "This transfer has expired - files are no longer accessible";
                }

                SetCorrectIcon();
                // Collapsed removes the permanent icon from layout, unlike the Hidden used for the
                // other icons.
                iconPermanent.Visibility = transfer.permanent ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void SentTransfer_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover always applies the hover colour and stripe. Leaving restores the look
            // according to Selected.
            Background = HoverColor;
            gridSideColor.Visibility = Visibility.Visible;
        }

        private void SentTransfer_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (Selected == false)
            {
                Background = BackgroundColor;
                gridSideColor.Visibility = Visibility.Collapsed;
            }
            else
            {
                Background = SelectedBackgroundColor;
            }
        }

        /// <summary>
        /// This stores the flag so that a later mouse leave keeps the selected background and
        /// stripe.
        /// </summary>
        internal void SetSelected(bool selected)
        {
            Selected = selected;
            if (Selected)
            {
                Background = SelectedBackgroundColor;
                gridSideColor.Visibility = Visibility.Visible;
            }
            else
            {
                Background = BackgroundColor;
                gridSideColor.Visibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
}
