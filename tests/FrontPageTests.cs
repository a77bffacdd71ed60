/*
 * Checks the public pages against the seeded blog: articles 1 to 3 in class Notes, a comment by
 * visitor, a Mono link, and articles dated in November and December 2026. Pages come from site.Get
 * or from a client made by site.Browser, which keeps cookies and so keeps a session. The results
 * are compared with rows read through site.Sql. Tests that change the style, the template or the
 * article table put the old values back in a finally block, because the other site tests read the
 * same database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

[Collection("site")]
public class FrontPageTests
{
    readonly Site site;
    public FrontPageTests(Site site) { this.site = site; }

    // the ids of the articles that the default template lists
    static string Ids(string page) => string.Join(",", Regex.Matches(page, "<h2><a href=\"index.aspx\\?id=(\\d+)\"").Select(m => m.Groups[1].Value));

    [Fact]
    public void FrontPageFillsTheTemplateLoops()
    {
        string page = site.Get("index.aspx");
        Assert.Contains("<a href=\"index.aspx?id=3\">Third post</a>", page);
        Assert.Contains("<a href=\"index.aspx?class=1\">Notes</a> (3)", page);
        Assert.Contains("<a href=\"https://www.mono-project.com/\" title=\"Mono project\">Mono</a>", page);
        Assert.Contains("<a href=\"index.aspx?id=1\">visitor</a>: Nice first post", page);
        Assert.Contains("Written today, see <a href=\"https://www.mono-project.com/\" target=\"_blank\">Mono</a>.", page);
        // A comment loop with count=0 may stay as written. Every other loop tag must have been
        // replaced by its rows.
        Assert.DoesNotContain("<temp:loop", page.Replace("<temp:loop data=comment count=0>", ""));
    }

    [Fact]
    public void LoopsWithASelectFillTheirFieldsAndNoCommentBlockIsNeeded()
    {
        // The template has no list_comment. Its article loop still holds <loop:comment/>, which
        // must vanish from the page anyway. Sql returns last_insert_rowid(), the new template's
        // id.
        string id = site.Sql("insert into temp (tempname, uit, template, list_comment) values ('select', 0, '<temp:loop data=class count=10 id=id title=classname select=\"id=1\">[<temp:title/> <temp:count/>]\n</temp:loop><temp:loop data=article count=5 id=id title=title select=\"classid=1\">{<temp:title/> <temp:hit/><loop:comment/>}\n</temp:loop>', ''); select last_insert_rowid()");
        string tempid = site.Sql("select tempid from style");
        // The style's tempid picks the template for every visitor. The old one is put back in
        // finally, so a failing assert cannot leave the other tests on this template.
        site.Sql("update style set tempid=" + id);
        try
        {
            string page = site.Get("index.aspx");
            Assert.Contains("[Notes ", page);
            Assert.Contains("{Hello world ", page);
            Assert.DoesNotContain("<temp:", page);
            Assert.DoesNotContain("<loop:", page);
        }
        finally { site.Sql("update style set tempid=" + tempid); }
    }

    [Fact]
    public void ArticleRowsTakeTheStyleColoursInTurn()
    {
        var colours = Regex.Matches(site.Get("index.aspx?class=1"), "class=\"article\" style=\"background:([^\"]*)\"").Select(m => m.Groups[1].Value);
        // Two articles of class 1 show here, and their rows alternate between the style's two
        // colours.
        Assert.Equal(new[] { "#ffffff", "#f4f4f4" }, colours);
    }

    [Fact]
    public void ClassAndDateFiltersPickTheirArticles()
    {
        Assert.Contains("Total:0]", site.Get("index.aspx?class=2"));
        // A full date picks that day's articles, and a year-month picks the whole month.
        Assert.Equal("2", Ids(site.Get("index.aspx?d=2026-12-1")));
        string november = site.Get("index.aspx?d=2026-11");
        Assert.Equal("1", Ids(november));
        Assert.Contains("|Total:1]", november);
        // The d value is placed into the datediff condition, and the page shows it HTML-encoded.
        Assert.Contains("datediff(&#39;d&#39;,addtime,&#39;&lt;b&gt;May&lt;/b&gt;-1-1&#39;)=0", site.Get("index.aspx?d=<b>May</b>-1-1"));
    }

    [Fact]
    public void KeywordSearchLooksInTitleContentOrBoth()
    {
        // select=content searches only the content and select=title only the title. With no
        // select, as for keyword=Second, both are searched. The two pages joined give "3,2".
        Assert.Equal("2", Ids(site.Get("index.aspx?keyword=Plain&select=content")));
        Assert.Equal("", Ids(site.Get("index.aspx?keyword=Plain&select=title")));
        Assert.Equal("3,2", Ids(site.Get("index.aspx?keyword=Written%20today&select=content") + site.Get("index.aspx?keyword=Second")));
    }

    [Fact]
    public void ListCutsLongArticlesAndTheArticleViewShowsThemWholeWithOneMoreHitAndItsComments()
    {
        string listed = site.Get("index.aspx?d=2026-11-20");
        // The list cuts the article after line two and shows a dashed line where the rest was
        // dropped.
        Assert.Contains("Line two <img src=\"images/face/1.gif\" alt=\"\" /><br>--------------------------", listed);
        Assert.DoesNotContain("Line four", listed);
        int hits = int.Parse(site.Sql("select hit from article where id=1"));
        string page = site.Get("index.aspx?id=1");
        // Viewing one article adds exactly one to its hit.
        Assert.Equal(hits + 1, int.Parse(site.Sql("select hit from article where id=1")));
        Assert.Equal("1", Ids(page));
        Assert.Contains("<BR>Line four, cut from the list", page);
        Assert.Contains("<p><b>visitor</b> ", page);
        Assert.Contains(": Nice first post</p>", page);
        Assert.DoesNotContain("id='pform'", page);
    }

    [Fact]
    public void PagingPostsThePageBackToTheSameAddress()
    {
        string first = site.Get("index.aspx?keyword=post");
        Assert.Contains("[<a href='javascript:setpage(2)'>2</a>]", first);
        var second = site.Browser().PostAsync("index.aspx?keyword=post", new FormUrlEncodedContent(new[] { KeyValuePair.Create("page", "2") })).Result.Content.ReadAsStringAsync().Result;
        // Page 1 holds articles 3 and 2 and page 2 holds article 1. The pager marks page 2 in bold
        // and keeps a hidden page field for the next post.
        Assert.Equal("3,2", Ids(first));
        Assert.Equal("1", Ids(second));
        Assert.Contains("[<strong>2</strong>/2|Total:3]<input type=hidden value=2 name='page'", second);
        // one page past the first ten
        string pagesize = site.Sql("select pagesize from style");
        // The recursive query yields i from 1 to 11, adding 11 articles. With pagesize 1 there are
        // 11 pages, one more than the first ten page links, so a next-page link to page 11 must
        // appear. finally deletes them and restores pagesize.
        site.Sql("with recursive n(i) as (select 1 union all select i+1 from n where i<11) insert into article (title, content, username, classid) select 'Paged', 'x', 'admin', 9 from n; update style set pagesize=1");
        try { Assert.Contains("<a href='javascript:setpage(11)' title='下页'>", site.Get("index.aspx?keyword=Paged&select=title")); }
        finally { site.Sql("delete from article where title='Paged'; update style set pagesize=" + pagesize); }
    }

    [Fact]
    public void CalendarLinksDaysWithArticlesAndTheMonthsAround()
    {
        string page = site.Get("index.aspx?d=2026-11");
        // Day 20 has an article, so it is linked and bold. The months before and after the one
        // shown are linked on either side of it.
        Assert.Contains("<a href=\"/index.aspx?d=2026-11-20\" ><strong>20</strong></a>", page);
        Assert.Contains("index.aspx?d=2026-10\">3</a>", page);
        Assert.Contains("<strong>2026-11</strong>", page);
        Assert.Contains("index.aspx?d=2026-12\">4</a>", page);
        // With no d the calendar shows the current month. Today's day appears, bold and linked
        // only if something was posted today.
        Assert.Matches("<div class=\"dateclass\">(<a [^>]*><strong>)?" + DateTime.Now.Day + "<", site.Get("index.aspx?class=2"));
    }

    [Fact]
    public void ChosenTemplateStaysForTheSession()
    {
        var browser = site.Browser();
        // select=2 picks template 2 for this browser's session, so its later search is drawn with
        // the plain template. A fresh client from site.Get still gets the default.
        Assert.Contains("<option value=\"2\" selected>plain</option>", browser.GetStringAsync("index.aspx?select=2").Result);
        string search = browser.GetStringAsync("index.aspx?keyword=Second&select=title").Result;
        Assert.Contains("<h1>Plain blog</h1>", search);
        Assert.Contains("<h3><a href=\"index.aspx?id=2\">Second post</a>", search);
        Assert.DoesNotContain("Plain blog", site.Get("index.aspx"));
    }

    [Fact]
    public void VisitorIsCountedOnceAndGoesOfflineWhenIdle()
    {
        var browser = site.Browser();
        int all = int.Parse(site.Sql("select count(*) from vister"));
        string page = browser.GetStringAsync("index.aspx").Result;
        string id = site.Sql("select max(id) from vister");
        // The first visit adds one vister row, and the page's total counts it.
        Assert.Contains("Tal:<a href=\"onlinelist.aspx?type=all\">" + (all + 1) + "</a>", page);
        // ip, browser, system and isonline are stored from the request and its user agent, as the
        // site splits it.
        Assert.Equal("127.0.0.1| Win64| x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36|1", site.Sql("select ip,browser,system,isonline from vister where id=" + id));
        browser.GetStringAsync("index.aspx").Wait();
        // A second visit from the same browser adds no row.
        Assert.Equal(all + 1, int.Parse(site.Sql("select count(*) from vister")));
        // a tool that sends no user agent is counted too
        Assert.Contains("Tal:", new HttpClient { BaseAddress = new Uri(site.Url) }.GetStringAsync("index.aspx").Result);
        // With no user agent, browser and system are stored empty.
        Assert.Equal("|", site.Sql("select browser, system from vister where id=(select max(id) from vister)"));
        // Setting endtime in the past makes the next request from anyone mark that visitor
        // offline.
        site.Sql("update vister set endtime='2026-1-1 10:00:00' where id=" + id);
        site.Get("index.aspx");
        Assert.Equal("0", site.Sql("select isonline from vister where id=" + id));
    }

    [Fact]
    public void VisitorListShowsAllOnlineOrOneDay()
    {
        site.Get("index.aspx");
        int Rows(string query) => Regex.Matches(site.Get("onlinelist.aspx?" + query), "<td>127.0.0.1</td>").Count;
        Assert.Equal(int.Parse(site.Sql("select count(*) from vister")), Rows("type=all"));
        Assert.Equal(int.Parse(site.Sql("select count(*) from vister where isonline=1")), Rows("type=online"));
        // A d with today's date at midnight lists as many rows as type=all, and yesterday's date
        // lists none.
        Assert.Equal(Rows("type=all"), Rows("d=" + Uri.EscapeDataString(DateTime.Now.ToString("yyyy-M-d 0:00:00"))));
        Assert.Equal(0, Rows("d=" + DateTime.Now.AddDays(-1).ToString("yyyy-M-d")));
    }

    [Fact]
    public void FooterShowsTheTimeThePageTook()
    {
        Assert.Matches("Melvovel </a> [0-9.]+ ms.</div>", site.Get("index.aspx"));
    }

    [Fact]
    public void ErrorPageShowsTheMessageInPlaceOfTheListOnce()
    {
        var cookies = new CookieContainer();
        cookies.Add(new Uri(site.Url), new Cookie("erro", "Something went wrong"));
        var browser = site.Browser(cookies);
        string page = browser.GetStringAsync("index.aspx?inc=erro").Result;
        Assert.Contains("<div id=\"main\">\nSomething went wrong\n</div>", page);
        Assert.Equal("", Ids(page));
        // The same browser asking again gets Bad Request in place of the message, so the message
        // shows only once.
        Assert.Contains("<div id=\"main\">\nBad Request\n</div>", browser.GetStringAsync("index.aspx?inc=erro").Result);
    }
}
