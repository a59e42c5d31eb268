/*
 * Runs token-authenticated requests for the media bridge object on a worker path and reports the
 * outcome back on the settings form's UI thread. Each nested state class reads values from its
 * JObject payload, fetches an access token, sends a request through the owner's settings form, and
 * parses the reply as JSON. A null token or a reply equal to a looked-up sentinel ends the run
 * silently. Otherwise one of three owner callbacks is queued with BeginInvoke, chosen by whether
 * the reply parsed to an object and whether its boolean field is true.
 */
using System;
using System.Text;
using Chromium.WebBrowser;
using System.Windows.Forms;
using WCClient.ChromeUI;
using WCClient.Object;
using Chromium.Remote.Event;
using Chromium;
using WCClient.Code;
using Newtonsoft.Json;
using WCClient.Code.Models;
using WCClient.Code.Common;
using Newtonsoft.Json.Linq;
using WCClient.Code.Enums;
using WCClient.Code.Mine;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : JSObject
    {
        private sealed partial class MediaChooseState
        {
            /// <summary>
            /// The caller must assign data and Owner before calling Run.
            /// </summary>
            internal void Run()
            {
                int type = CheckData.Check_Int(data[(string)global::StringTable.ResourceLookup.GetString(440752)]);
                TokenItem token = SettingCacheManager.GetMPAccessToken(true);

                if (token == null)
                    return;

                // The token is added to the caller's own payload rather than to a copy.
                // JObject.Add throws if the key already exists, so the same payload cannot pass
                // through Run twice.
                data.Add((string)global::StringTable.ResourceLookup.GetString(10740), CheckData.Check_String(token.token));

                string result = String.Empty;
                // Only a type of exactly 1 selects the first endpoint; 0, 2 or any other value
                // selects the second.
                if (type == 1)
                    result = Owner.settingForm.WeChat_Token_HttpRequest((string)global::StringTable.ResourceLookup.GetString(444500), data, "");
                else
                    result = Owner.settingForm.WeChat_Token_HttpRequest((string)global::StringTable.ResourceLookup.GetString(444528), data, "");

                if (String.Compare((string)global::StringTable.ResourceLookup.GetString(25788), result) == 0)
                    return;

                JObject json = (JsonConvert.DeserializeObject(result)) as JObject;
                // BeginInvoke needs a live window handle, so this check must come before any
                // callback is queued. If the form has closed, the reply is dropped.
                if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                    return;

                // A reply that parses to a JSON array or a scalar fails the as-cast, so it is
                // treated like a missing object.
                if (json == null)
                {
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaStatusA28));
                    return;
                }

                // If the key is absent, the indexer returns null and Convert.ToBoolean(null)
                // yields false. The run then takes the else branch, just as it does for an
                // explicit false.
                if (Convert.ToBoolean(json[(string)global::StringTable.ResourceLookup.GetString(25814)]))
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaStatusA29));
                else
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaStatusB10));
            }
        }

        /// <summary>
        /// Carries one upload request: data holds the caller's values and Owner supplies the form
        /// and the callbacks.
        /// </summary>
        private sealed class MediaUploadState3
        {
            public JObject data;
            public JsWeChatMediaObject Owner;

            internal void Run()
            {
                string firstValue = CheckData.Check_String(data[(string)global::StringTable.ResourceLookup.GetString(8346)]);
                string secondValue = CheckData.Check_String(data[(string)global::StringTable.ResourceLookup.GetString(69512)]);
                string thirdValue = CheckData.Check_String(data[(string)global::StringTable.ResourceLookup.GetString(61008)]);
                TokenItem token = SettingCacheManager.GetMPAccessToken(true);

                if (token == null)
                    return;

                // Builds a fresh parameter object, so the caller's data is left unchanged. Only
                // these four keys are sent.
                JObject jsonParam = new JObject();
                jsonParam.Add((string)global::StringTable.ResourceLookup.GetString(10740), CheckData.Check_String(token.token));
                jsonParam.Add((string)global::StringTable.ResourceLookup.GetString(8346), firstValue);
                jsonParam.Add((string)global::StringTable.ResourceLookup.GetString(61008), thirdValue);
                jsonParam.Add((string)global::StringTable.ResourceLookup.GetString(69512), secondValue);

                string result = Owner.settingForm.WeChat_Token_HttpRequest((string)global::StringTable.ResourceLookup.GetString(70180), jsonParam, "");
                if (String.Compare((string)global::StringTable.ResourceLookup.GetString(25788), result) == 0)
                    return;

                JObject json = (JsonConvert.DeserializeObject(result)) as JObject;
                if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                    return;

                // The three outcomes map to their callbacks as follows: no object goes to
                // SendMediaCommand1, a true flag to SendMediaCommand2, and anything else to
                // SendMediaPause1.
                if (json == null)
                {
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaCommand1));
                    return;
                }

                if (Convert.ToBoolean(json[(string)global::StringTable.ResourceLookup.GetString(25814)]))
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaCommand2));
                else
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaPause1));
            }
        }

        /// <summary>
        /// Works like MediaUploadState3 but sends a text value and an integer read from data.
        /// </summary>
        private sealed class MediaPreviewState3
        {
            public JObject data;
            public JsWeChatMediaObject Owner;

            internal void Run()
            {
                string mediaValue = CheckData.Check_String(data[(string)global::StringTable.ResourceLookup.GetString(8346)]);
                int number = CheckData.Check_Int(data[(string)global::StringTable.ResourceLookup.GetString(30548)]);
                TokenItem token = SettingCacheManager.GetMPAccessToken(true);

                if (token == null)
                    return;

                JObject jsonParam = new JObject();
                jsonParam.Add((string)global::StringTable.ResourceLookup.GetString(10740), CheckData.Check_String(token.token));
                jsonParam.Add((string)global::StringTable.ResourceLookup.GetString(8346), mediaValue);
                // The number is stored as an integer JSON token, not as a string.
                jsonParam.Add((string)global::StringTable.ResourceLookup.GetString(30548), number);

                string result = Owner.settingForm.WeChat_Token_HttpRequest((string)global::StringTable.ResourceLookup.GetString(157790), jsonParam, "");
                if (String.Compare((string)global::StringTable.ResourceLookup.GetString(25788), result) == 0)
                    return;

                JObject json = (JsonConvert.DeserializeObject(result)) as JObject;
                if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                    return;

                // The outcomes map as follows: no object goes to SendMediaCommand3, a true flag to
                // SendMediaCommand4, and anything else to SendMediaPlay1.
                if (json == null)
                {
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaCommand3));
                    return;
                }

                if (Convert.ToBoolean(json[(string)global::StringTable.ResourceLookup.GetString(25814)]))
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaCommand4));
                else
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaPlay1));
            }
        }

        private sealed partial class MediaSaveState3
        {
            /// <summary>
            /// These fields mirror the other state classes: the input payload and the owning object
            /// whose form performs the requests.
            /// </summary>
            public JObject data;
            public JsWeChatMediaObject Owner;
        }
    }
}
