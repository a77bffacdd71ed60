<%@ Page Language="C#" Inherits="article.piccode" %>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    if (Request["img"] != null)
    {
        draimg();
        Response.End();
    }
    if (Request["out"] == "1")
    {
        checkout();
        gourl(foderpath());
    }
    if (Request.HttpMethod == "POST")
    {
        if (Session["pcnum"] == null || Request.Form["code"] != Session["pcnum"].ToString())
            erro("验证码错误");
        checklogin(Request.Form["username"], Request.Form["password"], int.Parse(Request.Form["days"]));
        erro("用户名或密码错误");
    }
}
</script>
<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Login</title>
</head>
<body>
<form method="post" action="login.aspx">
<p>User: <input name="username" /></p>
<p>Password: <input name="password" type="password" /></p>
<p>Code: <input name="code" size="4" /> <img src="login.aspx?img=<%= DateTime.Now.Ticks %>" alt="code" /></p>
<p>Stay logged in: <select name="days"><option value="1">1 day</option><option value="7">7 days</option><option value="30">30 days</option><option value="365">1 year</option></select></p>
<p><input type="submit" value="Login" /> <a href="index.aspx">Blog</a></p>
</form>
</body>
</html>
