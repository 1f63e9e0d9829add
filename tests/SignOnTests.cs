/*
 * Drives the sign-on flow with raw HttpWebRequest calls that never follow redirects on their own,
 * so tests can read the Location and Set-Cookie headers directly. Get is the single request path.
 * Location and Body each read one response and dispose it. Follow loops Get over 302 replies and
 * carries the __access_token cookie forward by ref. SignIn builds on Follow to obtain a token that
 * later tests send back as a cookie.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace BrileTra.Tests
{
    // Over HTTP against the example site and the UCenter stand-in that ./start test runs.
    public class SignOnTests
    {
        const string Site = "http://localhost:8080/";

        static HttpWebResponse Get(string url, string token = null, string forwardedFor = null)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are left unfollowed so each 302 and its Location can be asserted.
            req.AllowAutoRedirect = false;
            if (token != null) req.Headers["Cookie"] = "__access_token=" + token;
            if (forwardedFor != null) req.Headers["X-Forwarded-For"] = forwardedFor;
            // GetResponse throws WebException on error statuses, and returning e.Response lets a
            // test assert a 404 instead of failing.
            try { return (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { return (HttpWebResponse)e.Response; }
        }

        static string Location(string url, string token = null, string forwardedFor = null)
        {
            using (HttpWebResponse res = Get(url, token, forwardedFor)) return res.Headers["Location"];
        }

        static string Body(HttpWebResponse res)
        {
            // Body disposes res, so a response passed to it cannot be used afterwards.
            using (res) using (StreamReader r = new StreamReader(res.GetResponseStream())) return r.ReadToEnd();
        }

        // Follows the redirects as a browser would, keeping the __access_token cookie by hand.
        static HttpWebResponse Follow(string url, ref string token)
        {
            // Ten hops bound the loop, so a redirect cycle ends in InvalidOperationException
            // instead of hanging.
            for (int i = 0; i < 10; i++)
            {
                HttpWebResponse res = Get(url, token);
                // A missing Set-Cookie becomes an empty string, so the match fails and the
                // previous token is kept.
                Match set = Regex.Match(res.Headers["Set-Cookie"] ?? "", "__access_token=([^;]*)");
                if (set.Success) token = set.Groups[1].Value;
                // Only 302 Found counts as a redirect, and any other status is returned as the
                // final response.
                if (res.StatusCode != HttpStatusCode.Found) return res;
                // Location may be relative, such as /Default.aspx, so it is resolved against the
                // current url.
                url = new Uri(new Uri(url), res.Headers["Location"]).ToString();
                // Each intermediate response is closed before the next request is made.
                res.Close();
            }
            throw new InvalidOperationException("too many redirects");
        }

        static string SignIn()
        {
            string token = null;
            // The final page is only closed, because the token captured along the redirects is the
            // result.
            Follow(Site + "Default.aspx", ref token).Close();
            return token;
        }

        [Fact]
        public void ProtectedPagesGoToTheUCenterToSignIn()
        {
            // An unsigned visit carries the return path URL-encoded, /Default.aspx becoming
            // %2fDefault.aspx, along with islogin=0.
            Assert.Equal(UCenter.UCenterApi + "?m=g&t=" + UCenter.UCenterToken + "&islogin=0&u=%2fDefault.aspx", Location(Site + "Default.aspx"));
            Assert.StartsWith(UCenter.UCenterApi_In + "?m=g", Location(Site + "Default.aspx", null, "172.20.0.9, 203.0.113.5"));
            // readme.txt gets a plain 404 and no redirect.
            using (HttpWebResponse res = Get(Site + "readme.txt")) Assert.Equal(HttpStatusCode.NotFound, res.StatusCode);
        }

        [Fact]
        public void SyncApiGetAnswersTheSiteTokenOnly()
        {
            Assert.Equal(UCenter.UCenterToken, Body(Get(Site + "syncapi.aspx?m=g&t=" + UCenter.UCenterToken)));
            // An unknown t yields an empty body.
            Assert.Equal("", Body(Get(Site + "syncapi.aspx?m=g&t=other")));
        }

        [Fact]
        public void SyncApiSetKeepsTheTokenAndReturnsToLocalPagesOnly()
        {
            using (HttpWebResponse res = Get(Site + "syncapi.aspx?m=s&at=abc&u=%2fDefault.aspx%3fx%3d1"))
            {
                Assert.Equal("/Default.aspx?x=1", res.Headers["Location"]);
                Assert.Contains("__access_token=abc", res.Headers["Set-Cookie"]);
            }
            // Absolute, protocol-relative and backslash forms of u are each expected to fall back
            // to /.
            foreach (string u in new[] { "http://other.example/", "//other.example/", "\\\\other.example/" })
            {
                Assert.Equal("/", Location(Site + "syncapi.aspx?m=s&at=abc&u=" + WebUtility.UrlEncode(u)));
            }
        }

        [Fact]
        public void SignInEndsOnThePage()
        {
            string token = null;
            using (HttpWebResponse res = Follow(Site + "Default.aspx", ref token))
            {
                Assert.Equal(HttpStatusCode.OK, res.StatusCode);
                Assert.NotNull(res.Headers["P3P"]);
                Assert.Contains("access token: " + token, Body(res));
            }
            // An unrecognised cookie value is sent back to sign in.
            Assert.StartsWith(UCenter.UCenterApi + "?m=g", Location(Site + "Default.aspx", "unknown"));
            // forcedLogin lets a page be seen unsigned only where the policy does not force the login
            Assert.StartsWith(UCenter.UCenterApi + "?m=g&t=" + UCenter.UCenterToken + "&islogin=0", Location(Site + "Default.aspx", "forcedLogin"));
        }

        [Fact]
        public void SignOutForgetsTheToken()
        {
            string token = SignIn();
            string page = Body(Get(Site + "Default.aspx", token));
            // The page encodes & as &amp; inside the href, so the link is decoded before
            // comparing.
            string signout = WebUtility.HtmlDecode(Regex.Match(page, "href=\"([^\"]*)\">sign out").Groups[1].Value);
            Assert.Equal(UCenter.UCenterApi + "?m=signout&t=" + UCenter.UCenterToken + "&at=" + token + "&u=%2fDefault.aspx", signout);
            // Following the sign-out link returns the browser to the page named in u.
            Assert.Equal(Site + "Default.aspx", Location(signout, token));
            // After sign-out, the same token no longer opens the page.
            Assert.StartsWith(UCenter.UCenterApi + "?m=g", Location(Site + "Default.aspx", token));
        }

        [Fact]
        public void PortalGoesToTheUCenterWithTheToken()
        {
            string token = SignIn();
            // do=portal redirects with m=out and the signed-in token as at.
            Assert.Equal(UCenter.UCenterApi + "?m=out&t=" + UCenter.UCenterToken + "&at=" + token, Location(Site + "Default.aspx?do=portal", token));
        }
    }
}
