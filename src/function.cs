/*
 * Shared helpers for the site's ASP.NET pages: alert scripts, redirects, path building, and SQL
 * against an Access database file through Jet OLE DB. Every data method opens its own connection
 * through myconntion. Failures are written into the response instead of being thrown. Counters,
 * category lookup and login checks are built on read and update. Login state lives in a "users"
 * cookie holding uname, the hashed upass and check. check() re-reads the user row and returns its
 * chek level, and checklogin(int) compares that level against a minimum. Failed checks go through
 * goerro, which stores the message in an "erro" cookie that returnerro later reads once and
 * clears.
 */
using System;
using System.Globalization; //加相关声明
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
namespace article
{
    //以下为公共函数
    public class function : System.Web.UI.Page //要包含page属性
    {
        /// <summary>
        /// 提示方法
        /// </summary>
        public void erro(string str) //提示方法
        {
            // Clearing the buffer first makes the script the only output, and End stops the page
            // so nothing after it is rendered.
            Response.Clear(); 
            Response.Write("<script language=javascript>");
            // After the alert is dismissed the browser steps back one entry in its history.
            Response.Write("alert('" + str + "');location='javascript:history.back(1)'");
            Response.Write("</script>");
            Response.End();
        }
        /// <summary>
        /// en-us格式化
        /// </summary>
        public string endate(DateTime date, string d)
        {
            // Passing false ignores user overrides of the culture, so month and day names always
            // come out in fixed English whatever the server settings.
            CultureInfo ci = new CultureInfo("en-US", false);
            return date.ToString(d, ci);
        }
        /// <summary>
        /// 页面转向
        /// </summary>
        public void gourl(string str)
        {
            // Response.Redirect(string) ends the response, so statements after a call to gourl do
            // not run.
            Response.Redirect(str);
        }
        /// <summary>
        /// 取得虚拟路径
        /// </summary>
        public string foderpath()
        {
            // ApplicationPath is "/" at the site root and "/app" in a virtual directory. Appending
            // "/" gives "//" or "/app/", and the Replace collapses the first to "/", so the result
            // always ends in exactly one slash.
            string strAppPath = HttpContext.Current.Request.ApplicationPath + "/";
            strAppPath = strAppPath.Replace("//", "/");
            return strAppPath;
        }
        /// <summary>
        /// 打开连接
        /// </summary>
        public OleDbConnection myconntion()
        {
            // The "mdbpath" setting is relative to the application root, and MapPath turns it into
            // the physical file path of the database.
            string dbpath = Server.MapPath(foderpath() + ConfigurationSettings.AppSettings["mdbpath"]);
            string connectionSTR = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + dbpath + "";
            OleDbConnection conn = new OleDbConnection(connectionSTR);
            try
            {
                conn.Open();
            }
            catch (Exception e)
            {
                // On failure the message is written and the unopened connection is still returned,
                // so the caller's command is what fails next.
                Response.Write(e.Message);
            }
            return conn;
        }
        /// <summary>
        /// 执行sql语句,返回一个DataSet
        /// </summary>
        public DataSet GetDataList(string str)
        {
            OleDbConnection conn = myconntion();
            OleDbDataAdapter oda = new OleDbDataAdapter(str, conn);
            DataSet ds = new DataSet();
            try
            {
                oda.Fill(ds);
            }
            catch (Exception e)
            {
                // The failing SQL text is written with the message, and the DataSet is returned
                // empty or partly filled.
                Response.Write(str + ":" + e.Message);
            }
            // A DataSet is disconnected once filled, so the connection can be closed before it is
            // returned.
            conn.Close();
            return ds;
        }
        /// <summary>
        /// 打开datareader指针
        /// </summary>
        public OleDbDataReader read(string str)
        {
            OleDbConnection conn = myconntion();
            OleDbCommand cmd = new OleDbCommand(str, conn);
            OleDbDataReader data = null;
            try
            {
                // With CloseConnection, closing the reader also closes the connection, so callers
                // must Close the reader. On failure the method returns null after closing the
                // connection itself.
                data = cmd.ExecuteReader(CommandBehavior.CloseConnection);//采用了快速关闭连接的方式
            }
            catch (Exception e)
            {
                Response.Write(str + ":" + e.Message);
                conn.Close();
            }
            return data;
        }
        /// <summary>
        /// 执行insert,update等不返回值的操作
        /// </summary>
        public void update(string str)
        {
            OleDbConnection conn = myconntion();
            OleDbCommand cmd = new OleDbCommand(str, conn);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                Response.Write(str + ":" + e.Message);
            }
            conn.Close();
        }

        /// <summary>
        /// 更新DataSet
        /// </summary>
        public void updatetb(DataSet ds, string str)
        {
            OleDbConnection conn = myconntion();
            OleDbDataAdapter oda = new OleDbDataAdapter(str, conn);
            // The command builder derives INSERT, UPDATE and DELETE commands from the SELECT in
            // str. Update then applies the added, changed and deleted rows of ds through them.
            OleDbCommandBuilder builder = new OleDbCommandBuilder(oda);
            try
            {
                oda.Update(ds);
            }
            catch (Exception e)
            {
                Response.Write(e.Message);
            }
            conn.Close();

        }
        /// <summary>
        /// 更新计数
        /// </summary>
        public void countmeb(string table, string column)
        {
            // count(*) yields one row with one column, so data[0] is the row count.
            OleDbDataReader data = read("select count(*) from " + table + "");
            if (data.Read())
            {
                // The UPDATE has no WHERE clause, so the column is set on every row of counts.
                update("update counts set " + column + "=" + data[0] + "");
            }
            data.Close();
        }
        /// <summary>
        /// 错误重新计数
        /// </summary>
        public void restcount()
        {
            // Recomputes the three stored counters from the actual table sizes.
            countmeb("article", "articles");
            countmeb("users", "users");
            countmeb("comment", "comments");
        }
        /// <summary>
        /// 返回分类名称
        /// </summary>
        public string classname(int classid)
        {
            string str;
            // An unknown id gives an empty string rather than null.
            OleDbDataReader data = read("select * from class where id=" + classid + "");
            if (data.Read())
                str = data["classname"].ToString();
            else
                str = "";
            data.Close();
            return str;
        }
        /// <summary>
        /// 计算当前页到共有页
        /// </summary>
        public string makepage(int repage, int counts, int pagesiz)
        {
            int ttpage;
            // This is ceiling division: 25 items at 10 per page give 3 pages, and 0 items give 0
            // pages.
            if (counts % pagesiz == 0)
                ttpage = counts / pagesiz;
            else
                ttpage = counts / pagesiz + 1;
            int cpage;
            // cpage is the zero-based block of ten pages holding repage. Page 10 gives 0 (pages
            // 1–10) and page 11 gives 1 (pages 11–20).
            if (repage % 10 == 0)
                cpage = repage / 10 - 1;
            else
                cpage = repage / 10;
            int i, j;
            string str = "<form name='pform' id='pform' action='' method='post' style='margin:0px'>";//增加表单
            // Only blocks after the first get first and previous links. "Previous" jumps to
            // cpage*10, the last page of the block before: cpage 1 links to page 10.
            if (cpage > 0)
                str = str + "<a href='javascript:setpage(1)' title='首页'>[|<]</a> <a href='javascript:setpage(" + (cpage * 10) + ")' title='前页'>[<]</a> ";

            for (i = 1; i <= 10; i++)
            {
                j = cpage * 10 + i;
                if (repage == j)
                    str = str + "<b>" + j + "</b>";
                else
                    str = str + "[<a href='javascript:setpage(" + j + ")'>" + j + "</a>]";

                // Stops when the next number would pass the last page. With ttpage 10 the loop
                // breaks at i=10, so no next link is shown.
                if (j + 1 > ttpage)
                {
                    break;
                }
            }
            // The loop only leaves i at 11 when it wrote all ten numbers. Then j is the first page
            // of the next block. With ttpage 25 and repage 3, j is 11, which is at most 25, so the
            // next link points to 11.
            j = cpage * 10 + i;
            if (i > 10 && j <= ttpage)
            {
                str = str + "<a href='javascript:setpage(" + ((cpage + 1) * 10 + 1) + ")' title='下页'>[>]</a> <a href='javascript:setpage(" + ttpage + ")' title='尾页'>[>|]</a>";
            }
            // The hidden "page" field carries the current page inside the form.
            str = str + " [<strong>" + repage + "</strong>/" + ttpage + "|Total:" + counts + "]" + "<input type=hidden value=" + repage + " name='page' id='page' /></form>";
            return str;
        }
        /// <summary>
        /// 控制内容输出
        /// </summary>
        public string mystring(string str, int num)
        {
            string data;
            int t = 0;
            int i;
            // Slides a four-character window over str. Each "<BR>" (case-sensitive) adds one to t.
            // "<img" sets t to num-1, so the next "<BR>" reaches the limit. "<obj" sets t past num
            // and cuts at once.
            for (i = 0; i <= str.Length; i++)
            {
                // This guard keeps Substring inside the string, so input shorter than four
                // characters comes back unchanged.
                if (i > str.Length - 4)
                {
                    break;
                }
                data = str.Substring(i, 4);
                if (data == "<BR>")
                    t++;
                if (data == "<img")
                    t = num - 1;
                if (data == "<obj")
                    t = num + 1;
                if (t >= num)
                {
                    break;
                }
            }
            if (t >= num)
            {
                // i is the start of the tag that hit the limit, so that tag is dropped. With num
                // 2, "a<BR>b<BR>c" is cut to "a<BR>b".
                str = str.Substring(0, i);
                str = str + "<br>--------------------------";
            }
            return str;
        }
        /// <summary>
        /// 控制输出标题
        /// </summary>
        public string getstring(string str, int num)
        {
            int t = 0;
            int i;
            ASCIIEncoding ascii = new ASCIIEncoding();
            // ASCIIEncoding turns each non-ASCII character into '?' (63), which is counted as
            // width 2. A real '?' is also counted as 2. Each character here maps to one byte, so
            // byte index i is also the character index used by Substring.
            byte[] bytes = ascii.GetBytes(str);
            for (i = 0; i <= bytes.Length - 1; i++)
            {
                if (bytes[i] == 63)
                    t = t + 2;
                else
                    t++;
                // With num 5, "ab中文c" counts 1, 2, 4, 6 and cuts at i=3, giving "ab中...".
                if (t > num)
                {
                    str = str.Substring(0, i) + "...";
                    break;
                }
            }
            return str;
        }
        /// <summary>
        /// 绑定分类菜单:用在select控件
        /// </summary>
        public void bindclass(DropDownList t)
        {
            // Each category shows classname as its text and uses id as its value.
            t.DataSource = GetDataList("select  * from class");
            t.DataTextField = "classname";
            t.DataValueField = "id";
            t.DataBind();
        }
        /// <summary>
        /// 表情代码
        /// </summary>
        public string face(int n1, int n2)//输出表情
        {
            string str = "";
            // Writes n1 icons numbered from 1, with a line break after every n2 icons. n2 of zero
            // throws DivideByZeroException.
            for (int i = 1; i < n1 + 1; i++)
            {
                str = str + "<img alt='[face=" + i + "]' src='" + foderpath() + "images/face/" + i + ".gif' onclick='chekcimg(" + i + ")' style='cursor:hand' />";
                if (i % n2 == 0)
                    str += "<br />";
            }
            return str;
        }
        /// <summary>
        /// 错误输出
        /// </summary>
        public string returnerro()//返回错误
        {
            string str;
            // Falls back to "Bad Request" when no message was stored.
            if (Request.Cookies["erro"] != null && Request.Cookies["erro"].Value != "")
                str = Request.Cookies["erro"].Value;
            else
                str = "Bad Request";
            // Blanking the cookie means each stored message is shown only once.
            Response.Cookies["erro"].Value = "";
            return str;
        }
        /// <summary>
        /// 错误方法
        /// </summary>
        public void goerro(string str)//定向错误页
        {
            // The message travels in a cookie because the redirect ends this request.
            Response.Cookies["erro"].Value = str;
            Response.Redirect(foderpath() + "index.aspx?inc=erro");//指向index
        }
        /// <summary>
        /// 加密字符串
        /// </summary>
        public string md5(string str)
        {
            // Returns the MD5 hash as uppercase hex. Stored passwords must be in the same form for
            // the comparisons in checklogin and check to match.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5");
        }
        /// <summary>
        /// 验证登陆
        /// </summary>
        public void checklogin(string username, string password, int exp)
        {
            username = username.Replace("'", "");
            string url = Request.ServerVariables["HTTP_REFERER"];
            if (url == null)//前一个页面的url
                url = foderpath();
            else
                url = url.ToLower();
            OleDbConnection conn = myconntion();
            // OLE DB parameters are positional, so "?" is bound by order and the name "@username"
            // has no effect.
            OleDbCommand cmd = new OleDbCommand("select  * from users where username=?", conn);
            cmd.Parameters.AddWithValue("@username", username);
            OleDbDataReader data = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            if (data.Read())
            {//进行验证
                if (data["password"].ToString() == md5(password))
                {
                    Response.Cookies["users"]["uname"] = username;
                    Response.Cookies["users"]["upass"] = md5(password);
                    Response.Cookies["users"]["check"] = data["chek"].ToString();
                    // The login lasts exp days. A wrong password or unknown user falls through
                    // without writing anything.
                    Response.Cookies["users"].Expires = DateTime.Now.AddDays(exp);
                    // The reader is closed before the redirect because gourl ends the request and
                    // the close below is never reached on success.
                    data.Close();
                    gourl(foderpath() + "admin");
                }
            }
            data.Close();
        }
        /// <summary>
        /// 取消保存
        /// </summary>
        public void checkout()
        {
            Response.Cookies["users"]["uname"] = "";
            Response.Cookies["users"]["upass"] = "";
            Response.Cookies["users"]["check"] = "";
            // Blanking the values and setting expiry to now removes the login cookie from the
            // browser.
            Response.Cookies["users"].Expires = DateTime.Now;
        }
        /// <summary>
        /// 用户检测，没cookie返回-1
        /// </summary>
        public int check()
        {
            HttpCookie users = Request.Cookies["users"];
            // The result is -1 for a missing cookie, empty fields, an unknown user or a hash
            // mismatch. Otherwise it is the chek column parsed as an int, which throws if that
            // column is not numeric.
            if (users == null || string.IsNullOrEmpty(users["check"]))
                return -1;
            string uname = users["uname"];
            string upass = users["upass"];
            if (string.IsNullOrEmpty(uname) || string.IsNullOrEmpty(upass))
                return -1;
            int level = -1;
            OleDbConnection conn = myconntion();
            OleDbCommand cmd = new OleDbCommand("select  * from users where username=?", conn);
            cmd.Parameters.AddWithValue("@username", uname);
            OleDbDataReader data = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            if (data.Read())
            {
                if (data["password"].ToString() == upass)
                    level = int.Parse(data["chek"].ToString());
            }
            data.Close();
            return level;
        }
        /// <summary>
        /// 验证用户
        /// </summary>
        public void checklogin(int num)
        {
            // A visitor who is not logged in gets -1, so any num of 0 or more sends them to the
            // error page.
            if (check() < num)
                goerro("你的权限不够,或还没有<a href=login.aspx><b>登陆</b></a>");
        }

    }
}
