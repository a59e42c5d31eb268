/*
 * Sends a JSON request for a media object and routes the reply back onto the owning form's UI
 * thread. MediaUploadWorkflow adds an access token and operator ID to the caller's payload, posts
 * it through the owning form, and parses the reply. Depending on the reply, it queues a
 * navigate-back notice, a scan-result notice, or a JsExecutionStep whose Execute builds a script
 * and runs it in the embedded Chromium browser. Every UI action goes through the Owner's
 * settingForm, so that form must still have a live handle when results arrive.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Chromium.WebBrowser;
using Chromium;
using Chromium.Remote;

using Net.HtmlUI;

using WCClient.Code.Models;
using WCClient.Code.Common;

using WCClient.Code.DB;
using ThoughtWorks.QRCode.Codec;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : JSObject
    {
        /// <summary>
        /// Run adds keys to data in place, and JObject.Add throws on a duplicate property name, so
        /// a payload that already holds these keys, or one run twice, fails before any request is
        /// sent.
        /// </summary>
        private sealed class MediaUploadWorkflow
        {
            public JObject data;
            public JsWeChatMediaObject Owner;

            internal void Run()
            {
                TokenItem token = SettingCacheManager.GetMPAccessToken(true);
                // Without a token the workflow ends here with no UI notification.
                if (token == null) return;

                data.Add("token", (JToken)(string)CheckData.Check_String(token.token));
                data.Add("operator", (JToken)Config.OperatorID);

                string res = Owner.settingForm.WeChat_Token_HttpRequest((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(157996), data, "");

                // A reply equal to this looked-up string ends the workflow without touching the
                // UI.
                if (string.Compare((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(25788), res) == 0) return;

                JsExecutionStep step = new JsExecutionStep();
                step.Parent = this;
                // Malformed JSON, or JSON that is not an object, leaves ResultJson null, and that
                // case is reported below as navigate-back rather than as an exception.
                try
                {
                    step.ResultJson = JsonConvert.DeserializeObject(res) as JObject;
                }
                catch (JsonException)
                {
                    step.ResultJson = null;
                }

                // This check comes before any BeginInvoke because BeginInvoke throws on a form
                // that has no handle or has been disposed.
                if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed) return;

                if (step.ResultJson == null)
                {
                    Owner.settingForm.BeginInvoke(new Action(Owner.NotifyNavigateBack));
                    return;
                }

                // A missing status field gives a null token, which Convert.ToBoolean reads as
                // false, so the reply takes the scan-result path.
                bool jstate = Convert.ToBoolean(step.ResultJson[(string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(25814)]);
                if (jstate)
                {
                    Owner.settingForm.BeginInvoke(new Action(step.Execute));
                }
                else
                {
                    Owner.settingForm.BeginInvoke(new Action(Owner.NotifyScanResult));
                }
            }
        }

        /// <summary>
        /// Execute is only queued through BeginInvoke, so it runs on the UI thread and can safely
        /// reach the browser through Parent.Owner.
        /// </summary>
        private sealed class JsExecutionStep
        {
            public JObject ResultJson;
            public MediaUploadWorkflow Parent;

            internal void Execute()
            {
                string value = (string)CheckData.Check_String(ResultJson[(string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(25832)]);
                string prefix = (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(40680);
                string suffix = (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358);

                string script;
                // Any field value other than this looked-up string, including an empty one,
                // selects the second helper value.
                if (value == (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(113046))
                {
                    script = string.Concat(prefix, (string)AppContextProvider.RuntimeHelper.hop8jO37Gk(), suffix);
                }
                else
                {
                    script = string.Concat(prefix, (string)AppContextProvider.RuntimeHelper.vXSGGJoHLZ(), suffix);
                }

                Parent.Owner.settingForm.Chromium.ExecuteJavascript(script);
            }
        }

        private sealed partial class MediaUploadContext
        {
            /// <summary>
            /// These fields carry a payload and its owner together, with the same shape as
            /// MediaUploadWorkflow's fields.
            /// </summary>
            public JObject data;
            public JsWeChatMediaObject Owner;
        }
    }
}
