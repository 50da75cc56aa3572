// Part of the stand-in for the Dorvelix API client library.
using System.IO;
using System.Net;
using System.Text;
using DorvelixPublicCommon.Api;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static DorvelixPublicCommon.PublicCommonConst;

namespace DorvelixPublicCommon.Communication
{
    public static class Http
    {
        public static string Get(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }

        /// <summary>
        /// Calls an API method of the service with the arguments as JSON and returns its answer.
        /// An answer whose responsestatus is not OK is thrown as a DorvelixApiException.
        /// </summary>
        public static JObject Call(DorvelixEnvironment environment, string method, object arguments)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(arguments));
            return Send(EnvToHost(environment) + "/api/" + method, "application/json", body);
        }

        public static T Call<T>(DorvelixEnvironment environment, string method, object arguments)
        {
            return Call(environment, method, arguments).ToObject<T>();
        }

        /// <summary>
        /// Posts a body to a URL of the service and returns the answer, as Call does.
        /// </summary>
        public static JObject Send(string url, string contentType, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return CheckAnswer(JObject.Parse(reader.ReadToEnd()));
            }
        }

        public static JObject CheckAnswer(JObject answer)
        {
            if ((string)answer["responsestatus"] != "OK")
            {
                throw new DorvelixApiException((DorvelixApiStatusCodes)(int)answer["errorid"], (string)answer["errormessage"]);
            }
            return answer;
        }
    }
}
