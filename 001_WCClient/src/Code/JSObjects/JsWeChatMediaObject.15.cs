/*
 * Fetches one page of results from a remote endpoint using a cached access token and passes the
 * outcome to an embedded Chromium page on the settings form's UI thread. FetchPage reads its
 * inputs from data, builds a request with an offset worked out from the page number and page size,
 * and picks one of several UI callbacks based on how the response turns out.
 */
using System;
using System.Web;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Models;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : JSObject
    {
        private sealed partial class MediaCaptureRequest
        {
            /// <summary>
            /// Every key, request name and comparison value in this class is looked up here by
            /// numeric id.
            /// </summary>
            private static string GetStringById(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            internal void FetchPage()
            {
                string firstParam = CheckData.Check_String(data[GetStringById(8346)]);
                int number = CheckData.Check_Int(data[GetStringById(426030)]);
                int count = CheckData.Check_Int(data[GetStringById(122944)]);
                string secondParam = CheckData.Check_String(data[GetStringById(8360)]);
                string thirdParam = CheckData.Check_String(data[GetStringById(41170)]);
                string fourthParam = CheckData.Check_String(data[GetStringById(95352)]);

                JObject hr_data = new JObject();
                // Turns the 1-based page number into a zero-based item offset: number 3 with count
                // 10 gives (3-1)*10 = 20.
                hr_data.Add(GetStringById(415760), (number - 1) * count);
                hr_data.Add(GetStringById(2002), count);
                hr_data.Add(GetStringById(8346), firstParam);
                hr_data.Add(GetStringById(8360), secondParam);
                hr_data.Add(GetStringById(41170), thirdParam);
                hr_data.Add(GetStringById(95352), fourthParam);

                var token_obj = SettingCacheManager.GetMPAccessToken(true);
                // With no token the method returns quietly, so no UI callback is raised.
                if (token_obj == null)
                {
                    return;
                }
                hr_data.Add(GetStringById(10740), CheckData.Check_String(token_obj.token));

                string result = Owner.settingForm.WeChat_Token_HttpRequest(GetStringById(426722), hr_data, "");
                // A response equal to this resource string ends the call without any UI update.
                if (String.Compare(GetStringById(25788), result) == 0)
                {
                    return;
                }

                JObject result_obj = JsonConvert.DeserializeObject(result) as JObject;

                // BeginInvoke needs a live window handle, so every callback below is skipped once
                // the form has no handle or has been disposed.
                if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                {
                    return;
                }

                if (result_obj == null)
                {
                    Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaCommand36));
                    return;
                }

                // Only one specific error value resets the cached token before notifying, so a
                // later call fetches a fresh token; any other error uses a separate callback.
                bool isError = Convert.ToBoolean(result_obj[GetStringById(25814)]);
                if (isError)
                {
                    if (result_obj[GetStringById(25832)].ToString() == GetStringById(25842))
                    {
                        SettingCacheManager.ResetMPAccessToken();
                        Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaStop3));
                    }
                    else
                    {
                        Owner.settingForm.BeginInvoke(new Action(Owner.SendMediaCommand37));
                    }
                    return;
                }

                // The payload is itself a JSON string inside the response and is parsed a second
                // time.
                JObject obj_data = JsonConvert.DeserializeObject(CheckData.Check_String(result_obj[GetStringById(25868)])) as JObject;
                if (obj_data == null)
                {
                    return;
                }

                int total = CheckData.Check_Int(obj_data[GetStringById(415838)]);
                // Ceiling rounds a partial page up: total 25 with count 10 gives 2.5, which
                // becomes 3 pages.
                int totalpage = (int)Math.Ceiling((double)total / (double)count);
                Owner.settingForm.BeginInvoke(new Action(delegate
                {
                    // Concatenates a prefix, a value from the payload, totalpage, total and number
                    // into one script string, run in the named frame on the UI thread.
                    string s = GetStringById(445652) + CheckData.Check_String(obj_data[GetStringById(10728)]) + GetStringById(444) + totalpage + GetStringById(444) + total + GetStringById(444) + number + GetStringById(500);
                    Owner.settingForm.Chromium.Browser.GetFrame(GetStringById(18260)).ExecuteJavaScript(s);
                }));
            }
        }

        private sealed partial class SendState
        {
            /// <summary>
            /// Pairs the request data with the media object it belongs to.
            /// </summary>
            public JObject data;
            public JsWeChatMediaObject Media;
        }
    }
}
