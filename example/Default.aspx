<%@ Page Language="C#" %>
<%@ Import Namespace="BrileTra" %>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        if (Request["do"] == "signout") UCenter.SignOut(Context);
        if (Request["do"] == "portal") UCenter.GotoPortal(Context);
    }
</script>
<html>
<body>
    <p>access token: <%= Server.HtmlEncode(UCenter.GetAccessToken(Context)) %></p>
    <p><a href="<%= Server.HtmlEncode(UCenter.GetSignoutUrl(Context, true)) %>">sign out</a>
       <a href="Default.aspx?do=portal">portal</a></p>
</body>
</html>
