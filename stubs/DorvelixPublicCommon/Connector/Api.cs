// Part of the stand-in for the Dorvelix API client library: one class a call of the service. Each
// Invoke is a real HTTP call to the service that returns its answer, or throws a DorvelixApiException
// with the service's status and message.
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Api.Dto.Object;
using DorvelixPublicCommon.Api.Dto.ResponseObjects;
using DorvelixPublicCommon.Api.Dto.Responses;
using DorvelixPublicCommon.Communication;
using static DorvelixPublicCommon.PublicCommonConst;

namespace DorvelixPublicCommon.Connector
{
    public static class ApiAuthenticationLogin
    {
        public static LoginResponse Invoke(string email, string password, bool includeDetails, Sources source, DorvelixEnvironment environment)
        {
            return Http.Call<LoginResponse>(environment, "authentication/login", new { email, password, includedetails = includeDetails, source = source.ToString() });
        }

        public static LoginResponse Invoke(string logintoken, bool includeDetails, Sources source, DorvelixEnvironment environment)
        {
            return Http.Call<LoginResponse>(environment, "authentication/login", new { logintoken, includedetails = includeDetails, source = source.ToString() });
        }
    }

    public static class ApiAuthenticationLoginAzure
    {
        public static LoginSsoResponse Invoke(string accessToken, string idToken, Sources source, DorvelixEnvironment environment)
        {
            return Http.Call<LoginSsoResponse>(environment, "authentication/loginazure", new { accesstoken = accessToken, idtoken = idToken, source = source.ToString() });
        }
    }

    public static class ApiUserGet
    {
        public static UserGetResponse Invoke(string logintoken, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<UserGetResponse>(environment, "user/get", new { logintoken, includedetails = includeDetails });
        }
    }

    public static class ApiUserResetPassword
    {
        public static BaseResponse Invoke(string email, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<BaseResponse>(environment, "user/resetpassword", new { email, includedetails = includeDetails });
        }
    }

    public static class ApiUserUpdate
    {
        /// <summary>Null arguments leave their fields as they are.</summary>
        public static BaseResponse Invoke(string logintoken, string name, string email, string password, string language, bool updateTransferDefaults, bool defaultnotify, bool defaultconfirmation, string defaultfrom, int? defaultdays, string defaultsubject, string signature, string phone, string country, bool newsletter, string timezone, string logourl, string website, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<BaseResponse>(environment, "user/update", new
            {
                logintoken, name, email, password, language,
                defaultnotify = updateTransferDefaults ? defaultnotify : (bool?)null,
                defaultconfirmation = updateTransferDefaults ? defaultconfirmation : (bool?)null,
                defaultfrom, defaultdays, defaultsubject, signature, phone, country, newsletter, timezone, logourl, website,
                includedetails = includeDetails
            });
        }
    }

    public static class ApiTransferGet
    {
        /// <summary>A transfer by its id, or by its key (track id) when the id is null.</summary>
        public static TransferGetResponse Invoke(string transferid, string transferkey, string password, string token, bool includeDetails, DorvelixEnvironment hostComponent, string server = null, string skipreg = null, string skipcheck = null)
        {
            return Http.Call<TransferGetResponse>(hostComponent, "transfer/get", new { transferid, transferkey, password, logintoken = token, includedetails = includeDetails, server, skipreg, skipcheck });
        }
    }

    public static class ApiTransferSentGet
    {
        public static TransfersGetResponse Invoke(string logintoken, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<TransfersGetResponse>(environment, "transfer/sent", new { logintoken, includedetails = includeDetails });
        }
    }

    public static class ApiTransferReceivedGet
    {
        public static TransfersGetResponse Invoke(string logintoken, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<TransfersGetResponse>(environment, "transfer/received", new { logintoken, includedetails = includeDetails });
        }
    }

    public static class ApiCompanyTransfersReceivedGet
    {
        /// <summary>The transfers received by every user of the company; for a company administrator.</summary>
        public static TransfersGetResponse Invoke(string logintoken, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<TransfersGetResponse>(environment, "company/transfers/received", new { logintoken, includedetails = includeDetails });
        }
    }

    public static class ApiTransferFileRename
    {
        public static BaseResponse Invoke(string logintoken, string fileid, string filename, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<BaseResponse>(environment, "transfer/file/rename", new { logintoken, fileid, filename, includedetails = includeDetails });
        }
    }

    public static class ApiTransferFileDelete
    {
        public static BaseResponse Invoke(string logintoken, string fileid, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<BaseResponse>(environment, "transfer/file/delete", new { logintoken, fileid, includedetails = includeDetails });
        }
    }

    public static class ApiCompanyGet
    {
        public static CompanyGetResponse Invoke(string logintoken, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<CompanyGetResponse>(environment, "company/get", new { logintoken, includedetails = includeDetails });
        }
    }

    public static class ApiContactsGet
    {
        public static ContactsGetResponse Invoke(string logintoken, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<ContactsGetResponse>(environment, "contacts/get", new { logintoken, includedetails = includeDetails });
        }
    }

    public static class ApiContactsGroupsGet
    {
        public static GroupsGetResponse Invoke(string logintoken, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<GroupsGetResponse>(environment, "contacts/groups", new { logintoken, includedetails = includeDetails });
        }
    }

    public static class ApiContactsAdd
    {
        public static BaseResponse Invoke(string logintoken, string email, string name, string mobile, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<BaseResponse>(environment, "contacts/add", new { logintoken, email, name, mobile, includedetails = includeDetails });
        }
    }

    public static class ApiContactsUpdate
    {
        public static BaseResponse Invoke(string logintoken, string contactid, string email, string name, string mobile, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<BaseResponse>(environment, "contacts/update", new { logintoken, contactid, email, name, mobile, includedetails = includeDetails });
        }
    }

    public static class ApiLogsSend
    {
        /// <summary>Sends a log file; the logged-in user, when there is one, is recorded with it.</summary>
        public static BaseResponse Invoke(string logintoken, string filename, string content, bool includeDetails, DorvelixEnvironment environment)
        {
            return Http.Call<BaseResponse>(environment, "logs/send", new { logintoken, filename, content, includedetails = includeDetails });
        }
    }
}
