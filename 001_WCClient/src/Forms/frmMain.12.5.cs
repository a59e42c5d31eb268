/*
 * Sends an outgoing message through the server's translateMsg endpoint on a background task, and
 * first machine-translates its text when the user's settings and account permission allow. A
 * failed reply with error code sessionClosed or visitorOffline updates the session state and
 * pushes the reloaded visitor to the embedded page. Afterwards the cached message gets
 * visibleForAccountType 4 on success or 3 otherwise. On failure the page is also told to send the
 * message with type 3.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <param name="msg"></param>
        /// <param name="session"></param>
        private void TranslateMsg(MessageItem msg, SessionItem session)
        {
            // The HTTP calls run off the UI thread, so every later change to the form or browser
            // goes through BeginInvoke.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    String srcContent = msg.content;
                    // Translation applies only to contenttype 0, when TranslateOMsg is 1 and
                    // SupportTranslate accepts the content; otherwise the original content is sent
                    // unchanged.
                    if (msg.contenttype == 0 && WCClient.Code.Config.UserSetting.TranslateOMsg == 1 && CheckData.SupportTranslate(srcContent))
                    {
                        bool isCanTranslate = PermissionHelper.CheckAccountPermission(WCClient.Code.Config.AccountPermission, EnumAccountPermission.k32);
                        if (isCanTranslate)
                        {
                            string text = CheckData.HtmlToText(srcContent);
                            // The source language is detected automatically and the target comes
                            // from TranslateOLng; an empty result keeps the original content.
                            string translated = Translate.TextTranslate(text, "auto", WCClient.Code.Config.UserSetting.TranslateOLng);
                            if (!string.IsNullOrEmpty(translated))
                            {
                                srcContent = translated;
                            }
                        }
                    }

                    Dictionary<string, string> paramter = new Dictionary<string, string>();
                    paramter.Add("msg", msg.clientmsgid);
                    // The content, translated or not, is URL-encoded before it is added as a
                    // parameter.
                    paramter.Add("sourceMsg", System.Web.HttpUtility.UrlEncode(srcContent));
                    paramter.Add("contentType", msg.contenttype.ToString());
                    paramter.Add("sessionID", msg.sessionid.ToString());
                    paramter.Add("visitorID", session.visitorid);
                    paramter.Add("accessWay", session.accessway.ToString());
                    paramter.Add("annotateMode", WCClient.Code.Config.UserSetting.AnnotateMode.ToString());

                    // Appending the current ticks as v gives each request a distinct query string.
                    string url = WCClient.Code.Config.ServerURL + "/api/translateMsg?accountID=" + WCClient.Code.Config.AccountID + "&v=" + DateTime.Now.Ticks;
                    string responseData = RequestCommon.HttpGetData(url, string.Empty, paramter);

                    bool success = false;
                    JObject result = null;
                    string errorCode = string.Empty;
                    // An empty body or the literal text null leaves success false with no error
                    // code, so it is handled as a failure below.
                    if (!string.IsNullOrEmpty(responseData) && string.Compare("null", responseData) != 0)
                    {
                        result = JsonConvert.DeserializeObject(responseData) as JObject;
                        if (CheckData.Check_Bool(result["success"]))
                        {
                            success = true;
                        }
                        else
                        {
                            errorCode = CheckData.Check_String(result["errorCode"]);
                            if (string.Compare("sessionClosed", errorCode) == 0 || string.Compare("visitorOffline", errorCode) == 0)
                            {
                                SetSessionState(session.sessionid, errorCode);
                                BeginInvoke(new Action(() =>
                                {
                                    // After SetSessionState, the session is reloaded from the
                                    // cache under key visitorid + "_0", so the page receives the
                                    // updated state.
                                    session = SessionCacheManager.GetCacheModel<SessionItem>(session.visitorid + "_0", "");
                                    this.Chromium.Browser.GetFrame("chrome").ExecuteJavaScript("common.updateVisitor(" + JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ", \"\",\"\",function(){});");
                                }));
                            }
                        }
                    }

                    // BeginInvoke needs a live window handle, so UI updates are skipped once the
                    // form is disposed or has no handle.
                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }
                    BeginInvoke(new Action(delegate ()
                    {
                        // The cache entry is keyed by msgid + "_0", and it is updated whether or
                        // not the call succeeded.
                        MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "visibleForAccountType", success ? 4 : 3 } }, msg.msgid + "_0");
                        if (success)
                        {
                            // On success nothing more is needed; only a failure re-sends the
                            // message to the page with visibility 3.
                            return;
                        }
                        JObject jsonData = new JObject();
                        jsonData.Add("msg", JToken.FromObject(msg.clientmsgid));
                        jsonData.Add("visibleForAccountType", JToken.FromObject(3));
                        this.Chromium.Browser.GetFrame("chrome").ExecuteJavaScript("common.sendMessage(" + JsonConvert.SerializeObject(jsonData, Newtonsoft.Json.Formatting.None) + ", \"\",\"\",function(){});");
                    }));
                }
                catch (Exception ex)
                {
                    // Any exception from translation, the request or JSON parsing is logged and
                    // swallowed, so neither the cache nor the page is updated.
                    LogHelper.Log("JaltaZo.Forms.frmMain.TranslateMsg:" + ex.ToString());
                }
            });
        }
    }
}
