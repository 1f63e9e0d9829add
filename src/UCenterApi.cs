/*
 * Calls the GetLoginResult SOAP operation through SoapHttpClientProtocol.Invoke and casts the
 * first element of the reply to Result, whose IsLogin field carries the sign-in state.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

namespace BrileTra.UCenterApi
{
    /// <summary>
    /// 服务端web服务客户端 handle/UCenter.asmx
    /// </summary>
    [WebServiceBinding(Name = "UCenterSoap", Namespace = "http://tempuri.org/")]
    public class UCenter : SoapHttpClientProtocol
    {
        /// <summary>
        /// 获取登录结果
        /// </summary>
        /// <param name="token">客户端令牌</param>
        /// <param name="accessToken">用户验证密钥</param>
        /// <returns>登录结果</returns>
        [SoapDocumentMethod("http://tempuri.org/GetLoginResult")]
        public Result GetLoginResult(string token, string accessToken)
        {
            // Invoke sends the arguments by position, so token must stay before accessToken to
            // match the remote operation.
            object[] results = Invoke("GetLoginResult", new object[] { token, accessToken });
            return (Result)results[0];
        }
    }

    /// <summary>
    /// 登录结果
    /// </summary>
    public class Result
    {
        public bool IsLogin;
    }
}
