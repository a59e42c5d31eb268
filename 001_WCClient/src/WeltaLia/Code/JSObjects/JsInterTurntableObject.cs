/*
 * Bridges turntable actions between the embedded browser page and the server. Each public method
 * builds form parameters, posts them synchronously through HttpPost and parses the JSON reply. It
 * then queues its page update on the host form's UI thread without waiting. A reply counts as
 * successful when it is not a failure marker and its Consts.KeyNameBool field reads false.
 * Exceptions raised before the update is queued are only logged, so the page hears nothing back in
 * that case.
 */
using System;
using System.Collections.Generic;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WeltaLia.Code.Common;
using WeltaLia.Code.UI;

namespace WeltaLia.Code.JSObjects
{
    public partial class JsInterTurntableObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// 获取转盘数据
        /// </summary>
        public void JsInter_GetTurntable()
        {
            try
            {
                Dictionary<string, string> pars = new Dictionary<string, string>();
                pars.Add("Action", "GetTurntable");
                var result = this.HttpPost(Consts.URL_Home_ShowWindow, pars, "");

                LogHelper.Log("JsInter_GetTurntable ajax ret:" + result);
                JObject jData = null;
                // Only an exact match with the RequestFailed marker skips parsing; any other reply
                // text is treated as JSON.
                var success = string.Compare(Consts.RequestFailed, result) != 0;
                if (success)
                {
                    jData = JsonConvert.DeserializeObject(result) as JObject;
                    // The flag is inverted: false in KeyNameBool means the server accepted the
                    // request, and true means it reported an error.
                    success = !CheckData.Check_Bool(jData[Consts.KeyNameBool]);
                    string message = string.Empty;
                    if (!success)
                    {
                        message = CheckData.Check_String(jData[Consts.KeyMessage]);
                    }
                }
                else
                {
                    jData = null;
                }

                // BeginInvoke needs a live window handle, so the UI update is dropped when the
                // form has no handle yet or is already disposed.
                if (HostForm.IsHandleCreated && !HostForm.IsDisposed)
                {//不等待返回值
                    // The lambda captures success and jData, and reads them later on the UI thread
                    // after this method has returned.
                    HostForm.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            // The script is the callback prefix, then the reply body serialized
                            // without indentation using the shared date-time converter, then the
                            // closing parenthesis.
                            HostForm.Chromium.ExecuteJavascript(Consts.ScriptSuccessCallBack + JsonConvert.SerializeObject(jData[Consts.KeyNameBody], Formatting.None, new JsonConverter[] { EResourceControl.Consts.DateTimeConverter }) + Consts.ParenthesesEnd);
                        }
                        else
                        {
                            HostForm.Chromium.ExecuteJavascript(Consts.NotificationError + TurntableTexts.LoadFailed() + Consts.NotificationErrorEnd);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsInter_GetTurntable ERROR:" + ex.ToString());
            }
        }

        /// <summary>
        /// 提交转盘数据
        /// </summary>
        /// <param name="data"></param>
        public void JsInter_SaveTurntable(JObject data)
        {
            try
            {
                Dictionary<string, string> pars = new Dictionary<string, string>();
                // The whole page object travels as one JSON string under the KeyNameData field.
                pars.Add(Consts.KeyNameData, JsonConvert.SerializeObject(data));
                var result = this.HttpPost(Consts.URL_Turntable_Save, pars, "");

                var success = false;
                JObject jData = null;
                string message = string.Empty;
                // Both the failed and the canceled markers leave success false and jData null, so
                // the save-failed notification is shown.
                if (string.Compare(Consts.RequestFailed, result) != 0 && string.Compare(Consts.RequestCanceled, result) != 0)
                {
                    jData = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(jData[Consts.KeyNameBool]))
                    {
                        success = true;
                    }
                    else
                    {
                        message = CheckData.Check_String(jData[Consts.KeyMessage]);
                    }
                }

                if (HostForm.IsHandleCreated && !HostForm.IsDisposed)
                {//不等待返回值
                    HostForm.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            HostForm.Chromium.ExecuteJavascript(Consts.NotificationSuccess + TurntableTexts.SaveSucceeded() + Consts.NotificationErrorEnd);
                            // The server's message is escaped before it goes into script text, so
                            // quotes or markup in it cannot break the injected call.
                            HostForm.Chromium.ExecuteJavascript(Consts.NotificationMessage + EscapeJsText(CheckData.Check_String(jData[Consts.KeyMessage])) + Consts.NotificationErrorEnd);
                        }
                        else
                        {
                            HostForm.Chromium.ExecuteJavascript(Consts.NotificationError + TurntableTexts.SaveFailed() + Consts.NotificationErrorEnd);
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsInter_SaveTurntable ERROR:" + ex.ToString());
            }
        }

        /// <summary>
        /// 转动转盘
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="data"></param>
        /// <param name="successCallBack"></param>
        public void JsInter_TurnTurntable(string filename, JObject data, string successCallBack)
        {
            try
            {
                Dictionary<string, string> pars = new Dictionary<string, string>();
                pars.Add(Consts.KeyNameAction, Consts.ActionTurnTurntable);
                // Unlike the other requests, this one passes filename as HttpPost's third
                // argument.
                var result = this.HttpPost(Consts.URL_Turntable_Turn, pars, filename);

                var success = false;
                JObject jData = null;
                string message = string.Empty;
                if (string.Compare(Consts.RequestFailed, result) != 0)
                {
                    jData = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(jData[Consts.KeyNameBool]))
                    {
                        success = true;
                        // The server body and message are written into the caller's data object,
                        // which is then handed to the callback together with the callback name.
                        data[Consts.KeyTurntableBody] = jData[Consts.KeyNameBody];
                        data[Consts.KeyTurntableMessage] = jData[Consts.KeyMessage];
                    }
                    else
                    {
                        message = CheckData.Check_String(jData[Consts.KeyMessage]);
                    }
                }

                if (HostForm.IsHandleCreated && !HostForm.IsDisposed)
                {//不等待返回值
                    HostForm.BeginInvoke(new Action(() => TurnTurntableCallBack(success, data, successCallBack)));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JsInter_TurnTurntable ERROR:" + ex.ToString());
            }
        }

        private static string EscapeJsText(string text)
        {
            var quoted = JsonConvert.ToString(text ?? string.Empty, '"', StringEscapeHandling.EscapeHtml);
            // Drops the first and last characters, the surrounding quotes, so "a\"b" becomes a\"b
            // and can be placed inside an existing script string.
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
