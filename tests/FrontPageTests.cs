using System.Net.Http;
using Xunit;

[Collection("site")]
public class FrontPageTests
{
    readonly Site site;
    public FrontPageTests(Site site) { this.site = site; }

    [Fact]
    public void FrontPageFillsTheTemplateLoops()
    {
        string page = site.Get("index.aspx");
        Assert.Contains("<a href=\"index.aspx?id=3\">Third post</a>", page);
        Assert.Contains("<a href=\"index.aspx?class=1\">Notes</a> (3)", page);
        Assert.Contains("<a href=\"https://www.mono-project.com/\" title=\"Mono project\">Mono</a>", page);
        Assert.Contains("<a href=\"index.aspx?id=1\">visitor</a>: Nice first post", page);
        Assert.Contains("Written today, see <a href=\"https://www.mono-project.com/\" target=\"_blank\">Mono</a>.", page);
        Assert.DoesNotContain("<temp:loop", page.Replace("<temp:loop data=comment count=0>", ""));
    }
}
