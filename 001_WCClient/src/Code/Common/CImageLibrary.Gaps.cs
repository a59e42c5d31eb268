using System;
using System.Drawing;
using System.IO;

namespace WCClient.Code.Common
{
    public partial class CImageLibrary
    {
        /// <summary>
        /// Base64 图片（可带 data:image/...;base64, 前缀）转为 Image
        /// </summary>
        static public Image FromBase64(string base64)
        {
            int comma = base64.IndexOf(',');
            if (base64.StartsWith("data:") && comma >= 0) base64 = base64.Substring(comma + 1);
            byte[] bytes = Convert.FromBase64String(base64);
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                return new Bitmap(Image.FromStream(ms));
            }
        }
    }
}
