/*
 * Fetches one page of media material through an HTTP request authorized by a cached MP access
 * token, then hands the outcome to the settings form's UI thread. FetchMediaPage reads the paging
 * fields from its data, turns the page number into an offset, posts the request and checks the
 * reply. A good reply is wrapped in MediaData and PageInfo2, and PushPageInfoToBrowser then runs a
 * script in a named browser frame. Error replies pick one of several Media callbacks, and one
 * error code also clears the cached token. RequestAccessToken follows the same sequence for a
 * single-value request and passes the parsed reply to TokenResult.ApplyResult.
 */
using System;
using System.Linq;
using System.Text;
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using Newtonsoft.Json;
using ChromeUI;
using WCClient.Code.Models;
using System.Windows.Forms;
using System.Net.NetworkInformation;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : JSObject
    {
        private sealed partial class SendState
        {
            internal void FetchMediaPage()
            {
                // The holder keeps the page number and a link back to this SendState, so
                // PushPageInfoToBrowser can later reach Media.settingForm through
                // MediaData.PageNumberRef.Owner.
                PageNumberHolder pageHolder = new PageNumberHolder();
                pageHolder.Owner = this;
                string type = CheckData.Check_String(data[GetString(8346)]);
                pageHolder.number = CheckData.Check_Int(data[GetString(426030)]);
                int pageSize = CheckData.Check_Int(data[GetString(122944)]);
                string d = CheckData.Check_String(data[GetString(8360)]);
                string e = CheckData.Check_String(data[GetString(41170)]);
                string f = CheckData.Check_String(data[GetString(95352)]);

                JObject request = new JObject();
                // Page numbers are one-based: page 3 with a page size of 20 gives offset (3 - 1) *
                // 20 = 40, and page 1 gives offset 0.
                request.Add(GetString(415760), (pageHolder.number - 1) * pageSize);
                request.Add(GetString(2002), pageSize);
                request.Add(GetString(8346), type);
                request.Add(GetString(8360), d);
                request.Add(GetString(41170), e);
                request.Add(GetString(95352), f);

                TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);
                // With no token available the method returns without queuing any UI callback, so
                // the page receives no answer.
                if (tokenItem == null)
                {
                    return;
                }
                request.Add(GetString(10740), CheckData.Check_String(tokenItem.token));

                string response = Media.settingForm.WeChat_Token_HttpRequest(GetString(426684), request, "");
                // A response equal to this lookup string ends the method silently, before parsing
                // and before any callback.
                if (string.Compare(GetString(25788), response) == 0)
                {
                    return;
                }

                MediaData mediaData = new MediaData();
                mediaData.PageNumberRef = pageHolder;
                JObject result = JsonConvert.DeserializeObject(response) as JObject;

                Control form = Media.settingForm;
                // These checks come before every BeginInvoke below, because BeginInvoke throws on
                // a control whose handle does not exist.
                if (!form.IsHandleCreated || form.IsDisposed)
                {
                    return;
                }

                // The reply parsed to null, for example when the JSON is not an object.
                if (result == null)
                {
                    form.BeginInvoke(new Action(Media.SendMediaCommand38));
                    return;
                }

                // A true value in this field marks a failed request, and the error code then
                // decides which callback runs.
                if (Convert.ToBoolean(result[GetString(25814)]))
                {
                    string errcode = result[GetString(25832)].ToString();
                    if (errcode == GetString(25842))
                    {
                        // AccessToken 失效重新获取
                        SettingCacheManager.ResetMPAccessToken();
                        form.BeginInvoke(new Action(Media.SendMediaStop4));
                    }
                    else if (errcode == GetString(137098))
                    {
                        form.BeginInvoke(new Action(Media.SendMediaSeek3));
                    }
                    else
                    {
                        form.BeginInvoke(new Action(Media.OnMaterialRequestFailed));
                    }
                    return;
                }

                // The payload is a JSON string stored inside a field of the reply, so it is parsed
                // a second time; if that fails the method returns without a callback.
                mediaData.obj_data = JsonConvert.DeserializeObject(CheckData.Check_String(result[GetString(25868)])) as JObject;
                if (mediaData.obj_data == null)
                {
                    return;
                }

                PageInfo2 pageInfo = new PageInfo2();
                pageInfo.MediaData = mediaData;
                pageInfo.total = CheckData.Check_Int(mediaData.obj_data[GetString(415838)]);
                //总页数
                pageInfo.totalpage = (int)Math.Ceiling((double)pageInfo.total / (double)pageSize);
                // The browser update is queued and runs asynchronously on the form's UI thread,
                // after this method has returned.
                form.BeginInvoke(new Action(pageInfo.PushPageInfoToBrowser));
            }

            /// <summary>
            /// Resolves a numeric id to its text through the global string table, which supplies
            /// every key, URL and sentinel used here.
            /// </summary>
            internal static string GetString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }

        /// <summary>
        /// Carries the parsed payload and the page holder from the worker method to the UI-thread
        /// callback.
        /// </summary>
        private sealed class MediaData
        {
            public JObject obj_data;
            public PageNumberHolder PageNumberRef;
        }

        private sealed class PageInfo2
        {
            public int totalpage;
            public int total;
            public MediaData MediaData;

            /// <summary>
            /// Expects settingForm to be a WinFormium, because the cast throws otherwise. It builds
            /// one script from a lookup prefix, a list field from the payload, the total page
            /// count, the item total and the current page, separated by lookup strings and ended by
            /// a suffix.
            /// </summary>
            internal void PushPageInfoToBrowser()
            {
                Net.HtmlUI.WinFormium form = (Net.HtmlUI.WinFormium)MediaData.PageNumberRef.Owner.Media.settingForm;
                CfxFrame frame = form.Chromium.Browser.GetFrame(GetString(18260));
                frame.ExecuteJavaScript(string.Concat(new object[]
                {
                    GetString(445652),
                    CheckData.Check_String(MediaData.obj_data[GetString(10728)]),
                    GetString(444),
                    totalpage,
                    GetString(444),
                    total,
                    GetString(444),
                    MediaData.PageNumberRef.number,
                    GetString(500)
                }));
            }

            internal static string GetString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }

        private sealed class PageNumberHolder
        {
            public int number;
            public SendState Owner;
        }

        private sealed partial class ResponseState
        {
            public JObject data;
            public JsWeChatMediaObject Owner;

            /// <summary>
            /// Sends one value from data, together with the current token, to a second endpoint. It
            /// stops silently on a missing token, the sentinel response or an unusable form, as
            /// FetchMediaPage does.
            /// </summary>
            internal void RequestAccessToken()
            {
                string requestValue = CheckData.Check_String(data[GetString(30548)]);
                JObject request = new JObject();
                request.Add(GetString(30548), requestValue);

                TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);
                if (tokenItem == null)
                {
                    return;
                }
                request.Add(GetString(10740), CheckData.Check_String(GetTokenValue(tokenItem)));

                string response = Owner.settingForm.WeChat_Token_HttpRequest(GetString(445690), request, "");
                if (CompareStrings(GetString(25788), response) == 0)
                {
                    return;
                }

                TokenResult result = new TokenResult();
                result.Owner = this;
                result.jobj = DeserializeJson(response) as JObject;

                if (!IsControlHandleCreated(Owner.settingForm) || IsControlDisposed(Owner.settingForm))
                {
                    return;
                }

                if (result.jobj == null)
                {
                    // A null parse reports through OnTokenResponseEmpty, and a set error flag
                    // reports through OnTokenResponseError. Neither of these clears the cached
                    // token.
                    InvokeOnControl(Owner.settingForm, new Action(Owner.OnTokenResponseEmpty));
                    return;
                }

                if (ToBool(result.jobj[GetString(25814)]))
                {
                    InvokeOnControl(Owner.settingForm, new Action(Owner.OnTokenResponseError));
                    return;
                }

                // Only a reply that parsed and has no error flag reaches ApplyResult, which runs
                // on the UI thread.
                InvokeOnControl(Owner.settingForm, new Action(result.ApplyResult));
            }

            internal static string GetString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }
    }
}
