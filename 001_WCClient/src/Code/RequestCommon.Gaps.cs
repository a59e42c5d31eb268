using System;
using System.IO;
using System.Net;
using WCClient.Code.Common;

namespace WCClient.Code
{
    public partial class RequestCommon
    {
        /// <summary>
        /// 读取网络地址或本地文件的内容
        /// </summary>
        public static bool GetFileInfo(string path, out byte[] data)
        {
            data = null;
            try
            {
                if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    using (WebClient client = new WebClient())
                    {
                        data = client.DownloadData(path);
                    }
                }
                else
                {
                    data = File.ReadAllBytes(path);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetFileInfo " + path + " " + ex.Message);
                return false;
            }
        }
    }
}
