<%@ Page Language="C#" Inherits="article.replacetemp" ValidateRequest="false" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Text.RegularExpressions" %>
<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Blog</title>
<style type="text/css">
#week div, #days div { float: left; width: 24px; height: 20px; text-align: center; }
.time { font-family: Webdings; }
#days, #days br, #datelink { clear: both; }
.dateclass { background: #fc6; }
</style>
<script type="text/javascript">
function setpage(n) { var f = document.getElementById('pform'); f.page.value = n; f.submit(); }
</script>
</head>
<body>
<%
    DateTime start = DateTime.Now;
    int style;
    if (int.TryParse(Request["select"], out style))
        Session["style"] = style;
    string template = "";
    foreach (DataRow r in GetDataList("select * from temp where id in(select tempid from style)").Tables[0].Rows)
        template = r["template"].ToString();
    foreach (DataRow r in GetDataList("select * from temp where uit=1").Tables[0].Rows)
        if (r["id"].ToString() == Convert.ToString(Session["style"]))
            template = r["template"].ToString();
    if (Request["inc"] == "erro")
        template = Regex.Replace(template, "<temp:loop data=article[\\s\\S]*?<temp:page/>", returnerro());
    template = returncode(template).Replace("<temp:page/>", Request["id"] == null ? returnpage() : "");
    template = template.Replace("<temp:calendar/>", new article.calendar().returncaledar()).Replace("<temp:style/>", tempstyle());
    template = template.Replace("<temp:online/>", online()).Replace("<temp:footer/>", runtime());
    Response.Write(template.Replace("<temp:runtime/>", (DateTime.Now - start).TotalMilliseconds.ToString()));
%>
</body>
</html>
