// Part of the stand-in for the Dorvelix API client library (see stubs/README in the project README).
using System;

namespace DorvelixPublicCommon.Api
{
    /// <summary>
    /// The statuses the Dorvelix service answers with; the numbers are the service's error ids.
    /// </summary>
    public enum DorvelixApiStatusCodes
    {
        OK = 0,
        UnknownError = 1000,
        InvalidToken = 1001,
        TransferNotFound = 1002,
        NoUserLoggedIn = 1003,
        FileNotFound = 1004,
        TransferKeyNotFound = 1005,
        ContactNotFound = 1006,
        InvalidParameter = 1007,
        InvalidLogin = 2001,
        CaptchaRequired = 2005,
        TransferExpired = 4001,
        TransferPasswordRequired = 4002,
        TransferDenied = 4003,
        TransferSizeExceedsUserMax = 4004,
        StorageQuotaFull = 4005,
        SsoCompanyDoesNotUseAdLogin = 5001,
        SsoGroupIdNotSupported = 5002,
    }

    /// <summary>
    /// An error answered by the Dorvelix service.
    /// </summary>
    public class DorvelixApiException : Exception
    {
        public DorvelixApiStatusCodes Status { get; private set; }
        public string DorvelixErrorMessage { get; private set; }

        public DorvelixApiException(DorvelixApiStatusCodes status, string errorMessage) : base(errorMessage)
        {
            Status = status;
            DorvelixErrorMessage = errorMessage;
        }
    }
}
