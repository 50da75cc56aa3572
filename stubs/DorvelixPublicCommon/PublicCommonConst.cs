// Part of the stand-in for the Dorvelix API client library.
using System;

namespace DorvelixPublicCommon
{
    public static class PublicCommonConst
    {
        public enum DorvelixEnvironment
        {
            Localhost,
            Dev,
            New,
            PROD
        }

        /// <summary>
        /// The program that calls the service.
        /// </summary>
        public enum Sources
        {
            Desktop
        }

        /// <summary>
        /// The address of an environment, without a trailing slash. When the environment variable
        /// DORVELIX_SERVER_URL is set, every environment uses that address.
        /// </summary>
        public static string EnvToHost(DorvelixEnvironment environment)
        {
            var serverUrl = Environment.GetEnvironmentVariable("DORVELIX_SERVER_URL");
            if (!string.IsNullOrEmpty(serverUrl)) return serverUrl.TrimEnd('/');
            switch (environment)
            {
                case DorvelixEnvironment.Localhost: return "http://localhost:8787";
                case DorvelixEnvironment.Dev: return "https://dev.dorvelix.com";
                case DorvelixEnvironment.New: return "https://new.dorvelix.com";
                default: return "https://www.dorvelix.com";
            }
        }
    }
}
