/*
 * Signs the user in through MSAL and returns the token result. The Azure class builds one shared
 * public client application on first use. It picks the dev or production client ID from the
 * current environment and uses the multi-tenant "common" authority. Authenticate tries the token
 * cache silently for the first cached account and falls back to an interactive account picker when
 * MSAL requires UI.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using static DorvelixPublicCommon.PublicCommonConst;
using Microsoft.Identity.Client;

namespace SynoVel.Util
{
    internal static class Azure
    {
        private const string SsoUrl = "https://login.microsoftonline.com/";
        private const string ClientId = "YOUR_AZURE_CLIENT_ID";
        private const string ClientIdDev = "YOUR_AZURE_DEV_CLIENT_ID";
        private const string Tenant = "common";

        /// <summary>
        /// Each read returns a new array, so callers cannot alter the scopes others receive.
        /// </summary>
        public static string[] Scopes => new[] { "User.Read", "Profile", "OpenId", "Email" };

        private static IPublicClientApplication InitializeAzureClient()
        {
            // The environment is read only when the Lazy first builds the client, so a later
            // environment switch keeps the old client ID.
            IPublicClientApplication clientApp = PublicClientApplicationBuilder.Create(SynoVelUtil.GetCurrentEnvironment() == DorvelixEnvironment.Dev ? ClientIdDev : ClientId)
                .WithAuthority(SsoUrl + Tenant, true)
                .WithDefaultRedirectUri()
                .Build();

            return clientApp;
        }

        /// <summary>
        /// Lazy's default thread-safe mode ensures concurrent first callers share one client.
        /// </summary>
        public static Lazy<IPublicClientApplication> Client { get; } = new Lazy<IPublicClientApplication>(InitializeAzureClient);
    }

    internal static class AzureAuthenticator
    {
        internal static async Task<AuthenticationResult> Authenticate()
        {
            var client = Azure.Client.Value;
            var accounts = await client.GetAccountsAsync().ConfigureAwait(false);
            // With an empty cache this is null, and the silent call then fails with
            // MsalUiRequiredException, which sends control to the interactive branch.
            IAccount account = accounts.FirstOrDefault();

            AuthenticationResult result;
            try
            {
                // Any exception other than MsalUiRequiredException, from here or from the
                // interactive call, propagates to the caller.
                result = await client.AcquireTokenSilent(Azure.Scopes, account).ExecuteAsync().ConfigureAwait(false);
            }
            catch (MsalUiRequiredException)
            {
                // User has not used this application recently
                result = await client.AcquireTokenInteractive(Azure.Scopes)
                    .WithAccount(accounts.FirstOrDefault())
                    .WithPrompt(Prompt.SelectAccount)
                    .ExecuteAsync()
                    .ConfigureAwait(false);
            }

            return result;
        }
    }
}
