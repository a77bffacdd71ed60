<%@ Page Language="C#" Inherits="article.replacetemp" %>
<%@ Import Namespace="System.Data" %>
<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Blog</title>
</head>
<body>
<%
    string template = "";
    foreach (DataRow r in GetDataList("select * from temp where id in(select tempid from style)").Tables[0].Rows)
        template = r["template"].ToString();
    Response.Write(returncode(template));
%>
</body>
</html>
