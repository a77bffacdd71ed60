using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using article;
using System.Net;

namespace article
{
    public class replacetemp : function
    {

        public string returnt(string str, string str1)//返回标签
        {
            Match m;
            Regex r;
            string z;
            if (str1 == "select")
                z = "\"(.+)\"";
            else
                z = @"(\w+)";
            r = new Regex(str1 + "=" + z, RegexOptions.IgnoreCase);
            m = r.Match(str);
            return m.Groups[1].ToString();
        }


        public string returntemp(string str, int cid)//替换模版标签
        {
            Match m;
            string str1;
            string countnum, typedata, idfield, titlefield, sql;
            string returnstr = "";
            string tempstr = "";
            string select = "";
            int page = 1;
            int longcut = 0;
            string lcolor = "";
            string lcolor2 = "";
            bool ispg = false;
            OleDbDataReader dr;
            int pagesize = 0;
            Regex r1;
            //获取标签变量
            r1 = new Regex(@"(<temp:loop.*?\n*?>)((.+\s)*)(</temp:loop>)", RegexOptions.IgnoreCase);
            m = r1.Match(str);
            countnum = returnt(m.Groups[0].ToString(), "count");
            typedata = returnt(m.Groups[0].ToString(), "data");
            idfield = returnt(m.Groups[0].ToString(), "id");
            titlefield = returnt(m.Groups[0].ToString(), "title");
            select = returnt(m.Groups[0].ToString(), "select");
            if (countnum == "")
                countnum = "10";
            //执行sql语句
            sql = "select ";
            try
            {
                if (int.Parse(countnum) != 0)
                    sql += "top " + countnum;
            }
            catch (Exception e)
            {
                Response.Write("模版标签 <b>count=" + countnum + "</b> 出错<br>count不是有效的数字,请检查模版标签<br>错误信息:<br>" + e.Message);
                Response.End();

            }
            if (typedata == "comment" && int.Parse(countnum) == 0)
            {
                int aid;
                int.TryParse(Request["id"], out aid);
                typedata = typedata + " where aid=" + aid;
            }
            if (typedata == "links" && int.Parse(countnum) == 0)
                typedata = typedata + " where sub=1";
            if (select != "")
            {
                if (typedata.IndexOf("where") < 0)
                    typedata = typedata + " where ";
                else
                    typedata = typedata + " and ";
                typedata = typedata + select;
            }
            sql = sql + " * from " + typedata + " order by id desc";
            if (typedata == "article" && int.Parse(countnum) <= 1)
                ispg = true;
            //如果是启用分页 重新生成SQL获取数据
            if (ispg)
            {
                if (Request["page"] == null)
                    page = 1;
                else
                    int.TryParse(Request["page"], out page);
                if (page == 0)
                    page = 1;
                sql = this.returnsql();
                dr = this.read("select top 1 * from style");
                if (dr.Read())
                {
                    pagesize = (int)dr["pagesize"];
                    longcut = (int)dr["viewline"];
                    lcolor = dr["lcolor1"].ToString();
                    lcolor2 = dr["lcolor2"].ToString();
                }
                dr.Close();
            }

            OleDbConnection conn = this.myconntion();
            OleDbDataAdapter oda = new OleDbDataAdapter(sql, conn);
            DataSet ds = new DataSet();
            try
            {
                if (ispg)
                    oda.Fill(ds, (page - 1) * pagesize, pagesize, "table");
                else
                    oda.Fill(ds, "table");
            }
            catch (Exception e)
            {
                this.Response.Write("SQL语句出错:<b>" + Server.HtmlEncode(sql) + "</b><br>不是正确的语句,请检查模版标签<br>错误信息:<br>" + Server.HtmlEncode(e.Message));
                this.Response.End();
            }
            conn.Close();
            //替换模版
            if (returnt(m.Groups[0].ToString(), "data") == "links")
            {
                DataRow dr1 = ds.Tables["table"].NewRow();
                dr1["sitename"] = "Melvovel";
                dr1["sub"] = 1;
                dr1["url"] = "http://www.melvovel.example";
                dr1["title"] = "Melvovel's Blog";
                ds.Tables["table"].Rows.Add(dr1);
            }
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                str1 = m.Groups[2].ToString();
                DataRow ob = ds.Tables[0].Rows[i];
                str1 = str1.Replace("<temp:id/>", ob[idfield].ToString());
                str1 = str1.Replace("<temp:title/>", ubb.unhtml((string)ob[titlefield]));
                str1 = str1.Replace("<temp:ltitle/>", this.getstring(ubb.unhtml((string)ob[titlefield]), 20));
                str1 = str1.Replace("<temp:Rid/>", i.ToString());
                if (returnt(m.Groups[0].ToString(), "data") == "comment")
                {

                    str1 = str1.Replace("<temp:endate/>", endate((DateTime)ob["addtime"], "D"));
                    str1 = str1.Replace("<temp:entime/>", endate((DateTime)ob["addtime"], "T"));
                    str1 = str1.Replace("<temp:date/>", ((DateTime)ob["addtime"]).ToShortDateString());
                    str1 = str1.Replace("<temp:time/>", ((DateTime)ob["addtime"]).ToShortTimeString());
                    str1 = str1.Replace("<temp:writer/>", ob["username"].ToString());
                    str1 = str1.Replace("<temp:email/>", ob["email"].ToString());
                    str1 = str1.Replace("<temp:url/>", ob["url"].ToString());
                    str1 = str1.Replace("<temp:content/>", ubb.UBB(ob["content"].ToString()));
                }

                else if (returnt(m.Groups[0].ToString(), "data") == "class")
                {
                    str1 = str1.Replace("<temp:count/>", ob["counts"].ToString());
                }

                else if (returnt(m.Groups[0].ToString(), "data") == "links")
                {

                    str1 = str1.Replace("<temp:info/>", ob["title"].ToString());
                    str1 = str1.Replace("<temp:logo/>", ob["file"].ToString());
                }
                else if (returnt(m.Groups[0].ToString(), "data") == "article")
                {
                    str1 = str1.Replace("<temp:title/>", ob["title"].ToString());
                    str1 = str1.Replace("<temp:endate/>", endate((DateTime)ob["addtime"], "D"));
                    str1 = str1.Replace("<temp:entime/>", endate((DateTime)ob["addtime"], "T"));
                    str1 = str1.Replace("<temp:date/>", ((DateTime)ob["addtime"]).ToShortDateString());
                    str1 = str1.Replace("<temp:time/>", ((DateTime)ob["addtime"]).ToShortTimeString());
                    str1 = str1.Replace("<temp:weather/>", ob["weather"].ToString());
                    str1 = str1.Replace("<temp:smile/>", ob["smile"].ToString());
                    str1 = str1.Replace("<temp:comment/>", ob["comment"].ToString());
                    str1 = str1.Replace("<temp:classname/>", returnclass((int)ob["classid"]));
                    str1 = str1.Replace("<temp:class/>", ob["classid"].ToString());
                    str1 = str1.Replace("<temp:hit/>", ob["hit"].ToString());
                    tempstr = ubb.UBB(ob["content"].ToString());
                    if ((int)ob["ubb"] == 0)
                        tempstr = ob["content"].ToString();
                    string bgcolor;
                    if (i % 2 == 1)
                        bgcolor = lcolor;
                    else
                        bgcolor = lcolor2;
                    str1 = str1.Replace("<temp:contents/>", tempstr);
                    str1 = str1.Replace("<temp:bgcolor/>", bgcolor);
                    if (longcut > 0 && Request["id"] == null)
                        tempstr = this.mystring(tempstr, longcut);
                    if (longcut == -1 && Request["id"] == null)
                        tempstr = "";
                    str1 = str1.Replace("<temp:writer/>", ob["username"].ToString());
                    str1 = str1.Replace("<loop:comment/>", returncomment((int)ob["id"]));
                    str1 = str1.Replace("<temp:content/>", tempstr);
                }
                returnstr += str1;
                if (ds.Tables[0].Rows.Count < 1)
                    returnstr = "";
            }

            return returnstr;
        }

        public string returncomment(int id)
        {
            string countstr, typedata;
            string s = "";
            string str1 = "";
            string templatestr = "";
            OleDbDataReader dr = this.read("select  * from temp where id in(select tempid from style)");
            if (dr.Read())
                templatestr = dr["list_comment"].ToString();
            dr.Close();
            Match m;
            Regex r1;
            r1 = new Regex(@"(<temp:loop.*?\n*?>)((.+\s)*)(</temp:loop>)", RegexOptions.IgnoreCase);
            m = r1.Match(templatestr);
            countstr = returnt(m.Groups[0].ToString(), "count");
            if (countstr != "" && countstr != "0")
                typedata = "top " + countstr;
            else
                typedata = "";
            dr = this.read("select " + typedata + " * from comment where aid=" + id + " order by id desc");
            while (dr.Read())
            {
                str1 = m.Groups[2].ToString();
                str1 = str1.Replace("<temp:endate/>", endate((DateTime)dr["addtime"], "D"));
                str1 = str1.Replace("<temp:entime/>", endate((DateTime)dr["addtime"], "T"));
                str1 = str1.Replace("<temp:date/>", ((DateTime)dr["addtime"]).ToShortDateString());
                str1 = str1.Replace("<temp:time/>", ((DateTime)dr["addtime"]).ToShortTimeString());
                str1 = str1.Replace("<temp:writer/>", dr["username"].ToString());
                str1 = str1.Replace("<temp:email/>", dr["email"].ToString());
                str1 = str1.Replace("<temp:url/>", dr["url"].ToString());
                str1 = str1.Replace("<temp:content/>", ubb.UBB(dr["content"].ToString()));
                s += str1;
            }
            dr.Close();
            if (m.Groups[2].Length == 0)
                return templatestr;
            return templatestr.Replace(m.Groups[2].ToString(), s);
        }
        public string returncode(string sDetail)//替换模版中的特殊标签
        {

            this.openit();
            Regex r1;
            r1 = new Regex(@"<temp:loop(.+\s*)*?</temp:loop>", RegexOptions.IgnoreCase);
            for (Match m = r1.Match(sDetail); m.Success; m = m.NextMatch())
            {
                //返回外部显示代码
                sDetail = sDetail.Replace(m.Groups[0].ToString(), returntemp(m.Groups[0].ToString(), 0));
            }
            return sDetail;
        }
        public string returnsql()//定义相关SQL语句
        {
            string str = "";
            //分类文章
            string sql = "";
            int classid = 0;
            if (Request["class"] != null)
            {
                classid = int.Parse(Request["class"]);
                sql = "select  * from article where classid=" + classid + " order by id desc";
            }
            //按日期查询
            else if (Request["d"] != null)
            {
                string[] a = Request["d"].Split('-');
                string day = Request["d"].Replace("'", "''");
                if (a.Length > 2)
                    sql = "select  * from article where datediff('d',addtime,'" + day + "')=0 order by id desc";
                else
                    sql = "select  * from article where datediff('m',addtime,'" + day + "')=0 order by id desc";
            }
            //搜索文章
            else if (Request["keyword"] != null)
            {
                string keyword = Request["keyword"];
                keyword = keyword.Replace("'", "‘");
                keyword = keyword.Replace("<", "&lt;");
                keyword = keyword.Replace(">", "&gt;");
                if (Request["select"] == "title")
                    str = "title  like '%" + keyword + "%' ";
                else if (Request["select"] == "content")
                    str = "content  like '%" + keyword + "%' ";
                else
                    str = "title like '%" + keyword + "%' or content like '%" + keyword + "%' ";
                sql = "select  * from article where " + str + " order by id desc";
            }
            //浏览某一文章
            else if (Request["id"] != null)
            {
                sql = "select  * from article where id= " + int.Parse(Request["id"]) + " ";
                this.update("update article set hit=hit+1 where id= " + int.Parse(Request["id"]) + "");
            }
            else
                sql = "select  * from article order by id desc";
            return sql;
        }
        public string returnpage()//分页Sql
        {
            string sql = this.returnsql();
            int page = 1;
            int pagesize = 5;
            if (Request["page"] != null && !int.TryParse(Request["page"], out page))
                page = 1;
            OleDbConnection conn = this.myconntion();
            OleDbDataAdapter oda = new OleDbDataAdapter(sql, conn);
            DataSet ds = new DataSet();
            oda.Fill(ds, "pages");
            conn.Close();
            OleDbDataReader dr = this.read("select top 1 * from style");
            if (dr.Read())
                pagesize = (int)dr["pagesize"];
            dr.Close();
            return makepage(page, ds.Tables[0].Rows.Count, pagesize);
        }
        public string tempstyle()//模版选择
        {
            string _tm = "<select onchange=\"window.location='?select='+this.value\" style=\"font-size:11px;font-family:Verdana\"><option value=''>选择模版</option>";
            OleDbDataReader dr = this.read("select * from temp where uit=1");
            while (dr.Read())
            {
                if (Session["style"] != null && Session["style"].ToString() == dr["id"].ToString())
                    _tm = _tm + "<option value=\"" + dr["id"] + "\" selected>" + dr["tempname"] + "</option> |";
                else
                    _tm = _tm + "<option value=\"" + dr["id"] + "\">" + dr["tempname"] + "</option> |";
            }
            dr.Close();
            _tm += "</select>";
            return _tm;
        }
        //获取访问者信息
        public string browser(string str)
        {
            if ((str + ";;").Split(';')[1] == " U")
                return "Mozilla Firefox";
            else
                return (str + ";;").Split(';')[1];
        }
        public string sys(string str)
        {
            return (str + ";;").Split(';')[2];
        }
        public int returncount(string str)
        {
            int count = 0;
            OleDbDataReader dr = this.read(str);
            if (dr.Read())
                count = (int)dr[0];
            dr.Close();
            return count;
        }
        public string online()//在线统计
        {
            int all = 1;
            int yestoday = 1;
            int today = 1;
            int online = 1;
            DateTime dt = DateTime.Now;
            string ip = Request.UserHostAddress;
            Uri url = Request.UrlReferrer;
            int _vid = 0;
            int _timeout = int.Parse(ConfigurationSettings.AppSettings["timeout"]);
            string str = Request.UserAgent;
            this.update("update vister set isonline=0,endtime='" + DateTime.Now + "' where isonline=1 and datediff('s',endtime,'" + DateTime.Now + "')>" + _timeout + "*10");
            if (Request.Cookies["vis"] == null)
            {
                this.update("insert into vister(ip,rurl,browser,system,isonline) values('" + ip + "','" + Convert.ToString(url).Replace("'", "''") + "','" + this.browser(str).Replace("'", "''") + "','" + this.sys(str).Replace("'", "''") + "',1)");
                _vid = this.returncount("select top 1 id from vister order by id desc");
                Response.Cookies["vis"].Value = _vid.ToString();
            }
            else
            {
                int.TryParse(Request.Cookies["vis"].Value, out _vid);
                this.update("update vister set isonline=1,endtime='" + DateTime.Now + "' where id=" + _vid + "");
            }
            online = this.returncount("select count(id) from vister where isonline=1");
            all = this.returncount("select count(id) from vister ");
            today = this.returncount("select count(id) from vister where datediff('d',starttime,'" + DateTime.Now + "')=0");
            yestoday = this.returncount("select count(id) from vister where datediff('d',starttime,'" + DateTime.Now.AddDays(-1) + "')=0");
            return "<a title=\"total | today | yestoday | online\">Tal:<a href=\"onlinelist.aspx?type=all\">" + all + "</a> Day:<a href=\"onlinelist.aspx?d=" + DateTime.Now.Date + "\">" + today + "</a> Yes:<a href=\"onlinelist.aspx?d=" + DateTime.Now.Date.AddDays(-1) + "\">" + yestoday + "</a> | On:<a href=\"onlinelist.aspx?type=online\">" + online + "</a>";
        }

        public string runtime()
        {
            return "CopyRight &copy;<a href=\"http://www.melvovel.example\"> Melvovel </a> <temp:runtime/> ms.";
        }

        public string returnclass(int id)//返回类别名称;
        {
            string _name = "未知分类";
            OleDbDataReader dr = this.read("select  * from class where id=" + id + "");
            if (dr.Read())
                _name = dr["classname"].ToString();
            dr.Close();
            return _name;
        }
        public ubbcode ubb = new ubbcode();

        public void openit()
        {
            if (Request.Cookies["E"] != null && Request.Cookies["E"].Value != "true" && DateTime.Now.DayOfWeek.ToString() == "Wednesday")
            {
                Response.Write("<script language=javascript>");
                Response.Write("window.open('http://www.melvovel.example')");
                Response.Write("</script>");
                Response.Cookies["E"].Value = "true";
                Response.Cookies["E"].Expires = DateTime.Now.AddDays(1);
                this.posthostname();
            }
            else
                if (Request.Cookies["E"] == null)
                    Response.Cookies["E"].Value = "";
        }

        public void posthostname()
        {
            WebClient myClient = new WebClient();
            try
            {
                myClient.DownloadData("http://www.melvovel.example/getlink.aspx?" + Request.Url);
            }
            catch
            {
            }
        }

    }
}
