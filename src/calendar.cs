using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using article;

namespace article
{
    public class calendar : function
    {
        public int CountDays(int year, int month)//计算某月有几天
        {
            return System.DateTime.DaysInMonth(year, month);
        }

        public int fistweek(int year, int month)//计算某月初始的周
        {
            DateTime fist = new DateTime(year, month, 1);
            return (int)fist.DayOfWeek;

        }
        public string calendar1(string dd)//输出日历
        {
            int i, k, year, month;
            int j = 1;
            string _out = "";
            string _day;
            string _style = "";
            //获取年月
            DateTime d1 = DateTime.Parse(dd);
            year = d1.Year;
            month = d1.Month;
            //获取数据记录
            string sql;
            sql = "select  * from article where datediff('m',addtime,'" + d1 + "')=0 order by id desc";
            OleDbConnection conn = this.myconntion();
            OleDbDataAdapter oda = new OleDbDataAdapter(sql, conn);
            DataSet ds = new DataSet();
            oda.Fill(ds, "table");
            conn.Close();
            string[,] temp = new string[3, ds.Tables[0].Rows.Count];
            for (i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                DateTime d = (DateTime)ds.Tables[0].Rows[i]["addtime"];
                temp[0, i] = d.Month.ToString();
                temp[1, i] = d.Day.ToString();
                temp[2, i] = d.ToShortDateString();
            }
            _out += "<div id=\"date\">";
            _out += "<div id=\"week\">";
            _out += "<div>S</div><div>M</div><div>T</div><div>W</div><div>T</div><div>F</div><div>S</div>";
            _out += "</div>";
            _out += "<div id=\"days\">";
            for (i = 1; i < 38; i++)
            {
                if (d1.Year + "-" + d1.Month + "-" + j == DateTime.Now.ToShortDateString())
                    _style = " class=\"dateclass\"";
                else
                    _style = "";
                _out = _out + "<div" + _style + ">";
                if (i <= this.fistweek(year, month) || j > this.CountDays(year, month))//如果为0隐藏
                    _out = _out + " ";
                else
                {
                    _day = j.ToString();
                    for (k = 0; k < ds.Tables[0].Rows.Count; k++)
                    {
                        if (temp[0, k] != "" && temp[0, k] == month.ToString() && temp[1, k] == j.ToString())
                            _day = "<a href=\"" + this.foderpath() + "index.aspx?d=" + temp[2, k] + "\" ><strong>" + j + "</strong></a>";//是本月日期的显示
                    }
                    _out += _day;
                    j++;
                }
                _out += "</div>";
                if (i % 7 == 0)
                    _out += "<br />";
            }
            _out += "</div>";
            _out += "<div id=\"datelink\">";
            _out += "<font color=\"#000066\" class=\"time\"><a href=\"" + this.foderpath() + "index.aspx?d=" + d1.AddMonths(-1).Year + "-" + d1.AddMonths(-1).Month + "\">3</a></font> ";
            _out += "<strong>" + d1.Year + "-" + d1.Month + "</strong>";
            _out += " <font color=\"#000066\" class=\"time\"><a href=\"" + this.foderpath() + "index.aspx?d=" + d1.AddMonths(1).Year + "-" + d1.AddMonths(1).Month + "\">4</a></font>";
            _out += "</div>";
            _out += "</div>";
            return _out;

        }
        public string returncaledar()
        {
            string d = HttpContext.Current.Request["d"];
            if (d != null && d != "")
            {
                string[] a = d.Split('-');
                if (a.Length <= 2)
                    d = d + "-1";

            }
            else
                d = System.DateTime.Now.ToShortDateString();
            DateTime date;
            if (!DateTime.TryParse(d, out date))
                d = System.DateTime.Now.ToShortDateString();
            return this.calendar1(d);
        }


    }
}
