using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Forms;
using System.Web;

namespace Launcher
{
    static class Program
    {
        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Only the "url" start mode demands arguments; any other mode goes straight to
                // configuration.
                if (AppSettingsHost.IconProvider.GetStartMode() == "url")
                {
                    // With no argument there is nothing to authenticate with, so the process logs
                    // and returns without opening a window.
                    if (args == null || args.Length == 0)
                    {
                        LogHelper.Log("程序尝试以URL方式启动，但未传递任何参数");
                        Application.Exit();
                        return;
                    }
                    // An argument without the scheme prefix is ignored, and startup continues with
                    // whatever Config already holds.
                    if (args[0].StartsWith("boneanim://"))
                    {
                        Dictionary<string, string> param = StringHelper.GetURLParameters(args[0].Replace("boneanim://", ""));

                        if (param.Keys.Contains("did"))
                        {
                            // A missing key leaves the matching Config field at its previous
                            // value.
                            Config.Auth_Did = CheckData.Check_String(param["did"]);
                        }
                        if (param.Keys.Contains("code"))
                        {
                            Config.Auth_Code = CheckData.Check_String(param["code"]);
                        }
                        if (param.Keys.Contains("aid"))
                        {
                            Config.Auth_Aid = CheckData.Check_Long(param["aid"]);
                        }

                        // All three values are required; an aid equal to 0 counts as missing.
                        if (string.IsNullOrEmpty(Config.Auth_Did) || string.IsNullOrEmpty(Config.Auth_Code) || Config.Auth_Aid == 0)
                        {
                            Application.Exit();
                            LogHelper.Log("URL参数中未传递令牌或应用数据ID，启动程序失败，请检查URL格式是否正确。\r\n参数字符串：" + args[0]);
                            return;
                        }
                    }
                }

                Config.ServerURL = "http://www.wxunicom.cn:875";
                // EncryptKey serves as both the decryption key and the destination, so it must
                // already hold a value before this line.
                Config.EncryptKey = Encryption.Decrypt("ENCRYPTED_TOKEN_KEY_PLACEHOLDER", Config.EncryptKey);//重要，token生成用这个

                //解决DateTime.Now.ToString("yyyy-MM-dd")日期格式问题
                try
                {
                    // If the private field is not found nothing changes; reflection errors are
                    // only logged so startup still continues.
                    if (DateTimeFormatInfo.CurrentInfo != null)
                    {
                        Type type = DateTimeFormatInfo.CurrentInfo.GetType();
                        System.Reflection.FieldInfo fieldinfo = type.GetField("generalShortDatePattern", BindingFlags.Instance | BindingFlags.NonPublic);
                        if (fieldinfo != null)
                        {
                            fieldinfo.SetValue(DateTimeFormatInfo.CurrentInfo, "yyyy-MM-dd");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("程序异常：" + ex.ToString());
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // The data directory is assigned before Load so the runtime uses it from the
                // start.
                Net.HtmlUI.Bootstrap.ApplicationDataDirectory = Config.CacheDir;
                // If Load returns false, Main ends without showing any window.
                if (Net.HtmlUI.Bootstrap.Load(settings =>
                {
                    settings.AcceptLanguageList = "zh-cn";
                    settings.LogSeverity = Chromium.CfxLogSeverity.SeverityDisable;
                },
                commandline =>
                {
                    commandline.AppendSwitch("touch-events");
                    commandline.AppendSwitch("touch-events=enabled");
                }))
                {
                    Net.HtmlUI.Bootstrap.RegisterAssemblyResources(Assembly.GetExecutingAssembly(), "", "res.app.example");
                    Net.HtmlUI.Bootstrap.RegisterAssemblyResources(SchemeHelper.GetSchemeAssembley(), "", "res.scheme.example");//应用资源
                    frmMain frmmain = new frmMain();
                    // frmMain can request shutdown while it is being constructed; in that case the
                    // message loop never starts.
                    if (frmmain.SysShutDown)
                    {
                        Application.Exit();
                        return;
                    }
                    Application.Run(frmmain);//主窗口
                }
            }
            catch (Exception ex)
            {
                // Startup failures are logged and Main returns, so no error dialog appears.
                LogHelper.Log("程序异常：" + ex.ToString());
            }
        }


    }
}
