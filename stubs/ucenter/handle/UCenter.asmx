<%@ WebService Language="C#" Class="UCenter" %>
// Stand-in for the UCenter sign-in server (not the real one): the web service that checks an access token.
using System.Configuration;
using System.Web.Services;

[WebService(Namespace = "http://tempuri.org/")]
public class UCenter : WebService
{
    [WebMethod]
    public Result GetLoginResult(string token, string accessToken)
    {
        Result res = new Result();
        res.IsLogin = token == ConfigurationManager.AppSettings["SiteToken"] && Application["at_" + accessToken] != null;
        return res;
    }
}

public class Result
{
    public bool IsLogin;
}
