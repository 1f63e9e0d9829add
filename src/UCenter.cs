/*
 * Reads the client token and server addresses once from the DLL config, and builds redirects to
 * the central server's main.ashx handler for returning to the portal and for signing out. Each URL
 * uses the inner address for a private client IP and the outer one otherwise. Each also carries
 * the action m, this client's token as t, and the __access_token cookie value as at, which is
 * empty when the cookie is missing. The sign-out overloads differ only in whether they append a
 * return path u, and what it contains.
 */
using System;
using System.Web;

namespace BrileTra
{
    public class UCenter
    {
        public static string UCenterToken; //客户端令牌 config
        /// <summary>
        /// 服务端地址
        /// </summary>
        public static string UCenterUrl;
        /// <summary>
        /// 服务端接口
        /// </summary>
        public static string UCenterApi;

        /// <summary>
        /// 内网服务端地址
        /// </summary>
        public static string UCenterUrl_In;
        /// <summary>
        /// 内网服务端接口
        /// </summary>
        public static string UCenterApi_In;


        /// <summary>
        /// 静态方法 创建实例时 初始化配置参数
        /// </summary>
        static UCenter()
        {
            // This runs once, before any member is first used. A missing key makes the setting
            // null, so reading Value throws and the type fails to initialise. TrimEnd stops a
            // configured URL ending in "/" from producing a double slash.
            UCenterToken = Common.CurrentDllConfiguration.AppSettings.Settings["UCenterToken"].Value;
            UCenterUrl = Common.CurrentDllConfiguration.AppSettings.Settings["UCenterUrl"].Value;
            UCenterApi = UCenterUrl.TrimEnd('/') + "/handle/main.ashx";

            UCenterUrl_In = Common.CurrentDllConfiguration.AppSettings.Settings["UCenterUrl_In"].Value;
            UCenterApi_In = UCenterUrl_In.TrimEnd('/') + "/handle/main.ashx";
        }
        
        /// <summary>
        /// 是否已验证
        /// </summary>
        public static bool IsUCenterAuth
        {
            get
            {
                // True for any token except the empty string.
                return UCenter.UCenterToken != "";
            }
        }
        /// <summary>
        /// 获取用户验证密钥
        /// </summary>
        /// <param name="context">context</param>
        /// <returns>验证密钥 字符串</returns>
        public static string GetAccessToken(HttpContext context)
        {
            HttpCookie my = context.Request.Cookies["__access_token"];
            return my == null ? "" : my.Value;
        }
        /// <summary>
        /// 返回web门户
        /// </summary>
        /// <param name="context">context</param>
        public static void GotoPortal(HttpContext context)
        {
            HttpCookie my = context.Request.Cookies["__access_token"];
            // Response.Redirect ends the current response, so code after a call to this method
            // does not run.
            context.Response.Redirect((Common.IsNeiWang(Common.GetClientIp(context.Request)) ? UCenterApi_In : UCenterApi) + "?m=out&t=" + UCenterToken + "&at=" + (my == null ? "" : my.Value));
        }
        /// <summary>
        /// 注销当前用户相关cookie url
        /// </summary>
        /// <param name="context">context</param>
        public static void SignOut(HttpContext context)
        {
            SignOut(context, false);
        }
        /// <summary>
        /// 注销当前用户相关cookie url
        /// </summary>
        /// <param name="context">context</param>		
        public static void SignOut(HttpContext context, bool isback)
        {
            HttpCookie my = context.Request.Cookies["__access_token"];
            // An application at the site root has ApplicationPath "/" (length 1) and keeps the
            // whole path and query. Otherwise the prefix is cut, so "/app/x.aspx?y=1" under "/app"
            // becomes "/x.aspx?y=1".
            string url = context.Request.ApplicationPath.Length == 1 ? context.Request.Url.PathAndQuery : context.Request.Url.PathAndQuery.Substring(context.Request.ApplicationPath.Length);
            // When isback is false, u is left out entirely.
            context.Response.Redirect((Common.IsNeiWang(Common.GetClientIp(context.Request)) ? UCenterApi_In : UCenterApi) + "?m=signout&t=" + UCenterToken + "&at=" + (my == null ? "" : my.Value) + (isback ? "&u=" + context.Server.UrlEncode(url) : ""));
        }

        /// <summary>
        /// 注销当前用户相关cookie url
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="url">注销后返回的url</param>	
        public static void SignOut(HttpContext context, string url)
        {
            HttpCookie my = context.Request.Cookies["__access_token"];
            // The return url is URL-encoded and always sent, even when empty.
            context.Response.Redirect((Common.IsNeiWang(Common.GetClientIp(context.Request)) ? UCenterApi_In : UCenterApi) + "?m=signout&t=" + UCenterToken + "&at=" + (my == null ? "" : my.Value) + "&u=" + context.Server.UrlEncode(url));
        }

        public static string GetSignoutUrl(HttpContext context)
        {
            // The empty string selects the string overload, so the URL ends with an empty u,
            // unlike SignOut(context, false).
            return GetSignoutUrl(context, "");
        }

        public static string GetSignoutUrl(HttpContext context, bool isback)
        {
            string url = context.Request.ApplicationPath.Length == 1 ? context.Request.Url.PathAndQuery : context.Request.Url.PathAndQuery.Substring(context.Request.ApplicationPath.Length);
            return GetSignoutUrl(context, isback ? url : "");
        }

        public static string GetSignoutUrl(HttpContext context, string url)
        {
            HttpCookie my = context.Request.Cookies["__access_token"];
            // Builds the same URL that SignOut(context, url) redirects to, but returns it instead.
            return (Common.IsNeiWang(Common.GetClientIp(context.Request)) ? UCenterApi_In : UCenterApi) + "?m=signout&t=" + UCenterToken + "&at=" + (my == null ? "" : my.Value) + "&u=" + context.Server.UrlEncode(url);
        }


    }
}
