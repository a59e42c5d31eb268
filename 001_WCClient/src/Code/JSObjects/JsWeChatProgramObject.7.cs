/*
 * Fetches QR-code group data without blocking the caller: a background thread gets a token, sends
 * the request and marshals the reply to the UI thread. There the reply is parsed, its "rs" array
 * is stored in qrcodegroup and passed to a script in the "subviewer" frame. Exceptions are logged.
 */
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.Enums;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatProgramObject : Chromium.WebBrowser.JSObject
    {


        /// <summary>
        /// 获取群
        /// </summary>
        public void WeChatProgramClientQrCodeGroupAjax(JObject data)
        {
            new Thread(() =>
            {
                try
                {
                    TokenItem mpAccessToken = SettingCacheManager.GetMPAccessToken(true);
                    // With no token the request is skipped silently and the page gets no callback.
                    if (mpAccessToken == null)
                    {
                        return;
                    }
                    // This changes the caller's object, and JObject.Add throws if "access_token"
                    // already exists, which the catch logs.
                    data.Add("access_token", new JValue(mpAccessToken.token));
                    string result = mainForm.WeChatProgramClientHttpRequest(ConstHelper.Instance.DOMAIN_FOR_API_CSHARP + ConstHelper.Instance.URL_WeChat_Program_ClientQrCodeGroupAjax, data, "");
                    // The form may close during the request, and BeginInvoke needs a live handle.
                    if (!mainForm.IsHandleCreated || mainForm.IsDisposed)
                    {
                        return;
                    }
                    mainForm.BeginInvoke(new Action(() =>
                    {
                        JObject localResqfb = ParseWeAppMessage(result);
                        if (!CheckData.Check_Bool(localResqfb["error"]))
                        {
                            return;
                        }
                        qrcodegroup = JsonConvert.DeserializeObject<JArray>(CheckData.Check_String(localResqfb["rs"]));
                        // The "rs" text goes into the script unescaped, so it must be a valid
                        // JavaScript expression.
                        mainForm.Chromium.Browser.GetFrame("subviewer").ExecuteJavaScript("vn.app.switchToQrCodeVue" + "(" + localResqfb["rs"].ToString() + ");");
                    }));
                }
                catch (Exception e)
                {
                    LogHelper.Log(ConstHelper.Instance.ERROR + e.ToString());
                }
            }).Start();
        }

    }
}
