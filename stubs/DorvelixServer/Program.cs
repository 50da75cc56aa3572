// Stand-in for the Dorvelix service, which can't be had here. An HttpListener server with in-memory
// state seeded from seed.json (users, companies, contacts). It answers every call that the API
// client (stubs/DorvelixPublicCommon) and the transfer core (stubs/DorvelixCore) make, serves the
// web login page of the browser login, a plain page for each other web page the program opens, the
// company logo (a blank placeholder), the update feed and the uploader authorize check.
// Start: mono DorvelixServer.exe [url], by default http://localhost:8787/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DorvelixPublicCommon.Api;
using Newtonsoft.Json.Linq;

namespace DorvelixServer
{
    class ApiError : Exception
    {
        public DorvelixApiStatusCodes Status;
        public ApiError(DorvelixApiStatusCodes status, string message) : base(message) { Status = status; }
    }

    class Program
    {
        static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0].TrimEnd('/') + "/" : "http://localhost:8787/";
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json")));
            var service = new Service(seed);
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Console.WriteLine("Dorvelix server stand-in listening on " + url);
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => service.Handle(context));
            }
        }
    }

    class Service
    {
        private readonly object stateLock = new object();
        private readonly JObject seed;
        private readonly JArray users, companies, contacts;
        private readonly List<JObject> transfers = new List<JObject>();
        private readonly Dictionary<string, byte[]> fileData = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly List<JObject> passwordResets = new List<JObject>();
        private readonly List<JObject> logFiles = new List<JObject>();
        private string baseUrl;

        public Service(JObject seed)
        {
            this.seed = seed;
            users = (JArray)seed["users"];
            companies = (JArray)seed["companies"];
            contacts = (JArray)seed["contacts"];
        }

        public void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            string contentType = "application/json";
            byte[] answer;
            try
            {
                lock (stateLock)
                {
                    baseUrl = request.Url.GetLeftPart(UriPartial.Authority);
                    if (path == "/api/file/download" || path == "/api/file/preview")
                    {
                        answer = DownloadFile(request.QueryString["fileid"], request.QueryString["key"], path == "/api/file/download");
                        contentType = "application/octet-stream";
                    }
                    else if (companies.Any(c => (string)c["logourl"] == path))
                    {
                        answer = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logo.png"));
                        contentType = "image/png";
                    }
                    else if (path == "/downloads/SynoVel/updates.xml")
                    {
                        answer = Encoding.UTF8.GetBytes(UpdateFeed());
                        contentType = "text/xml";
                    }
                    else if (path == "/api/uploader/authorize")
                    {
                        answer = Encoding.UTF8.GetBytes(seed["blockedaddresses"].Values<string>().Contains(request.RemoteEndPoint.Address.ToString()) ? "Blocked" : "OK");
                        contentType = "text/plain";
                    }
                    else if (path == "/login" || path == "/d")
                    {
                        answer = Encoding.UTF8.GetBytes(path == "/login" ? LoginPage(context) : TransferPage(request.QueryString["d"]));
                        contentType = "text/html; charset=utf-8";
                    }
                    else if (path == "/api/transfer/upload")
                    {
                        answer = Json(UploadChunk(request));
                    }
                    else if (!path.StartsWith("/api/"))
                    {
                        answer = Encoding.UTF8.GetBytes("<html><body><h1>Dorvelix " + WebUtility.HtmlEncode(path) + "</h1></body></html>");
                        contentType = "text/html; charset=utf-8";
                    }
                    else
                    {
                        var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                        answer = Json(Call(path.Substring("/api/".Length), string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body)));
                    }
                }
            }
            catch (ApiError e)
            {
                answer = Json(new JObject { ["responsestatus"] = e.Status.ToString(), ["errorid"] = (int)e.Status, ["errormessage"] = e.Message });
            }
            catch (Exception e)
            {
                answer = Json(new JObject { ["responsestatus"] = "UnknownError", ["errorid"] = (int)DorvelixApiStatusCodes.UnknownError, ["errormessage"] = e.Message });
            }
            try
            {
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("Answer not sent: " + e.Message);
            }
        }

        static byte[] Json(JObject answer)
        {
            if (answer["responsestatus"] == null) answer["responsestatus"] = "OK";
            return Encoding.UTF8.GetBytes(answer.ToString());
        }

        static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        JObject Call(string method, JObject a)
        {
            switch (method)
            {
                case "authentication/login": return Login(a);
                case "authentication/loginazure": return LoginAzure(a);
                case "user/get": return new JObject { ["user"] = UserDto(User(a)) };
                case "user/update": return UpdateUser(User(a), a);
                case "user/resetpassword": return ResetPassword(a);
                case "company/get": return new JObject { ["company"] = Company(User(a)) };
                case "company/transfers/received": return CompanyTransfersReceived(User(a));
                case "contacts/get": return new JObject { ["contacts"] = new JArray(ContactsOf(User(a))) };
                case "contacts/add": return AddContact(User(a), a);
                case "contacts/update": return UpdateContact(User(a), a);
                case "contacts/groups": return new JObject { ["groups"] = new JArray(ContactsOf(User(a)).Select(c => (string)c["group"]).Where(g => !string.IsNullOrEmpty(g)).Distinct()) };
                case "transfer/get": return new JObject { ["transfer"] = GetTransfer(a) };
                case "transfer/sent": return TransferList(User(a), t => (string)t["senderuserid"] == (string)User(a)["userid"]);
                case "transfer/received": return TransferList(User(a), t => IsRecipient(t, User(a)));
                case "transfer/file/rename": return ChangeFile(User(a), a, false);
                case "transfer/file/delete": return ChangeFile(User(a), a, true);
                case "transfer/initialize": return InitializeTransfer(a);
                case "transfer/complete": return CompleteTransfer(a);
                case "logs/send": return SendLogs(a);
                default: throw new ApiError(DorvelixApiStatusCodes.InvalidParameter, "Unknown method " + method);
            }
        }

        // Users and login

        JObject UserByToken(string token)
        {
            string userId;
            if (string.IsNullOrEmpty(token)) return null;
            if (!tokens.TryGetValue(token, out userId)) throw new ApiError(DorvelixApiStatusCodes.InvalidToken, "The login token is not valid.");
            return users.Cast<JObject>().First(u => (string)u["userid"] == userId);
        }

        JObject User(JObject a)
        {
            var user = UserByToken((string)a["logintoken"]);
            if (user == null) throw new ApiError(DorvelixApiStatusCodes.NoUserLoggedIn, "No user is logged in.");
            return user;
        }

        JObject Login(JObject a)
        {
            JObject user;
            if (a["logintoken"] != null)
            {
                user = User(a);
            }
            else
            {
                user = users.Cast<JObject>().FirstOrDefault(u => string.Equals((string)u["email"], (string)a["email"], StringComparison.OrdinalIgnoreCase));
                if (user == null || (string)user["password"] != (string)a["password"]) throw new ApiError(DorvelixApiStatusCodes.InvalidLogin, "Wrong email or password.");
            }
            var token = NewId();
            tokens[token] = (string)user["userid"];
            return new JObject { ["logintoken"] = token, ["user"] = UserDto(user) };
        }

        JObject LoginAzure(JObject a)
        {
            // Azure AD is a sign-in service that isn't rebuilt here: no company of this stand-in uses it.
            throw new ApiError(DorvelixApiStatusCodes.SsoCompanyDoesNotUseAdLogin, "The company does not use Azure AD login.");
        }

        static JObject UserDto(JObject user)
        {
            var dto = (JObject)user.DeepClone();
            dto.Remove("password");
            dto.Remove("maxtransfersize");
            dto["subscription"] = new JObject { ["membershipname"] = user["membershipname"] };
            return dto;
        }

        JObject UpdateUser(JObject user, JObject a)
        {
            foreach (var field in new[] { "name", "email", "defaultnotify", "defaultconfirmation", "defaultdays", "defaultsubject", "signature" })
            {
                if (a[field] != null && a[field].Type != JTokenType.Null) user[field] = a[field];
            }
            return new JObject();
        }

        JObject ResetPassword(JObject a)
        {
            // Recorded only: the stand-in sends no mail.
            passwordResets.Add(new JObject { ["email"] = a["email"], ["time"] = Now() });
            return new JObject();
        }

        JObject Company(JObject user)
        {
            var company = companies.Cast<JObject>().FirstOrDefault(c => (string)c["id"] == (string)user["companyid"]);
            if (company == null) throw new ApiError(DorvelixApiStatusCodes.InvalidParameter, "The user belongs to no company.");
            var dto = (JObject)company.DeepClone();
            dto["receivefilesurl"] = baseUrl + company["receivefilesurl"];
            dto["logourl"] = baseUrl + company["logourl"];
            return dto;
        }

        // Contacts

        IEnumerable<JObject> ContactsOf(JObject user)
        {
            return contacts.Cast<JObject>().Where(c => (string)c["userid"] == (string)user["userid"]);
        }

        JObject AddContact(JObject user, JObject a)
        {
            var contact = new JObject { ["contactid"] = NewId(), ["userid"] = user["userid"], ["email"] = a["email"], ["name"] = a["name"], ["mobile"] = a["mobile"] };
            contacts.Add(contact);
            return new JObject { ["contact"] = contact };
        }

        JObject UpdateContact(JObject user, JObject a)
        {
            var contact = ContactsOf(user).FirstOrDefault(c => (string)c["contactid"] == (string)a["contactid"]);
            if (contact == null) throw new ApiError(DorvelixApiStatusCodes.ContactNotFound, "The contact was not found.");
            contact["email"] = a["email"];
            contact["name"] = a["name"];
            contact["mobile"] = a["mobile"];
            return new JObject { ["contact"] = contact };
        }

        // Transfers

        JObject InitializeTransfer(JObject a)
        {
            var sender = UserByToken((string)a["logintoken"]);
            var days = (int)a["days"];
            var transfer = new JObject
            {
                ["id"] = NewId(),
                ["trackid"] = NewId(),
                ["senderuserid"] = sender == null ? null : sender["userid"],
                ["from"] = sender == null || !string.IsNullOrEmpty((string)a["from"]) ? a["from"] : sender["email"],
                ["to"] = new JArray(((string)a["to"] ?? "").Split(',').Select(s => s.Trim()).Where(s => s.Length > 0)),
                ["subject"] = a["subject"],
                ["message"] = a["message"],
                ["password"] = a["password"],
                ["notify"] = a["notify"],
                ["confirmation"] = a["confirmation"],
                ["days"] = days,
                ["sentdate"] = Now(),
                ["expiredate"] = days < 0 ? 0 : Now() + days * 86400L,
                ["complete"] = false,
                ["numberofdownloads"] = 0,
                ["customfields"] = a["customfields"] ?? new JObject(),
                ["files"] = new JArray(a["files"].Select(f => new JObject { ["fileid"] = NewId(), ["key"] = NewId(), ["filename"] = f["filename"], ["filesize"] = f["filesize"], ["deleted"] = false }))
            };
            transfers.Add(transfer);
            foreach (var file in transfer["files"]) fileData[(string)file["fileid"]] = new byte[(long)file["filesize"]];
            return new JObject { ["transferid"] = transfer["id"], ["url"] = TransferUrl(transfer), ["files"] = new JArray(transfer["files"].Select(f => new JObject { ["fileid"] = f["fileid"], ["filename"] = f["filename"] })) };
        }

        JObject UploadTransfer(string transferId, string token)
        {
            var transfer = transfers.FirstOrDefault(t => (string)t["id"] == transferId);
            if (transfer == null) throw new ApiError(DorvelixApiStatusCodes.TransferNotFound, "The transfer was not found.");
            var sender = UserByToken(token);
            if ((string)transfer["senderuserid"] != (sender == null ? null : (string)sender["userid"])) throw new ApiError(DorvelixApiStatusCodes.InvalidToken, "The login token is not valid for this transfer.");
            if ((bool)transfer["complete"]) throw new ApiError(DorvelixApiStatusCodes.TransferDenied, "The transfer is already sent and can't be changed.");
            var maxSize = sender == null ? (long)seed["anonymousmaxtransfersize"] : (long)sender["maxtransfersize"];
            if (Size(transfer) > maxSize) throw new ApiError(DorvelixApiStatusCodes.TransferSizeExceedsUserMax, "The transfer is too large\n\nYour account can send at most " + maxSize + " bytes in one transfer.");
            return transfer;
        }

        JObject UploadChunk(HttpListenerRequest request)
        {
            var transfer = UploadTransfer(request.QueryString["transferid"], request.QueryString["logintoken"]);
            var fileId = request.QueryString["fileid"];
            if (!transfer["files"].Any(f => (string)f["fileid"] == fileId)) throw new ApiError(DorvelixApiStatusCodes.FileNotFound, "The file was not found.");
            var data = fileData[fileId];
            var offset = long.Parse(request.QueryString["offset"]);
            var chunk = new MemoryStream();
            request.InputStream.CopyTo(chunk);
            if (offset + chunk.Length > data.Length) throw new ApiError(DorvelixApiStatusCodes.InvalidParameter, "The chunk goes past the end of the file.");
            Array.Copy(chunk.ToArray(), 0, data, offset, chunk.Length);
            return new JObject();
        }

        JObject CompleteTransfer(JObject a)
        {
            var transfer = UploadTransfer((string)a["transferid"], (string)a["logintoken"]);
            transfer["complete"] = true;
            foreach (var file in transfer["files"])
            {
                using (var md5 = MD5.Create()) file["md5"] = BitConverter.ToString(md5.ComputeHash(fileData[(string)file["fileid"]])).Replace("-", "").ToLowerInvariant();
            }
            return new JObject { ["url"] = TransferUrl(transfer) };
        }

        string TransferUrl(JObject transfer)
        {
            return baseUrl + "/d?d=" + transfer["id"];
        }

        static long Size(JObject transfer)
        {
            return transfer["files"].Where(f => !(bool)f["deleted"]).Sum(f => (long)f["filesize"]);
        }

        static bool IsExpired(JObject transfer)
        {
            return (long)transfer["expiredate"] != 0 && (long)transfer["expiredate"] < Now();
        }

        static bool IsRecipient(JObject transfer, JObject user)
        {
            return transfer["to"].Any(to => string.Equals((string)to, (string)user["email"], StringComparison.OrdinalIgnoreCase));
        }

        JObject FindTransfer(string id, string key)
        {
            var transfer = transfers.FirstOrDefault(t => (bool)t["complete"] && (id != null ? (string)t["id"] == id : (string)t["trackid"] == key));
            if (transfer == null)
            {
                if (id != null) throw new ApiError(DorvelixApiStatusCodes.TransferNotFound, "The transfer was not found.");
                throw new ApiError(DorvelixApiStatusCodes.TransferKeyNotFound, "No transfer has this key.");
            }
            return transfer;
        }

        JObject GetTransfer(JObject a)
        {
            var transfer = FindTransfer((string)a["transferid"], (string)a["transferkey"]);
            var user = UserByToken((string)a["logintoken"]);
            var isSender = user != null && (string)user["userid"] == (string)transfer["senderuserid"];
            if (!isSender)
            {
                if (IsExpired(transfer)) throw new ApiError(DorvelixApiStatusCodes.TransferExpired, "The transfer has expired.");
                // A company administrator gets, as a recipient, the transfers that the company list gives them.
                var isRecipient = user != null && (IsRecipient(transfer, user) || IsCompanyReceived(transfer, user));
                if (!isRecipient && !string.IsNullOrEmpty((string)transfer["password"]) && (string)transfer["password"] != (string)a["password"]) throw new ApiError(DorvelixApiStatusCodes.TransferPasswordRequired, "The transfer needs its password.");
            }
            return TransferDto(transfer);
        }

        JObject TransferDto(JObject transfer)
        {
            var from = (string)transfer["from"] ?? "";
            var files = transfer["files"].Where(f => !(bool)f["deleted"]).Select(f => new JObject
            {
                ["fileid"] = f["fileid"],
                ["filename"] = f["filename"],
                ["filesize"] = f["filesize"],
                ["md5"] = f["md5"],
                ["filetypedescription"] = Path.GetExtension((string)f["filename"]).TrimStart('.').ToUpperInvariant() + " file",
                ["downloadurl"] = baseUrl + "/api/file/download?fileid=" + f["fileid"] + "&key=" + f["key"],
                ["mediumpreview"] = baseUrl + "/api/file/preview?fileid=" + f["fileid"] + "&key=" + f["key"]
            }).ToList();
            return new JObject
            {
                ["id"] = transfer["id"],
                ["trackid"] = transfer["trackid"],
                ["from"] = from,
                ["to"] = transfer["to"],
                ["subject"] = transfer["subject"],
                ["message"] = transfer["message"],
                ["url"] = TransferUrl(transfer),
                ["size"] = Size(transfer),
                ["sentdate"] = transfer["sentdate"],
                ["numberoffiles"] = files.Count,
                ["numberofdownloads"] = transfer["numberofdownloads"],
                ["permanent"] = (int)transfer["days"] < 0,
                ["isexpired"] = IsExpired(transfer),
                ["customfields"] = transfer["customfields"],
                ["iconletter"] = from.Length > 0 ? from.Substring(0, 1).ToUpperInvariant() : "?",
                ["iconcolor"] = new[] { "#e57373", "#64b5f6", "#81c784", "#ffb74d", "#ba68c8" }[Math.Abs(from.GetHashCode() % 5)],
                ["files"] = new JArray(files)
            };
        }

        JObject TransferList(JObject user, Func<JObject, bool> filter)
        {
            return new JObject { ["transfers"] = new JArray(transfers.Where(t => (bool)t["complete"] && filter(t)).Select(TransferDto)) };
        }

        JObject CompanyTransfersReceived(JObject user)
        {
            if ((string)user["usertype"] != "BusinessAdmin") throw new ApiError(DorvelixApiStatusCodes.TransferDenied, "Only a company administrator can see the company's transfers.");
            return TransferList(user, t => IsCompanyReceived(t, user));
        }

        /// <summary>True when the administrator's company list holds the transfer: a member of the company received it.</summary>
        bool IsCompanyReceived(JObject transfer, JObject admin)
        {
            return (string)admin["usertype"] == "BusinessAdmin" && users.Cast<JObject>().Any(u => (string)u["companyid"] == (string)admin["companyid"] && IsRecipient(transfer, u));
        }

        JObject ChangeFile(JObject user, JObject a, bool delete)
        {
            var transfer = transfers.FirstOrDefault(t => (string)t["senderuserid"] == (string)user["userid"] && t["files"].Any(f => (string)f["fileid"] == (string)a["fileid"]));
            if (transfer == null) throw new ApiError(DorvelixApiStatusCodes.FileNotFound, "The file was not found among your transfers.");
            var file = transfer["files"].First(f => (string)f["fileid"] == (string)a["fileid"]);
            if (delete) file["deleted"] = true;
            else file["filename"] = a["filename"];
            return new JObject();
        }

        /// <summary>A file's bytes; a download counts, a preview doesn't.</summary>
        byte[] DownloadFile(string fileId, string key, bool count)
        {
            var transfer = transfers.FirstOrDefault(t => t["files"].Any(f => (string)f["fileid"] == fileId && (string)f["key"] == key && !(bool)f["deleted"]));
            if (transfer == null) throw new ApiError(DorvelixApiStatusCodes.FileNotFound, "The file was not found.");
            if (IsExpired(transfer)) throw new ApiError(DorvelixApiStatusCodes.TransferExpired, "The transfer has expired.");
            if (count) transfer["numberofdownloads"] = (int)transfer["numberofdownloads"] + 1;
            return fileData[fileId];
        }

        JObject SendLogs(JObject a)
        {
            // Log files are kept in memory, with the user that sent them when one is logged in.
            var user = UserByToken((string)a["logintoken"]);
            logFiles.Add(new JObject { ["userid"] = user == null ? null : user["userid"], ["filename"] = a["filename"], ["content"] = a["content"], ["time"] = Now() });
            return new JObject { ["count"] = logFiles.Count };
        }

        // Web pages

        string LoginPage(HttpListenerContext context)
        {
            var request = context.Request;
            var returnUrl = request.QueryString["returnurl"];
            var error = "";
            if (request.HttpMethod == "POST")
            {
                var form = System.Web.HttpUtility.ParseQueryString(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                returnUrl = form["returnurl"];
                try
                {
                    var token = (string)Login(new JObject { ["email"] = form["email"], ["password"] = form["password"] })["logintoken"];
                    context.Response.Redirect(returnUrl + "?token=" + Uri.EscapeDataString(token));
                    return "";
                }
                catch (ApiError e)
                {
                    error = "<p>" + WebUtility.HtmlEncode(e.Message) + "</p>";
                }
            }
            return "<html><body><h1>Log in to Dorvelix</h1>" + error + "<form method=\"post\" action=\"/login\">" +
                   "<input type=\"hidden\" name=\"returnurl\" value=\"" + WebUtility.HtmlEncode(returnUrl) + "\"/>" +
                   "<p>Email <input name=\"email\"/></p><p>Password <input type=\"password\" name=\"password\"/></p>" +
                   "<p><input type=\"submit\" value=\"Log in\"/></p></form></body></html>";
        }

        string UpdateFeed()
        {
            var update = seed["update"];
            return new System.Xml.Linq.XElement("Settings",
                new System.Xml.Linq.XElement("NewestVersion", (string)update["newestversion"]),
                new System.Xml.Linq.XElement("DownloadUrl", (string)update["downloadurl"]),
                new System.Xml.Linq.XElement("NewestAutoUpdateVersion", (string)update["newestautoupdateversion"]),
                new System.Xml.Linq.XElement("AutoUpdateDownloadUrl", (string)update["autoupdatedownloadurl"])).ToString();
        }

        string TransferPage(string id)
        {
            var transfer = FindTransfer(id, null);
            if (!string.IsNullOrEmpty((string)transfer["password"]) || IsExpired(transfer)) return "<html><body><p>Open this transfer in SynoVel.</p></body></html>";
            var dto = TransferDto(transfer);
            return "<html><body><h1>" + WebUtility.HtmlEncode((string)dto["subject"]) + "</h1><ul>" +
                   string.Concat(dto["files"].Select(f => "<li><a href=\"" + WebUtility.HtmlEncode((string)f["downloadurl"]) + "\">" + WebUtility.HtmlEncode((string)f["filename"]) + "</a></li>")) +
                   "</ul></body></html>";
        }
    }
}
