<%@ Page Language="C#" Inherits="article.file" ValidateRequest="false" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
string msg = "", text = "";
void Page_Load(object sender, EventArgs e)
{
    checklogin(1);
    bindclass(classid);
    string path = Request.Form["path"];
    switch (Request.Form["act"])
    {
        case "post":
            DataSet ds = GetDataList("select * from article where 1=0");
            DataRow row = ds.Tables[0].NewRow();
            row["title"] = Request.Form["title"];
            row["classid"] = int.Parse(Request.Form["classid"]);
            row["content"] = Request.Form["content"];
            row["ubb"] = Request.Form["ubb"] == "1" ? 1 : 0;
            row["username"] = Request.Cookies["users"]["uname"];
            ds.Tables[0].Rows.Add(row);
            updatetb(ds, "select * from article");
            restcount();
            msg = "posted: " + Server.HtmlEncode(Request.Form["title"]);
            break;
        case "upload":
            HttpPostedFile upfile = Request.Files["upfile"];
            string saved = savefile(Request.Form["folder"], upfile);
            msg = "uploaded: <a href=\"../file.aspx?path=" + Server.UrlEncode(saved) + "\">" + saved + "</a> " + showsize(upfile.ContentLength);
            break;
        case "read":
            text = readfile(path);
            break;
        case "save":
            makefile(path.Substring(0, path.LastIndexOf('/') + 1), path.Substring(path.LastIndexOf('/') + 1), Request.Form["text"]);
            msg = "saved: " + path;
            break;
        case "delfile":
            delfile(path);
            msg = "deleted: " + path;
            break;
        case "delfolder":
            delfolder(path);
            msg = "deleted: " + path;
            break;
        case "recount":
            restcount();
            msg = "recounted";
            break;
    }
}
</script>
<html>
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>Admin</title>
<script type="text/javascript">
function chekcimg(i) { document.getElementById('content').value += '[face=' + i + ']'; }
</script>
</head>
<body>
<p><a href="../index.aspx">Blog</a> | <a href="../login.aspx?out=1">Log out</a></p>
<p><b><%= msg %></b></p>
<form id="form1" runat="server" enctype="multipart/form-data">
<h3>Post an article</h3>
<p>Title: <input name="title" size="60" /> Class: <asp:DropDownList ID="classid" runat="server" /></p>
<p><%= face(10, 10) %><br /><textarea id="content" name="content" rows="10" cols="80"></textarea></p>
<p><label><input type="checkbox" name="ubb" value="1" checked="checked" /> UBB</label> <button name="act" value="post">Post</button></p>
<h3>Upload</h3>
<p>File: <input type="file" name="upfile" /> Folder (empty for upload/&lt;type&gt;, or like /upload/mine): <input name="folder" /> <button name="act" value="upload">Upload</button></p>
<h3>Files</h3>
<p>Path (like /upload/text/a.txt): <input name="path" size="50" value="<%= Server.HtmlEncode(Request.Form["path"] ?? "") %>" />
<button name="act" value="read">Read</button> <button name="act" value="save">Save</button>
<button name="act" value="delfile">Delete file</button> <button name="act" value="delfolder">Delete folder</button></p>
<p><textarea name="text" rows="10" cols="80"><%= Server.HtmlEncode(text) %></textarea></p>
<h3>Counts</h3>
<p><button name="act" value="recount">Recount</button></p>
</form>
</body>
</html>
