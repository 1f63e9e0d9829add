/*
 * An ASP.NET module that ties each request to the central login server. At request start, it
 * answers that server's callbacks to any file named with "syncapi": m=g echoes the token, and m=s
 * stores the issued access token in the __access_token cookie. Before a handler runs, it loads the
 * configured INorraliaSync implementation and, for requests that need it, checks the cookie
 * against the UCenter web service. When no login is found, it redirects to the server. The UCenter
 * statics and the cookie are the state shared with the rest.
 */
using System;
using System.Web;
using System.Reflection;
using System.Web.SessionState;

namespace BrileTra
{
    public class UCenterHttpModule : IHttpModule, IRequiresSessionState
    {


        #region IHttpModule 成员

        void IHttpModule.Dispose()
        {

        }

        void IHttpModule.Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
            context.PreRequestHandlerExecute += new EventHandler(context_PreRequestHandlerExecute);
        }

        #endregion

        void context_BeginRequest(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            if (context == null)
            {
                return;
            }
            string url = context.Request.Url.ToString();
            // Only the last path segment, with the query removed and lowercased, is tested.
            string fn = System.IO.Path.GetFileName(url.Split('?')[0]).ToLower();
            if (fn.IndexOf("syncapi") >= 0)
            {
                // The body holds the token only when t matches it. The response ends either way,
                // so no page runs.
                if (context.Request["m"] == "g")
                {
                    string t = context.Request["t"];
                    if (UCenter.UCenterToken == t)
                    {
                        context.Response.Write(UCenter.UCenterToken);
                    }
                    context.Response.End();
                }
                else if (context.Request["m"] == "s")
                {
                    string accessToken = context.Request["at"];
                    HttpCookie cookie = context.Request.Cookies["__access_token"];
                    if (cookie == null)
                    {
                        cookie = new HttpCookie("__access_token");
                    }
                    // The cookie lasts one hour, after which the next guarded request repeats the
                    // handshake.
                    cookie.Expires = DateTime.Now.AddHours(1);
                    cookie.Value = accessToken;
                    context.Response.Cookies.Add(cookie);
                    string u = context.Server.UrlDecode(context.Request["u"]);
                    // An absent u, or one that IsLocalUrl rejects, sends the browser to the site
                    // root instead.
                    context.Response.Redirect(IsLocalUrl(u) ? u : "/");
                }
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            foreach (char c in url)
            {
                if (char.IsControl(c))
                {
                    return false;
                }
            }
            // Normalising backslashes means "\\x" is judged as "//x" and refused.
            string u = url.TrimStart().Replace('\\', '/');
            if (u.StartsWith("//"))
            {
                return false;
            }
            // Text without a colon counts as relative. With a colon, it passes only if "/", "?" or
            // "#" comes before the colon, so "/a:b" passes and "x:y" fails.
            int colon = u.IndexOf(':');
            if (colon < 0)
            {
                return true;
            }
            int sep = u.IndexOfAny(new char[] { '/', '?', '#' });
            return sep >= 0 && sep < colon;
        }

        void context_PreRequestHandlerExecute(object sender, EventArgs e)
        {
            HttpContext context = ((HttpApplication)sender).Context;
            if (context == null)
            {
                return;
            }

            INorraliaSync sync;
            // This is resolved on every request. NorraliaSyncPath names the assembly to load, and
            // NorraliaSync names the type to instantiate.
            string NorraliaSyncPath = Common.CurrentDllConfiguration.AppSettings.Settings["NorraliaSyncPath"].Value;
            string NorraliaSync = Common.CurrentDllConfiguration.AppSettings.Settings["NorraliaSync"].Value;
            Assembly NorraliaSyncAssembly = System.Reflection.Assembly.Load(NorraliaSyncPath);
            sync = (INorraliaSync)NorraliaSyncAssembly.CreateInstance(NorraliaSync);
            if (sync.IsAuthentication(context))
            {
                string UCenterUrlSy = "";
                string UCenterApiSy = "";
                if (Common.IsNeiWang(Common.GetClientIp(context.Request)))
                {
                    UCenterUrlSy = UCenter.UCenterUrl_In;
                    UCenterApiSy = UCenter.UCenterApi_In;
                }
                else
                {
                    UCenterUrlSy = UCenter.UCenterUrl;
                    UCenterApiSy = UCenter.UCenterApi;
                }
                UCenterApi.UCenter service = new UCenterApi.UCenter();
                service.Url = UCenterUrlSy.TrimEnd('/') + "/handle/UCenter.asmx";

                // Redirect ends the request, so the cookie read below runs only when the cookie
                // exists. islogin is "0" when login is forced and "1" otherwise.
                if (context.Request.Cookies["__access_token"] == null)
                {
                    string url = context.Request.Url.PathAndQuery;
                    context.Response.Redirect(UCenterApiSy + "?m=g&t=" + UCenter.UCenterToken + "&islogin=" + (sync.IsForcedLogin(context) ? "0" : "1") + "&u=" + context.Server.UrlEncode(url));
                }
                string accessToken = context.Request.Cookies["__access_token"].Value;

                UCenterApi.Result res = service.GetLoginResult(UCenter.UCenterToken, accessToken);

                // A user who is not logged in is always redirected, except when the token is the
                // literal "forcedLogin" and login is not forced.
                if (!res.IsLogin && (accessToken != "forcedLogin" || sync.IsForcedLogin(context)))
                {
                    string url = context.Request.Url.PathAndQuery;
                    context.Response.Redirect(UCenterApiSy + "?m=g&t=" + UCenter.UCenterToken + "&islogin=" + (sync.IsForcedLogin(context) ? "0" : "1") + "&u=" + context.Server.UrlEncode(url));
                }
                if (accessToken == "forcedLogin")
                {
                    HttpCookie cookie = context.Request.Cookies["__access_token"];
                    if (cookie == null)
                    {
                        cookie = new HttpCookie("__access_token");
                    }
                    // Expiring the "forcedLogin" cookie in the past drops it, so it admits only
                    // this one request.
                    cookie.Expires = DateTime.Now.AddHours(-1);
                    cookie.Value = null;
                    context.Response.Cookies.Add(cookie);
                }
                context.Response.AddHeader("P3P", "CP=\"NON DSP COR CURa ADMa DEVa TAIa PSAa PSDa IVAa IVDa CONa HISa TELa OTPa OUR UNRa IND UNI COM NAV INT DEM CNT PRE LOC\"");
                // The implementation receives the login result before the page handler runs.
                sync.AfterAuthentication(context, res);
            }

        }



    }
}
