// Part of the stand-in for the Dorvelix API client library: the objects the service answers with.
using System.Collections.Generic;
using DorvelixPublicCommon.Api.Dto.Entities;
using DorvelixPublicCommon.Api.Dto.Login;
using DorvelixPublicCommon.Api.Dto.Object;
using DorvelixPublicCommon.Objects;

namespace DorvelixPublicCommon.Api.Dto.Entities
{
    public class Transfer
    {
        public string id { get; set; }
        public string from { get; set; }
        public List<string> to { get; set; }
        public string subject { get; set; }
        public string message { get; set; }
        public string url { get; set; }
        public long? size { get; set; }
        /// <summary>Unix time in seconds.</summary>
        public long sentdate { get; set; }
        public int numberoffiles { get; set; }
        public int numberofdownloads { get; set; }
        public bool permanent { get; set; }
        public bool isexpired { get; set; }
        public string iconcolor { get; set; }
        public string iconletter { get; set; }
        public string password { get; set; }
        public List<File> files { get; set; }
        /// <summary>The values of the company's custom fields, by label.</summary>
        public Dictionary<string, string> customfields { get; set; }
    }

    public class File
    {
        public string fileid { get; set; }
        public string filename { get; set; }
        public long filesize { get; set; }
        public string md5 { get; set; }
        public string downloadurl { get; set; }
        public string mediumpreview { get; set; }
        public string filetypedescription { get; set; }
    }

    public class Contact
    {
        public string contactid { get; set; }
        public string email { get; set; }
        public string name { get; set; }
        public string mobile { get; set; }
    }
}

namespace DorvelixPublicCommon.Api.Dto.Login
{
    public class User
    {
        public string name { get; set; }
        public string email { get; set; }
        /// <summary>The user's tier: Pro, Pro2, Business or BusinessAdmin.</summary>
        public string usertype { get; set; }
        public bool defaultnotify { get; set; }
        public bool defaultconfirmation { get; set; }
        public int maxdays { get; set; }
        public int defaultdays { get; set; }
        public bool enforcepasswordpolicy { get; set; }
        public string signature { get; set; }
        public string defaultsubject { get; set; }
        public Subscription subscription { get; set; }
    }

    public class Subscription
    {
        public string membershipname { get; set; }
    }
}

namespace DorvelixPublicCommon.Objects
{
    public class Company
    {
        public string id { get; set; }
        public string logourl { get; set; }
        public string receivefilesurl { get; set; }
        public List<CustomField> customfields { get; set; }
    }

    public class CustomField
    {
        public string label { get; set; }
        public string description { get; set; }
    }
}

namespace DorvelixPublicCommon.Api.Dto.ResponseObjects
{
    public class BaseResponse
    {
        public string responsestatus { get; set; }
        public string errormessage { get; set; }
    }

    public class LoginSsoResponse : LoginResponse
    {
        public bool isConvertedUser { get; set; }
        public bool isNewUser { get; set; }
    }

    public class UserGetResponse : BaseResponse
    {
        public User user { get; set; }
    }
}

namespace DorvelixPublicCommon.Api.Dto.Object
{
    public class LoginResponse : ResponseObjects.BaseResponse
    {
        public string logintoken { get; set; }
    }
}

namespace DorvelixPublicCommon.Api.Dto.Responses
{
    public class TransferGetResponse : ResponseObjects.BaseResponse
    {
        public Transfer transfer { get; set; }
    }

    public class TransfersGetResponse : ResponseObjects.BaseResponse
    {
        public List<Transfer> transfers { get; set; }
    }

    public class CompanyGetResponse : ResponseObjects.BaseResponse
    {
        public Company company { get; set; }
    }

    public class ContactsGetResponse : ResponseObjects.BaseResponse
    {
        public List<Contact> contacts { get; set; }
    }

    public class GroupsGetResponse : ResponseObjects.BaseResponse
    {
        public List<string> groups { get; set; }
    }
}
