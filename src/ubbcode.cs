/*
 * Turns user text into HTML. UBB first HTML-encodes the whole text and turns line breaks into
 * <BR>. It then rewrites the face, img, media, url and b/i/u tags with case-blind regexes, one
 * after another, on the encoded text.
 */
using System;
using System.Web;
using System.Text.RegularExpressions;
using article;

namespace article
{
    public class ubbcode
    {
        public string unhtml(string str)//html编码
        {
            return HttpUtility.HtmlEncode(str);
        }

        public string UBB(string str)//UBB代码转为html
        {
            RegexOptions o = RegexOptions.IgnoreCase;
            // "\r\n" is replaced before "\n", so a Windows line break gives one <BR>, not two.
            str = this.unhtml(str).Replace("\r\n", "<BR>").Replace("\n", "<BR>");
            str = Regex.Replace(str, @"\[face=(\d+)\]", "<img src=\"images/face/$1.gif\" alt=\"\" />", o);
            str = Regex.Replace(str, @"\[img\](.+?)\[/img\]", "<img src=\"$1\" alt=\"\" />", o);
            str = Regex.Replace(str, @"\[media\](.+?)\[/media\]", "<object data=\"$1\" width=\"320\" height=\"240\"></object>", o);
            str = Regex.Replace(str, @"\[url\](.+?)\[/url\]", "<a href=\"$1\" target=\"_blank\">$1</a>", o);
            // This runs after the bare [url] form, which cannot match "[url=" because its pattern
            // needs "]" right after url.
            str = Regex.Replace(str, @"\[url=(.+?)\](.+?)\[/url\]", "<a href=\"$1\" target=\"_blank\">$2</a>", o);
            // \1 makes the closing tag repeat the opening letter, so "[b]x[/i]" is left as text.
            str = Regex.Replace(str, @"\[(b|i|u)\](.+?)\[/\1\]", "<$1>$2</$1>", o);
            return str;
        }
    }
}
