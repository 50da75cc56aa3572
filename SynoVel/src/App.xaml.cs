using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Api.Dto.Login;
using DorvelixPublicCommon.Connector;
using DorvelixPublicCommon.Objects;
using log4net;
using SynoVel.Config;
using SynoVel.Util;

namespace SynoVel
{
    /// <summary>
    /// Starts the program, and keeps the logged-in user's data from the server: user, company,
    /// contacts and group names. Each is fetched once and then read from the cache until it is
    /// refreshed or the cache is cleared; a refresh replaces the cached object whole, so readers on
    /// other threads see the old or the new one. Without a login token the user is a free user.
    /// </summary>
    public partial class App : Application
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static User user;
        private static Company company;
        private static List<Contact> contacts;
        private static List<string> groupNames;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            log4net.Config.XmlConfigurator.Configure(new FileInfo(SynoVelUtil.PathCombine(SynoVelUtil.GetExeDirectory(), "log4net.config")));
            log.Info("Starting " + SynoVelConfig.GetProgramNameAndVersion());
            try
            {
                if (!SynoVelUtil.SkipUpdates() && UpdateHandler.NewestVersionAvailable() > SynoVelConfig.Version)
                {
                    UpdateHandler.DoUpdate();
                }
            }
            catch (Exception ex)
            {
                log.Warn("Update check failed", ex);
            }
            new Main().Show();
        }

        public static List<Contact> Contacts
        {
            get { return GetContacts(false); }
        }

        public static User GetUser(bool refresh = false)
        {
            if (user == null || refresh)
            {
                user = Fetch(() => ApiUserGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).user, new User { name = "", email = "", defaultdays = 7, maxdays = 7, signature = "", defaultsubject = "", subscription = new Subscription() });
            }
            return user;
        }

        public static Company GetCompany(bool refresh = false)
        {
            if (company == null || refresh)
            {
                company = Fetch(() => ApiCompanyGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).company, new Company { customfields = new List<CustomField>() });
            }
            return company;
        }

        /// <summary>
        /// Without an argument the contacts are fetched again, as after an Outlook sync. The group
        /// names come with them.
        /// </summary>
        public static List<Contact> GetContacts(bool refresh = true)
        {
            if (contacts == null || refresh)
            {
                groupNames = Fetch(() => ApiContactsGroupsGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).groups, new List<string>());
                contacts = Fetch(() => ApiContactsGet.Invoke(SynoVelConfig.LoginToken, false, SynoVelUtil.GetCurrentEnvironment()).contacts, new List<Contact>());
            }
            return contacts;
        }

        public static List<string> GetGroupNames()
        {
            GetContacts(false);
            return groupNames;
        }

        /// <summary>
        /// Free without a login token; otherwise the tier the server gives the user.
        /// </summary>
        public static UserType GetUserType()
        {
            var type = GetUser().usertype;
            if (string.IsNullOrEmpty(SynoVelConfig.LoginToken) || string.IsNullOrEmpty(type)) return UserType.Free;
            return (UserType)Enum.Parse(typeof(UserType), type);
        }

        public static void ClearCache()
        {
            user = null;
            company = null;
            contacts = null;
            groupNames = null;
        }

        /// <summary>
        /// Fetches the user, the contacts and the company at the same time and returns when all are in.
        /// </summary>
        public static void LoadUserContactsAndCompanyFromServerInParalell()
        {
            Parallel.Invoke(() => GetUser(true), () => GetContacts(true), () => GetCompany(true));
        }

        /// <summary>
        /// What the server answers for the logged-in user, or the fallback when nobody is logged in
        /// or the call fails.
        /// </summary>
        private static T Fetch<T>(Func<T> fetch, T fallback) where T : class
        {
            if (string.IsNullOrEmpty(SynoVelConfig.LoginToken)) return fallback;
            try
            {
                return fetch() ?? fallback;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to fetch " + typeof(T).Name + " from the server", ex);
                return fallback;
            }
        }
    }
}
