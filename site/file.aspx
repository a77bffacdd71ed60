<%@ Page Language="C#" Inherits="article.file" %>
<%
    if (Request["w"] != null)
        DrawImage(Request["path"], int.Parse(Request["w"]), int.Parse(Request["h"]));
    else
        DownLoadFile(Request["path"]);
%>
