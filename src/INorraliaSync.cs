using System.Web;

namespace BrileTra
{
    /// <summary>
    /// 同步登录策略 由配置 NorraliaSyncPath/NorraliaSync 指定实现
    /// </summary>
    public interface INorraliaSync
    {
        /// <summary>
        /// 是否强制登录 使用ucenter登录
        /// </summary>
        /// <param name="context">context</param>
        /// <returns>true如果需要验证</returns>
        bool IsForcedLogin(HttpContext context);
        /// <summary>
        /// 是否需要授权 基本用于过滤静态页面
        /// </summary>
        /// <param name="context">context</param>
        /// <returns>true如果需要验证</returns>
        bool IsAuthentication(HttpContext context);
        /// <summary>
        /// 同步登录接口
        /// </summary>
        /// <param name="context">context</param>
        /// <param name="res">登录结果</param>
        void AfterAuthentication(HttpContext context, UCenterApi.Result res);
    }
}
