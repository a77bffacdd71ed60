using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using article;

namespace article
{
    public class file : function
    {

        public string readfile(string name)//读取文件内容
        {
            string str = "";
            if (File.Exists(this.Server.MapPath(name)))
            {
                StreamReader sr = new StreamReader(this.Server.MapPath(name), System.Text.Encoding.Default);
                str = sr.ReadToEnd();
                sr.Close();
            }
            return str;
        }
        public void makefile(string path, string name, string code)//生成文件
        {
            //生成文件夹
            if (!Directory.Exists(this.Server.MapPath(path)))
                Directory.CreateDirectory(this.Server.MapPath(path));
            StreamWriter mystream = new StreamWriter(this.Server.MapPath(path + name), false, System.Text.Encoding.Default);
            mystream.Write(code);
            mystream.Close();
        }
        public void delfile(string path)//删除文件
        {
            File.Delete(this.Server.MapPath(path));
        }
        public void delfolder(string path)//删除文件夹
        {
            Directory.Delete(this.Server.MapPath(path), true);
        }

        public void savefolder(string str)//创建文件夹
        {
            string path = "";
            string[] v = str.Split('\\');
            for (int i = 0; i < v.Length; i++)
            {
                path = path + v[i] + "/";
                if (!Directory.Exists(this.Server.MapPath(path)))
                    Directory.CreateDirectory(this.Server.MapPath(path));
            }

        }

        public string savefile(string path, HttpPostedFile postfile)//创建文件
        {
            string imgext = "|jpeg|png|jpg|gif|ico|";
            string mediaext = "|mp3|wav|wma|rm|rmvb|ram|swf|mpg|mpeg|asf|swf|mid|dat|";
            string txtext = @"|htm|html|asp|aspx|js|vbs|jsp|php|cs|vb|config|xml|xsl|htc|txt|css|cgi|";
            string scriptext = "|asp|asa|aspx|asax|ascx|ashx|asmx|axd|master|config|cs|vb|jsp|php|cgi|";
            string filetype;
            string savepath = this.foderpath() + "upload";
            string filename = Path.GetFileName(postfile.FileName);
            string fileext = filename.Substring(filename.LastIndexOf(@".") + 1);
            if (imgext.IndexOf(fileext) > 0)
                filetype = @"images";
            else
                if (mediaext.IndexOf(fileext) > 0)
                    filetype = @"media";
                else
                    if (txtext.IndexOf(fileext) > 0)
                        filetype = @"text";
                    else
                        filetype = @"download";
            if (path != "")
            {
                savepath = path + "/";
                savepath = savepath.Replace("//", "/");
            }
            else
                savepath = savepath + "/" + filetype + "/";
            this.savefolder(savepath);
            if (scriptext.IndexOf("|" + fileext.ToLower() + "|") >= 0)
                filename = filename + ".txt";//服务器脚本存为文本,不被执行
            if (postfile.FileName.IndexOf("http://") >= 0)
            {
                System.Net.WebClient wb = new System.Net.WebClient();
                wb.DownloadFile(postfile.FileName, Server.MapPath(savepath + filename));
                wb.Dispose();
            }
            else
            {
                try
                {
                    postfile.SaveAs(Server.MapPath(savepath + filename));
                }
                catch (Exception ee)
                {
                    this.Response.Write(ee.ToString());
                    Response.End();
                }
            }
            return ("/" + savepath + filename).Replace("/" + this.foderpath(), "");
        }

        public string showsize(double size)
        {
            if (size < 1024)
                return Math.Round(size, 2) + "B";
            else
                if (size < 1024 * 1024)
                    return Math.Round(size / 1024, 2) + "K";
                else
                    return Math.Round(size / 1024 / 1024, 2) + "M";
        }

        public void DownLoadFile(string srcFile)
        {

            srcFile = this.Server.MapPath(srcFile);
            HttpContext c = HttpContext.Current;
            byte[] buffer = new byte[10000];
            int l;
            long count;
            Stream s = null;
            try
            {
                if (!File.Exists(srcFile))
                    throw new Exception("file are not found.");
                string fileName = Path.GetFileName(srcFile);
                s = new FileStream(srcFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                count = s.Length;
                c.Response.ContentType = "application/octet-stream";
                c.Response.AddHeader("Content-Disposition", "Attachment;filename=" + HttpUtility.UrlEncode(fileName));
                long offset = 0;
                if (c.Request.Headers["Range"] != null)
                {
                    c.Response.StatusCode = 206;
                    string[] range = c.Request.Headers["Range"].Replace("bytes=", "").Split('-');
                    offset = range[0] == "" ? count - long.Parse(range[1]) : long.Parse(range[0]);
                }
                if (offset != 0)
                    c.Response.AddHeader("Content-Range", "bytes " + offset.ToString() + "-" +
                        (count - 1).ToString() + "/" + count.ToString());
                c.Response.AddHeader("Content-Length", (count - offset).ToString());
                s.Position = offset;
                count -= offset;
                while (count > 0)
                {
                    if (c.Response.IsClientConnected)
                    {
                        l = s.Read(buffer, 0, buffer.Length);
                        c.Response.OutputStream.Write(buffer, 0, l);
                        c.Response.Flush();
                        count -= l;
                    }
                    else
                        count = -1;
                }
            }
            catch (Exception e)
            {
                this.Response.Write(e.Message);
            }
            finally
            {
                if (s != null)
                    s.Close();
                c.Response.End();
            }
        }
        public void DrawImage(string srcFile, int clientWidth, int clientHeight)
        {

            if (srcFile.IndexOf("http://") >= 0)
                this.Response.Redirect(srcFile);
            else
                srcFile = this.Server.MapPath(srcFile);
            HttpContext c = HttpContext.Current;
            c.Response.Clear();
            c.Response.ContentType = "image/jpeg";
            System.Drawing.Image image = System.Drawing.Image.FromFile(srcFile);
            float imageWidth = image.Width;
            float imageHeight = image.Height;

            clientWidth = Math.Abs(clientWidth);
            clientHeight = Math.Abs(clientHeight);
            int thumbnailWidth;
            int thumbnailHeight;
            if ((clientWidth / imageWidth) > (clientHeight / imageHeight))
            {
                thumbnailHeight = clientHeight;
                if (thumbnailHeight > imageHeight)
                {
                    thumbnailWidth = (int)imageWidth;
                    thumbnailHeight = (int)imageHeight;
                }
                else thumbnailWidth =
                 (int)((imageWidth * thumbnailHeight) / imageHeight);
            }
            else
            {
                thumbnailWidth = clientWidth;
                if (thumbnailWidth > imageWidth)
                {
                    thumbnailWidth = (int)imageWidth;
                    thumbnailHeight = (int)imageHeight;
                }
                else thumbnailHeight =
                 (int)((imageHeight * thumbnailWidth) / imageWidth);
            }
            System.Drawing.Bitmap newImg = new
             System.Drawing.Bitmap(thumbnailWidth, thumbnailHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.
             FromImage(newImg);
            g.Clear(System.Drawing.Color.White);
            g.DrawImage(image, 0, 0, thumbnailWidth, thumbnailHeight);
            newImg.Save(c.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Jpeg);
            g.Dispose();
            image.Dispose();
            newImg.Dispose();
            c.Response.End();

        }
    }
}
