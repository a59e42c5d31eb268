/*
 * Entry point: sets up WinForms, clears the session cache, enables Chromium high DPI support and
 * runs a first form picked by the saved Language setting. After that form's message loop ends, the
 * socket client is closed. Any exception is logged.
 */
using System;
using System.Windows.Forms;
using System.Web;
using WCClient.Code;
using WCClient.Code.DataAccess;
using WCClient.Code.WebAPI;
using WCClient.Forms.Emoji;
using WCClient.Code.Migration;
using System.Security.Principal;
using WCClient.Extention;
using System.Management;
using System.Net.Sockets;
using WCClient.Code.Common;
using WCClient.Forms;
using WCClient.Code.ApiHttp;
using WCClient.Code.ApiHttp.Models;
using WCClient.Code.ApiHttp.Models.Requests;
using WCClient.Code.ApiHttp.Models.Responses;
using WCClient.CloudAPI.JsSdk;
using WCClient.Migration;
using WCClient.Code.Models;

namespace WCClient
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                System.Windows.Forms.Application.EnableVisualStyles();
                System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
                // Exceptions on the UI thread go to Application.ThreadException instead of ending
                // the process; true limits this to the current thread.
                System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException, true);

                //清理缓存对象
                (new SessionCacheManager()).ClearAllCache();

                // Called before any form is created.
                Chromium.CfxRuntime.EnableHighDpiSupport();
                // An unrecognised language value falls back to the Chinese form.
                switch (Properties.Settings.Default.Language)
                {
                    case "中文":
                        System.Windows.Forms.Application.Run(new FormOld());
                        break;
                    case "English":
                        System.Windows.Forms.Application.Run(new FormOldEnglish());
                        break;
                    case "越南语":
                        
                        break;
                    default:
                        System.Windows.Forms.Application.Run(new FormOld());
                        break;
                }

                // Runs only after Application.Run returns; if an earlier step throws, the catch
                // block logs it and this close is skipped.
                WebSocketManager.SocketClient.Close();
            }
            catch (Exception ex)
            {
                LogHelper.Log("系统运行出错：" + ex.ToString());
            }
        }
    }
}
