/*
 * Wraps the Dorvelix login, user lookup and password reset calls for the desktop client. Every API
 * call receives the environment from SynoVelUtil.GetCurrentEnvironment(). The three login methods
 * share CreateErrorLoginResponse to turn a caught DorvelixApiException into a response object of
 * their own return type.
 */
using DorvelixPublicCommon.Api;
using DorvelixPublicCommon.Api.Dto.Object;
using DorvelixPublicCommon.Api.Dto.ResponseObjects;
using DorvelixPublicCommon.Connector;
using static DorvelixPublicCommon.PublicCommonConst;

namespace SynoVel.Util
{
    /// <summary>
    /// Login calls run against the environment given by SynoVelUtil. API failures in the three
    /// login methods come back as a response carrying status and message, not as an exception.
    /// GetUser and ResetPassword let exceptions through.
    /// </summary>
    public class Authenticator
	{
		/// <summary>
		/// Maps true to Dev and false to PROD; nothing else in this class calls it, since the API
		/// calls read SynoVelUtil instead.
		/// </summary>
		public static DorvelixEnvironment GetEnvironment(bool dev)
		{
			return dev ? DorvelixEnvironment.Dev : DorvelixEnvironment.PROD;
		}

		public LoginResponse Login(string logintoken)
		{
			try
			{
				return ApiAuthenticationLogin.Invoke(logintoken, false, Sources.Desktop, SynoVelUtil.GetCurrentEnvironment());
			}
			catch (DorvelixApiException fae)
			{
				return CreateErrorLoginResponse<LoginResponse>(fae);
			}
		}

		public LoginResponse Login(string user, string password)
		{
			try
			{
				return ApiAuthenticationLogin.Invoke(user, password, false, Sources.Desktop, SynoVelUtil.GetCurrentEnvironment());
			}
			catch (DorvelixApiException fae)
			{
				return CreateErrorLoginResponse<LoginResponse>(fae);
			}
		}

		public LoginSsoResponse LoginAzure(string accessToken, string idToken)
		{
			try
			{
				return ApiAuthenticationLoginAzure.Invoke(accessToken, idToken, Sources.Desktop, SynoVelUtil.GetCurrentEnvironment());
			}
			catch (DorvelixApiException fae)
			{
				return CreateErrorLoginResponse<LoginSsoResponse>(fae);
			}
		}

        /// <summary>
        /// The new() constraint lets one helper build either LoginResponse or LoginSsoResponse.
        /// Only status, as the ToString of exception.Status, and the message are filled; every
        /// other field keeps its default, so callers must check responsestatus before using the
        /// data.
        /// </summary>
        private T CreateErrorLoginResponse<T>(DorvelixApiException exception) where T : LoginResponse, new()
        {
            var response = new T()
            {
                responsestatus = exception.Status.ToString(),
                errormessage = exception.DorvelixErrorMessage,
            };
            return response;
        }

        /// <summary>
        /// Has no try/catch, so a DorvelixApiException reaches the caller instead of becoming a
        /// status response.
        /// </summary>
        public UserGetResponse GetUser(string logintoken)
		{
			return ApiUserGet.Invoke(logintoken, false, SynoVelUtil.GetCurrentEnvironment());
		}

		public BaseResponse ResetPassword(string username)
		{
			return ApiUserResetPassword.Invoke(username, false, SynoVelUtil.GetCurrentEnvironment());
		}
	}
}
