/*
 * Two handlers send a JObject to a server through settingForm.WeChatHttpRequest, parse the reply
 * as JSON and report the result by running JavaScript in the form's embedded Chromium browser. UI
 * work is queued onto the form's thread with BeginInvoke and is skipped once the form has no
 * handle or is disposed. Exceptions raised on the calling thread are caught and logged.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Net.HtmlUI;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : JSObject
    {
        /// <summary>
        /// Every script fragment and JSON key below is fetched from the shared string table by
        /// numeric id and cast to string.
        /// </summary>
        private static string ResourceText(int id)
        {
            return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        #region 给卖家设置关键词规则
        public void EVRARASetCustomerWeiXinKeyWordRole(JObject data)
        {
            try
            {
                //设置关键词
                var res = settingForm.WeChatHttpRequest("wxapi/friendkeywordrole/", data, "");
                // A reply exactly equal to this looked-up text ends the call with no UI update,
                // since string.Compare returns 0 only on an exact match.
                if (string.Compare(ResourceText(25788), res) == 0)
                    return;
                // Non-object JSON, such as an array, makes the as-cast yield null, which leads to
                // the branch below.
                var jobj = JsonConvert.DeserializeObject(res) as JObject;
                // BeginInvoke needs a created handle, so once the form is closed the reply is
                // dropped here.
                if (!settingForm.IsHandleCreated || settingForm.IsDisposed)
                    return;
                if (jobj == null)
                {
                    settingForm.BeginInvoke(new Action(kXI0dYFQ2oF));
                    return;
                }
                // The lambda captures jobj and runs later on the UI thread, after this try block
                // has finished.
                settingForm.BeginInvoke(new Action(() => {
                    // A true flag runs a single script and stops; otherwise a script runs in the
                    // main frame and another runs in a named frame.
                    if (CheckData.Check_Bool(jobj[ResourceText(25814)]))
                    {
                        settingForm.Chromium.ExecuteJavascript(ResourceText(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + ResourceText(7358));
                        return;
                    }
                    settingForm.Chromium.ExecuteJavascript(ResourceText(135962) + AppContextProvider.RuntimeHelper.OEbGBLQAyb() + ResourceText(7358));
                    // A second field of the reply is inserted as text between two looked-up
                    // fragments.
                    settingForm.Chromium.Browser.GetFrame(ResourceText(18260)).ExecuteJavaScript(ResourceText(431778) + jobj[ResourceText(25868)].ToString() + ResourceText(500));
                 }));

            }
            catch (Exception err)
            {
                // The exception is logged with its full text and is not rethrown.
                LogHelper.Log("js处理保存关键词" + err.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Follows the same flow as the method above but uses a request path from the string table,
        /// a different helper value for the script, a different frame script prefix and a different
        /// log text.
        /// </summary>
        public void SubmitCustomerWeiXinKeyWordRole(JObject data)
        {
            try
            {
                var res = settingForm.WeChatHttpRequest(ResourceText(140194), data, "");
                if (string.Compare(ResourceText(25788), res) == 0)
                    return;
                var jobj = JsonConvert.DeserializeObject(res) as JObject;
                if (!settingForm.IsHandleCreated || settingForm.IsDisposed)
                    return;
                if (jobj == null)
                {
                    settingForm.BeginInvoke(new Action(uPY0do0amn1));
                    return;
                }
                settingForm.BeginInvoke(new Action(() => {
                    if (CheckData.Check_Bool(jobj[ResourceText(25814)]))
                    {
                        settingForm.Chromium.ExecuteJavascript(ResourceText(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + ResourceText(7358));
                        return;
                    }
                    settingForm.Chromium.ExecuteJavascript(ResourceText(135962) + AppContextProvider.RuntimeHelper.DfeJKmVs6p() + ResourceText(7358));
                    settingForm.Chromium.Browser.GetFrame(ResourceText(18260)).ExecuteJavaScript(ResourceText(431710) + jobj[ResourceText(25868)].ToString() + ResourceText(500));
                 }));

            }
            catch (Exception err)
            {
                LogHelper.Log(ResourceText(166564) + err.ToString());
            }
        }
    }
}
