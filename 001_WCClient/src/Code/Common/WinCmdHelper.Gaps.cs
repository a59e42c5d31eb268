using System;
using System.IO;

namespace WCClient.Code.Common
{
    public partial class WinCmdHelper
    {
        /// <summary>
        /// 命令行程序的路径
        /// </summary>
        private static string GetCmdPath()
        {
            return Path.Combine(Environment.SystemDirectory, "cmd.exe");
        }
    }
}
