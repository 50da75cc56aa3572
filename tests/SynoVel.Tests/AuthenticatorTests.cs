/*
 * Checks logins against the server process that the shared "server" fixture starts. A correct
 * login gives a token that GetUser accepts. A wrong password fills responsestatus and errormessage
 * but leaves the token null. The browser login is completed by the test itself acting as the
 * browser.
 */
using System.IO;
using System.Net;
using System.Text;
using SynoVel.Util;
using Xunit;

namespace SynoVel.Tests
{
    [Collection("server")]
    public class AuthenticatorTests
    {
        [Fact]
        public void LoginGivesATokenThatGetsTheUser()
        {
            var authenticator = new Authenticator();
            var login = authenticator.Login("pro@example.com", "pro-password");
            Assert.False(string.IsNullOrEmpty(login.logintoken));
            var user = authenticator.GetUser(login.logintoken);
            Assert.Equal("OK", user.responsestatus);
            Assert.Equal("pro@example.com", user.user.email);
        }

        [Fact]
        public void WrongPasswordGivesAnErrorResponseWithTheStatus()
        {
            var login = new Authenticator().Login("pro@example.com", "wrong");
            Assert.Equal("InvalidLogin", login.responsestatus);
            Assert.Null(login.logintoken);
            Assert.False(string.IsNullOrEmpty(login.errormessage));
        }

        [Fact]
        public void BrowserLoginReturnsTheTokenThatThePageHandsBack()
        {
            // The callback receives the login page address. The returned token is only checked
            // after the callback's form post has finished.
            var token = DorvelixAuthenticator.OpenBrowserWithDorvelixLogin(loginPage =>
            {
                // The test is the browser: it reads the login page and posts its form.
                var page = new WebClient().DownloadString(loginPage);
                Assert.Contains("name=\"password\"", page);
                // Everything after "returnurl=" is taken as the return address, so this relies on
                // it being the last query parameter. It is decoded here and encoded again for the
                // form body.
                var returnUrl = WebUtility.UrlDecode(loginPage.Substring(loginPage.IndexOf("returnurl=") + "returnurl=".Length));
                var form = "email=business%40example.com&password=business-password&returnurl=" + WebUtility.UrlEncode(returnUrl);
                // The form is posted to the page address with its query string cut off.
                var request = (HttpWebRequest)WebRequest.Create(loginPage.Substring(0, loginPage.IndexOf('?')));
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                var body = Encoding.UTF8.GetBytes(form);
                using (var stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                using (var answer = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    Assert.Contains("logged in", answer.ReadToEnd());
                }
            });
            // The token must resolve to the account whose credentials the form posted, which shows
            // it came from this login and not from an earlier one.
            Assert.Equal("business@example.com", new Authenticator().GetUser(token).user.email);
        }
    }
}
