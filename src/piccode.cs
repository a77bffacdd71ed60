using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using article;

namespace article
{
    public class piccode : function
    {
        public piccode()
        {
        }
        public void draimg()//验证码生成
        {
            Bitmap bp = new Bitmap(36, 16, PixelFormat.Format32bppArgb);
            Graphics grp = Graphics.FromImage(bp);
            grp.FillRectangle(new SolidBrush(Color.White), new Rectangle(0, 0, bp.Width, bp.Height));
            Font ftext = new Font("Verdana", 9);
            RectangleF ttext = new RectangleF(0, 0, bp.Width, bp.Height);
            byte[] rb = new byte[4];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
                rng.GetBytes(rb);
            int code = 1000 + (int)(BitConverter.ToUInt32(rb, 0) % 8999);
            Session["pcnum"] = code;
            grp.FillRectangle(new SolidBrush(Color.BurlyWood), ttext);
            grp.DrawString(code.ToString(), ftext, new SolidBrush(Color.Blue), ttext);
            Response.ContentType = "image/gif";
            bp.Save(Response.OutputStream, ImageFormat.Gif);
            ftext.Dispose();
            grp.Dispose();
            bp.Dispose();
        }
    }
}
