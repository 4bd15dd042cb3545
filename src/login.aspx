<%@ Page Language="C#" %>
<script runat="server">
void Page_Load(object s, EventArgs e)
{
    if (Request.HttpMethod == "POST" && FormsAuthentication.Authenticate(Request.Form["user"], Request.Form["password"]))
        FormsAuthentication.RedirectFromLoginPage(Request.Form["user"], false);
}
</script>
<form method="post"><input name="user" /> <input name="password" type="password" /> <input type="submit" /></form>
