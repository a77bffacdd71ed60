/*
 * Drives the admin side of the running site over HTTP. It checks the site's answers, its cookies,
 * the files it writes under site.Root and the rows it leaves, read back with site.Sql. Admin makes
 * a client that is already logged in by handing it the users cookie. Post sends a multipart form
 * the way the admin page's form does, so most tests are a Post followed by a check of the response
 * text or the database. Rows a test adds, such as the guest user, are not removed afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

/// <summary>
/// xunit never runs tests of one collection in parallel, so these requests do not interleave with
/// the other site tests.
/// </summary>
[Collection("site")]
public class AdminTests
{
    readonly Site site;
    public AdminTests(Site site) { this.site = site; }

    // the users cookie that checklogin writes for admin (password admin)
    HttpClient Admin(string upass = "21232F297A57A5A743894A0E4A801FC3", string uname = "admin")
    {
        var cookies = new CookieContainer();
        // The cookie holds a form-encoded string. For example, Admin("0123") sends
        // "uname=admin&upass=0123&check=1".
        cookies.Add(new Uri(site.Url), new Cookie("users", "uname=" + uname + "&upass=" + upass + "&check=1"));
        return site.Browser(cookies);
    }

    // a form posted as multipart, as the admin page's form is; a field named upfile is sent as a file
    static HttpResponseMessage Post(HttpClient browser, string path, params string[] fields)
    {
        var form = new MultipartFormDataContent();
        // Fields come as name, value pairs, so i steps by two. An upfile value is
        // "filename|content": "a.png|hello" sends a file named a.png whose bytes are "hello".
        for (int i = 0; i < fields.Length; i += 2)
            if (fields[i] == "upfile")
                form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(fields[i + 1].Split('|')[1])), "\"upfile\"", "\"" + fields[i + 1].Split('|')[0] + "\"");
            else
                form.Add(new StringContent(fields[i + 1]), "\"" + fields[i] + "\"");
        // .Result blocks until the whole response has arrived, so the checks that follow see the
        // site's finished work.
        return browser.PostAsync(path, form).Result;
    }

    static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

    // the address of the code image on the login page
    public static string CodeImage(HttpClient browser) => browser.GetStringAsync("login.aspx").Result.Split("<img src=\"")[1].Split('"')[0];

    [Fact]
    public void LoginTakesTheDrawnCodeThenTheUserAndPassword()
    {
        // two visitors open the login page at once; each sees a code of their own
        HttpClient browser = site.Browser(), other = site.Browser();
        // Both pages are loaded before either image is fetched, so a code shared between visitors
        // would show up as two equal images.
        string image = CodeImage(browser), otherImage = CodeImage(other);
        byte[] gif = browser.GetByteArrayAsync(image).Result;
        Assert.Equal("GIF8", Encoding.ASCII.GetString(gif, 0, 4));
        // Bytes 6 to 9 of a GIF hold its width and height, low byte first, so {36, 0, 16, 0} means
        // 36 by 16.
        Assert.Equal(new byte[] { 36, 0, 16, 0 }, gif.Skip(6).Take(4));
        Assert.NotEqual(gif, other.GetByteArrayAsync(otherImage).Result);
        Assert.Contains("alert('验证码错误')", Text(Post(browser, "login.aspx", "username", "admin", "password", "admin", "code", "", "days", "1")));
        // a wrong code draws no new one, so trying them all finds it; each try is also a wrong password
        string code = Enumerable.Range(1000, 8999).Select(c => c.ToString()).First(c =>
            !Text(Post(browser, "login.aspx", "username", "admin", "password", "wrong", "code", c, "days", "1")).Contains("验证码错误"));
        Assert.Contains("alert('用户名或密码错误')", Text(Post(browser, "login.aspx", "username", "admin", "password", "wrong", "code", code, "days", "1")));
        // Asking for 7 days makes the users cookie carry an expiry, and the login redirects to
        // /admin.
        var login = Post(browser, "login.aspx", "username", "admin", "password", "admin", "code", code, "days", "7");
        Assert.Equal("/admin", login.Headers.Location.ToString());
        Assert.Contains("users=uname=admin&upass=21232F297A57A5A743894A0E4A801FC3&check=1; path=/; expires=", string.Join("\n", login.Headers.GetValues("Set-Cookie")));
        Assert.Contains("Post an article", browser.GetStringAsync("admin/").Result);
    }

    [Fact]
    public void LogoutEmptiesTheLoginCookie()
    {
        var response = Admin().GetAsync("login.aspx?out=1").Result;
        Assert.Equal("/", response.Headers.Location.ToString());
        Assert.Contains("users=uname=&upass=&check=;", string.Join("\n", response.Headers.GetValues("Set-Cookie")));
    }

    [Fact]
    public void AdminSendsAVisitorAWrongPasswordOrALowLevelToTheErrorPage()
    {
        // The three clients are a visitor with no cookie, the admin cookie with a wrong upass, and
        // guest, whose chek is 0. Each must be turned away.
        site.Sql("insert into users (username, password, chek) values ('guest', '21232F297A57A5A743894A0E4A801FC3', 0)");
        foreach (var browser in new[] { site.Browser(), Admin("0123"), Admin(uname: "guest") })
        {
            var response = browser.GetAsync("admin/index.aspx").Result;
            Assert.Equal("/index.aspx?inc=erro", response.Headers.Location.ToString());
            // The erro cookie carries the message that the error page shows, and here it holds a
            // link back to login.aspx.
            Assert.Contains("<a href=login.aspx><b>", response.Headers.GetValues("Set-Cookie").First(c => c.StartsWith("erro=")));
        }
    }

    [Fact]
    public void PostedArticleShowsOnTheFrontPageAndIsCounted()
    {
        var admin = Admin();
        string form = admin.GetStringAsync("admin/index.aspx").Result;
        Assert.Contains("<option value=\"1\">Notes</option>", form);
        Assert.Contains("<img alt='[face=10]' src='/images/face/10.gif' onclick='chekcimg(10)'", form);
        // The title comes back HTML-encoded. ubb=1 makes the front page render the content's UBB
        // tags, as the next two checks show.
        Assert.Contains("posted: Posted &lt;here&gt;", Text(Post(admin, "admin/index.aspx", "act", "post", "title", "Posted <here>", "classid", "1", "content", "[b]bold[/b] [face=3]", "ubb", "1")));
        Assert.Contains("<a href=\"index.aspx?id=", site.Get("index.aspx"));
        Assert.Contains("Posted &lt;here&gt;</a></h2>\n<p><b>bold</b> <img src=\"images/face/3.gif\" alt=\"\" /></p>", site.Get("index.aspx"));
        // Sql joins the columns with '|'. The comparison addtime > '2000' gives 1 only when the
        // article was stored with an add time.
        Assert.Equal("admin|0|0|1", site.Sql("select username, hit, comment, addtime > '2000' from article where title='Posted <here>'"));
        Assert.Equal(site.Sql("select count(*) from article"), site.Sql("select articles from counts"));
    }

    [Fact]
    public void UploadFilesEachKindUnderItsFolder()
    {
        var admin = Admin();
        // Each extension lands in its own folder. An .aspx upload gets .txt added to its name, so
        // it is stored as text. "5B" is the size of "hello".
        foreach (var (name, saved) in new[] { ("a.png", "upload/images/a.png"), ("a.mp3", "upload/media/a.mp3"), ("a.txt", "upload/text/a.txt"), ("a.aspx", "upload/text/a.aspx.txt"), ("a.zip", "upload/download/a.zip") })
        {
            Assert.Contains(saved + "</a> 5B", Text(Post(admin, "admin/index.aspx", "act", "upload", "folder", "", "upfile", name + "|hello")));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(site.Root, saved)));
        }
        // Naming a folder overrides the folder picked by extension. The link goes through
        // file.aspx with the path URL-encoded.
        Assert.Contains("<a href=\"../file.aspx?path=upload%2fmine%2fb.txt\">upload/mine/b.txt</a>", Text(Post(admin, "admin/index.aspx", "act", "upload", "folder", "/upload/mine", "upfile", "b.txt|hello")));
        Assert.True(File.Exists(Path.Combine(site.Root, "upload/mine/b.txt")));
    }

    [Fact]
    public void FilesAreSavedReadAndDeleted()
    {
        var admin = Admin();
        // Save, read, delete the file, then delete its folder. Reading shows the text escaped
        // inside a textarea.
        Post(admin, "admin/index.aspx", "act", "save", "path", "/upload/edit/a.txt", "text", "first <line>");
        Assert.Equal("first <line>", File.ReadAllText(Path.Combine(site.Root, "upload/edit/a.txt")));
        Assert.Contains(">first &lt;line&gt;</textarea>", Text(Post(admin, "admin/index.aspx", "act", "read", "path", "/upload/edit/a.txt")));
        Post(admin, "admin/index.aspx", "act", "delfile", "path", "/upload/edit/a.txt");
        Assert.False(File.Exists(Path.Combine(site.Root, "upload/edit/a.txt")));
        Post(admin, "admin/index.aspx", "act", "delfolder", "path", "/upload/edit");
        Assert.False(Directory.Exists(Path.Combine(site.Root, "upload/edit")));
    }

    [Fact]
    public void RecountTakesTheCountsFromTheTables()
    {
        // Every count is set to 99 first, so the check below can only pass if recount rewrites all
        // three.
        site.Sql("update counts set articles=99, users=99, comments=99");
        Assert.Contains("recounted", Text(Post(Admin(), "admin/index.aspx", "act", "recount")));
        Assert.Equal(site.Sql("select (select count(*) from article)||'|'||(select count(*) from users)||'|'||(select count(*) from comment)"), site.Sql("select * from counts"));
    }
}
