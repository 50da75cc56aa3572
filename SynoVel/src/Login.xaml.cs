/*
 * Runs the sign-in window for two flows: email and password (with a password-reset mode in the
 * same form), and Azure AD. Both flows store the returned login token in SynoVelConfig, save the
 * settings, then on the UI thread clear the cache, reload user data, rebuild the main window's UI
 * and close this window. Server calls run off the UI thread, and all control changes after them
 * are marshalled back through RunTaskInDispachThread. Whether the password box is visible decides
 * whether the main button logs in or requests a reset.
 */
using SynoVel.Config;
using SynoVel.Util;
using log4net;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using DorvelixPublicCommon;
using DorvelixPublicCommon.Api;
using DorvelixPublicCommon.Connector;
using Microsoft.Identity.Client;
using Application = System.Windows.Application;

using DorvelixPublicCommon.Api.Dto.ResponseObjects;

namespace SynoVel
{
    public partial class Login
    {
        /// <summary>
        /// The logger is named after the declaring type, so log entries show this class as their
        /// source.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used only by the Azure AD flow, for the SSO login call and for fetching the user with
        /// the returned token.
        /// </summary>
        private readonly Authenticator auth = new Authenticator();

        public Login()
        {
            InitializeComponent();

            InitializeLoginWindow();

            SynoVelUtil.CenterWindowOnScreen(this);

            txtEmail.Focus();

            Title = SynoVelConfig.GetProgramNameAndVersion();
            pbWaiting.Visibility = Visibility.Hidden;
        }

        private void InitializeLoginWindow()
        {
            // Puts the form in login mode. The collapsed reset-cancel button and the visible
            // password box are what btnLogin_Click checks to choose the login branch.
            btnLogin.Text = "Login";
            btnCancelPasswordReset.Visibility = Visibility.Collapsed;
            txtPassword.Visibility = Visibility.Visible;
            pbWaiting.Visibility = Visibility.Collapsed;
        }

        private void Label_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Switches to reset mode: collapsing the password box makes txtPassword.IsVisible
            // false, so the next btnLogin_Click sends a reset request instead of logging in.
            txtPassword.Visibility = Visibility.Collapsed;
            btnCancelPasswordReset.Visibility = Visibility.Visible;
            btnLogin.Text = "Reset Password";
            txtEmail.Focus();
        }

        private void EnableInput()
        {
            // Turns all six input controls back on in one step; DisableInput below turns the same
            // six off.
            btnCancelPasswordReset.IsEnabled = true;
            btnLogin.IsEnabled = true;
            txtEmail.IsEnabled = true;
            txtPassword.IsEnabled = true;
            lblForgotPwd.IsEnabled = true;
            lblNeedAnAccount.IsEnabled = true;
        }
        private void DisableInput()
        {
            btnCancelPasswordReset.IsEnabled = false;
            btnLogin.IsEnabled = false;
            txtEmail.IsEnabled = false;
            txtPassword.IsEnabled = false;
            lblForgotPwd.IsEnabled = false;
            lblNeedAnAccount.IsEnabled = false;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            var email = txtEmail.Text;

            //Reset mail field background
            if (string.IsNullOrEmpty(email) || !PublicCommonUtil.IsEmailSyntaxValid(email))
            {
                borderEmail.BorderBrush = ColorManager.Instance.BorderBrushError;
                return;
            }
            
            // Clears any earlier error border once the address passes the check.
            SynoVelUtil.RunTaskInDispachThread(() => borderEmail.BorderBrush = ColorManager.Instance.BorderBrushStandard);

            // Branch choice: a visible password box means login mode, a collapsed one means reset
            // mode.
            if (txtPassword.IsVisible)
            {
                // if password field is visible then do login
                var password = txtPassword.Password;

                if (string.IsNullOrEmpty(password))
                {
                    // An empty password stops here and nothing is sent to the server.
                    borderPassword.BorderBrush = ColorManager.Instance.BorderBrushError;
                    return;
                }
                else
                {
                    borderPassword.BorderBrush = ColorManager.Instance.BorderBrushStandard;
                }

                // Only the two text fields are disabled here. The buttons stay enabled, and the
                // finally block below re-enables the fields whether the call succeeds or fails.
                pbWaiting.Visibility = Visibility.Visible;
                txtEmail.IsEnabled = false;
                txtPassword.IsEnabled = false;

                SynoVelUtil.RunTask(() =>
                {
                    try
                    {
                        // Only the logintoken field of the response is kept. It is written to
                        // config and saved before any UI work, so the data loaded next is fetched
                        // under the new login.
                        SynoVelConfig.LoginToken = ApiAuthenticationLogin.Invoke(email, password, false, PublicCommonConst.Sources.Desktop, SynoVelUtil.GetCurrentEnvironment()).logintoken;
                     
                        SynoVelConfig.SaveSettingsThreadSafe();

                        // Runs back on the UI thread because it touches the application cache, the
                        // main window and this window.
                        SynoVelUtil.RunTaskInDispachThread(() =>
                        {
                            App.ClearCache();
                            App.LoadUserContactsAndCompanyFromServerInParalell();

                            Main.GetInstance().InitializeUIAccordingToUser();
                            Close();
                        });
                    }
                    catch (DorvelixApiException ex)
                    {
                        // Runs for every API exception before the status is examined, including
                        // the statuses the switch handles itself.
                        SynoVelUtil.HandleInvalidLoginTokenException(ex);

                        switch (ex.Status)
                        {
                            // Wrong credentials: the password border turns red and focus moves
                            // there for another try.
                            case DorvelixApiStatusCodes.InvalidLogin:
                                SynoVelUtil.RunTaskInDispachThread(() =>
                                {
                                    borderPassword.BorderBrush = ColorManager.Instance.BorderBrushError;
                                    txtPassword.Focus();
                                });
                                break;
                            case DorvelixApiStatusCodes.CaptchaRequired:
                                SynoVelUtil.RunTaskInDispachThread(() =>
                                {
                                    MessageBox.Show(@"You need to log in using www.dorvelix.example in order to verify that you are a human." + "\n\nClick OK to proceed", @"Login error - CAPTCHA required", MessageBoxButton.OK, MessageBoxImage.Error);

                                    Process browser = new Process();
                                    // Shell execution lets the operating system open the address
                                    // with its default handler.
                                    browser.StartInfo.UseShellExecute = true;
                                    browser.StartInfo.FileName = "https://www.dorvelix.example/login" ;
                                    browser.Start();
                                });
                                break;
                            default:
                                // Any other API status is rethrown. The sibling catch below does
                                // not see it, so it leaves the task after the finally block has
                                // restored the inputs.
                                throw;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Non-API exceptions are logged and shown; the window stays open with
                        // input restored.
                        log.Error(@"Unhandled exception: ", ex);
                        // The message box is shown from the worker thread and carries the raw
                        // exception text.
                        MessageBoxExtended.Show(@"Login failed: " + ex.Message);
                    }
                    finally
                    {
                        SynoVelUtil.RunTaskInDispachThread(() =>
                        {
                            //Done
                            pbWaiting.Visibility = Visibility.Collapsed;
                            btnCancelPasswordReset.IsEnabled = true;
                            btnLogin.IsEnabled = true;
                            txtEmail.IsEnabled = true;
                            txtPassword.IsEnabled = true;
                        });
                    }
                });
            }
            else
            {
                //else reset the password and show the passwordfield again
                btnCancelPasswordReset.IsEnabled = false;
                btnLogin.IsEnabled = false;

                pbWaiting.Visibility = Visibility.Visible;

                // Reset request runs off the UI thread; afterwards the buttons are re-enabled and
                // the window returns to login mode.
                SynoVelUtil.RunTask(() =>
                {
                    try
                    {
                        // There is no catch here. A failure still runs the finally block, which
                        // returns the form to login mode, and then leaves the task.
                        ApiUserResetPassword.Invoke(email, false, SynoVelUtil.GetCurrentEnvironment());
                    }
                    finally
                    {
                        SynoVelUtil.RunTaskInDispachThread(() =>
                        {
                            // Makes the password box visible again, so the next click is a login
                            // attempt.
                            InitializeLoginWindow();
                            btnCancelPasswordReset.IsEnabled = true;
                            btnLogin.IsEnabled = true;
                        });
                    }
                });
            }
        }

        private void btnCancelPasswordReset_Click(object sender, RoutedEventArgs e)
        {
            // Leaves reset mode without sending anything.
            InitializeLoginWindow();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
        }

        private void txtPassword_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the password box runs the same handler as the button. The null sender
                // and arguments are fine because btnLogin_Click reads neither.
                SynoVelUtil.RunTaskInDispachThread(() => btnLogin_Click(null, null));
            }
        }

        private void LblNeedAnAccount_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the sign-up page with the system's default handler.
            Process.Start("https://www.dorvelix.example/pro/signup");
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Turns off the main window's modal background when this window closes.
            Main.GetInstance().ShowModalBackground(false);
        }

        private async void lblGoogleWorkspace_Login(object sender, MouseButtonEventArgs e)
        {       
        }
      
        /// <summary>
        /// Azure AD sign-in. The window is hidden during interactive authentication and shown again
        /// on every failure path.
        /// </summary>
        private async void LblAzureAD_OnMouseUpblLoginWithAzure(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The window is hidden while still on the UI thread, before the await. After
                // ConfigureAwait(false) the rest may run on a pool thread, which is why later
                // visibility changes go through the dispatcher.
                Visibility = Visibility.Hidden;
                AuthenticationResult result = await AzureAuthenticator.Authenticate().ConfigureAwait(false);

                // The null-conditional covers a null result: without an access token or an ID
                // token the attempt stops and the window is shown again.
                if (string.IsNullOrWhiteSpace(result?.AccessToken) || string.IsNullOrWhiteSpace(result?.IdToken))
                {
                    MessageBoxExtended.Show(@"Azure authentication failed");
                    SynoVelUtil.RunTaskInDispachThread(() => { Visibility = Visibility.Visible; });
                    return;
                }

                var loginResponse = auth.LoginAzure(result.AccessToken, result.IdToken);

                // Both conditions must hold: status exactly "OK" and a non-blank login token.
                // Otherwise the status is turned into a user message and the login state is reset.
                if (loginResponse.responsestatus != "OK" || string.IsNullOrWhiteSpace(loginResponse.logintoken))
                {
                    var errorMessage = GetUserErrorMessageFromAzureLoginErrorResponse(loginResponse.responsestatus);
                    HandleFailedLogin(nameof(auth.LoginAzure), loginResponse, errorMessage);

                    SynoVelUtil.RunTaskInDispachThread(() => { Visibility = Visibility.Visible; });
                    return;
                }

                // The new token is tested by fetching the user. The token is stored only if this
                // call also returns "OK".
                var user = auth.GetUser(loginResponse.logintoken);

                if (user.responsestatus != "OK")
                {
                    HandleFailedLogin(nameof(auth.GetUser), loginResponse, user.errormessage);

                    SynoVelUtil.RunTaskInDispachThread(() => { Visibility = Visibility.Visible; });
                    return;
                }

                log.Debug("User logged in via Azure AD");
                // Reached only after all three checks pass, so config never holds a token that
                // failed them.
                SynoVelConfig.LoginToken = loginResponse.logintoken;

                SynoVelConfig.SaveSettingsThreadSafe();

                SynoVelUtil.RunTaskInDispachThread(() =>
                {
                    App.ClearCache();
                    App.LoadUserContactsAndCompanyFromServerInParalell();
                    Main.GetInstance().InitializeUIAccordingToUser();
                    Close();

                    // Runs after Close, so the notice about conversion or account creation appears
                    // once the main window has been set up.
                    InformUserAboutAccountCreationOrConversion(loginResponse, "Azure AD");
                });
            }
            catch (Exception ex)
            {
                // A cancelled sign-in is recognised by its exact message text and closes silently.
                // Any other exception is shown and logged as a warning.
                if (ex.Message != "User canceled authentication.")
                {
                    MessageBoxExtended.Show(@"Unknown exception when performing login via Azure: " + ex.Message);
                    log.Warn(@"Unknown exception when performing login via Azure", ex);
                }

                // The login did not happen, so the window is shown again for another try.
                SynoVelUtil.RunTaskInDispachThread(() =>
                {
                    // Runs on every exception path: the cache is cleared, data reloaded and the
                    // main UI rebuilt before the window is shown again.
                    App.ClearCache();
                    App.LoadUserContactsAndCompanyFromServerInParalell();
                    Main.GetInstance().InitializeUIAccordingToUser();
                    Visibility = Visibility.Visible;
                });
            }
        }

        private string GetUserErrorMessageFromAzureLoginErrorResponse(string responseStatus)
        {
            // Maps SSO error statuses to user text. For example, "SsoGroupIdNotSupported" gives
            // the membership message. Any unlisted status, null included, gets the generic failure
            // text.
            switch (responseStatus)
            {
                case "SsoCompanyDoesNotUseAdLogin":
                    return "Your Company doesn't allow to log in to Dorvelix using Azure AD. Please contact your Dorvelix administrator.";
                case "SsoGroupIdNotSupported":
                    return "Your Azure AD membership is not allowed to access Dorvelix. Please contact your Dorvelix administrator.";
                default:
                    return "Azure authentication failed.";
            }
        }

        private void HandleFailedLogin(string methodName, BaseResponse response, string userMessage)
        {
            // The message is shown first. Then, on the UI thread, config is reset and saved, so
            // any stored token is cleared before the main UI is rebuilt and ShowNew is called.
            MessageBoxExtended.Show(userMessage);

            SynoVelUtil.RunTaskInDispachThread(() =>
            {
                SynoVelConfig.Reset();
                SynoVelConfig.SaveSettingsThreadSafe();
                App.ClearCache();
                Main.GetInstance().InitializeUIAccordingToUser();
                Main.GetInstance().ShowNew();
            });
        }

        private void InformUserAboutAccountCreationOrConversion(LoginSsoResponse loginResponse, string newType)
        {
            // The checks run in order, so a response flagged as both converted and new shows only
            // the conversion notice. If neither flag is set, nothing is shown.
            if (loginResponse.isConvertedUser)
            {
                MessageBoxExtended.Show("Your Dorvelix account has just been converted to " + newType + " account. From now on you won't be able to log in using your login and password.");
            }
            else if (loginResponse.isNewUser)
            {
                // The host named in the message is always the PROD host, whatever environment the
                // client is using.
                var recommendedEnvironment = PublicCommonConst.EnvToHost(PublicCommonConst.DorvelixEnvironment.PROD);
                MessageBoxExtended.Show(string.Format("Your Dorvelix account has just been created. Please review your personal information on {0} web page and fill in all missing details.", recommendedEnvironment));
            }
        }
    }
}
