<%@ WebHandler Language="C#" Class="MainHandler" %>
// Stand-in for the UCenter sign-in server (not the real one): signs visitors in without a form.
// Signed-in access tokens live in Application state, shared with UCenter.asmx.
using System;
using System.Configuration;
using System.Web;

public class MainHandler : IHttpHandler
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        HttpRequest req = context.Request;
        string site = ConfigurationManager.AppSettings["SiteUrl"].TrimEnd('/');
        string at = req["at"];
        switch (req["m"])
        {
            case "g":
                if (req["islogin"] == "1")
                {
                    at = "forcedLogin";
                }
                else
                {
                    at = Guid.NewGuid().ToString("N");
                    context.Application["at_" + at] = true;
                }
                context.Response.Redirect(site + "/syncapi.aspx?m=s&at=" + at + "&u=" + HttpUtility.UrlEncode(req["u"]));
                break;
            case "signout":
                context.Application.Remove("at_" + at);
                context.Response.Redirect(string.IsNullOrEmpty(req["u"]) ? "main.ashx?m=out&t=" + HttpUtility.UrlEncode(req["t"]) + "&at=" + HttpUtility.UrlEncode(at) : site + req["u"]);
                break;
            case "out":
                context.Response.ContentType = "text/plain";
                context.Response.Write("UCenter portal: " + (context.Application["at_" + at] != null ? "signed in" : "not signed in"));
                break;
        }
    }
}
