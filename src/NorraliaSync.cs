using System;
using System.Web;
using System.IO;

namespace BrileTra
{
    public class NorraliaSync : INorraliaSync
    {
        /// <summary>
        /// 是否强制登录 使用ucenter登录
        /// </summary>
        /// <param name="context">context</param>
        /// <returns>true如果需要验证</returns>
        public bool IsForcedLogin(HttpContext context)
        {
            // Always true, so redirects carry islogin=0, and a "forcedLogin" token never lets an
            // unauthenticated request through.
            return true;
        }
        /// <summary>
        /// 是否需要授权 基本用于过滤静态页面
        /// </summary>
        /// <param name="context">context</param>
        /// <returns>true如果需要验证</returns>
        public bool IsAuthentication(HttpContext context)
        {
            // Only .aspx requests go through the sign-on check; the lowercase comparison also
            // catches ".ASPX". Static files and .ashx requests are skipped.
            string fileExtends = Path.GetExtension(context.Request.FilePath).ToLower();
            if (fileExtends == ".aspx") return true;
            return false;
        }
        /// <summary>
        /// 同步登录接口
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="res">登录结果</param>
        public void AfterAuthentication(HttpContext context, UCenterApi.Result res)
        {

        }
    }
}
