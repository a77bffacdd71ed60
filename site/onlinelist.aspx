<%@ Page Language="C#" Inherits="article.function" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.Common" %>
<script runat="server">
void Page_Load(object sender, EventArgs e)
{
    DbCommand cmd = myconntion().CreateCommand();
    cmd.CommandText = "select ip,rurl,browser,system,starttime,endtime from vister order by id desc";
    if (Request["type"] == "online")
        cmd.CommandText = "select ip,rurl,browser,system,starttime,endtime from vister where isonline=1 order by id desc";
    else if (Request["d"] != null)
    {
        cmd.CommandText = "select ip,rurl,browser,system,starttime,endtime from vister where datediff('d',starttime,?)=0 order by id desc";
        DbParameter day = cmd.CreateParameter();
        day.Value = Request["d"];
        cmd.Parameters.Add(day);
    }
    DataTable rows = new DataTable();
    rows.Load(cmd.ExecuteReader(CommandBehavior.CloseConnection));
    list.DataSource = rows;
    list.DataBind();
}
</script>
<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Visitors</title>
</head>
<body>
<p><a href="index.aspx">Blog</a> | <a href="onlinelist.aspx?type=all">all</a> | <a href="onlinelist.aspx?type=online">online</a></p>
<asp:GridView id="list" runat="server" />
</body>
</html>
