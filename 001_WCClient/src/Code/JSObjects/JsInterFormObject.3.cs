/*
 * Runs group and data requests against the server and reports each outcome back to the embedded
 * browser page as a JavaScript call. A state object (GroupCallState or DataCallState) builds the
 * query parameters, makes a blocking call through Owner.SendTokenGetRequest and decides success
 * from the reply. It then hands a paired notifier, which holds the success flag and a back
 * reference to the request, to the browser control's BeginInvoke, so the script runs later on the
 * UI thread. Any exception during a request is logged, and no script is sent for that request.
 */
using Chromium;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Chromium.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using WCClient.Code;
using WCClient.Code.Common;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterFormObject : JSObject
    {
        private sealed partial class GroupCallState
        {
            internal void ProcessGroup()
            {
                try
                {
                    // The notifier keeps a reference to this request so that, when it runs on the
                    // UI thread, it can still read groupid and Owner.
                    ResultNotifier notifier = new ResultNotifier();
                    notifier.Request = this;

                    Dictionary<string, string> postData = new Dictionary<string, string>();
                    postData.Add(LookupString(41170), groupid);

                    // This is a blocking call that runs on whatever thread invokes ProcessGroup,
                    // with an empty string as the third argument.
                    string result = Owner.SendTokenGetRequest(LookupString(139478), postData, "");

                    // The flag starts false, so every reply that does not pass both checks below
                    // is reported as a failure.
                    notifier.success = false;

                    // A reply that exactly equals either of the two looked-up strings counts as a
                    // failure before any JSON parsing is attempted.
                    if (string.Compare(LookupString(25788), result) != 0 && string.Compare(LookupString(122750), result) != 0)
                    {
                        // The "as" cast gives null for a reply that is JSON but not an object, so
                        // the indexer below throws and the catch logs the error; the page then
                        // gets no script.
                        JObject data = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(data[LookupString(25814)]))
                            notifier.success = true;
                    }

                    // BeginInvoke throws on a control that has no handle or has been disposed, so
                    // this check drops the callback instead of failing.
                    if (Owner.Browser.IsHandleCreated && !(Owner.Browser.IsDisposed))
                    {
                        Owner.Browser.BeginInvoke(new Action(notifier.SendResultToPage));
                    }
                }
                catch (Exception er)
                {
                    LogHelper.Log(LookupString(122574) + er.ToString());
                }
            }

            private static string LookupString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ResultNotifier
        {
            public bool success;
            public GroupCallState Request;

            internal void SendResultToPage()
            {
                if (success)
                {
                    Request.Owner.Browser.Chromium.ExecuteJavascript(LookupString(420470) + ToScriptValue(Request.groupid) + LookupString(500));
                }
                else
                {
                    Request.Owner.Browser.Chromium.ExecuteJavascript(LookupString(121268) + ModuleRegistry.ModuleLocator.HFZi64sC61() + LookupString(7358));
                }
            }

            /// <summary>
            /// Numeric ids go in as bare literals and everything else becomes a quoted JSON string;
            /// for example "123" gives 123 and "-5" gives -5. With these parse settings " 12" gives
            /// "\" 12\"", and a value too large for a long is also quoted.
            /// </summary>
            private static string ToScriptValue(string value)
            {
                long number;
                if (value != null && long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                    return value;
                return JsonConvert.ToString(value);
            }

            private static string LookupString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class DataCallState
        {
            public JObject data;
            public JsInterFormObject Owner;

            internal void ProcessData()
            {
                try
                {
                    DataNotifier notifier = new DataNotifier();
                    notifier.Request = this;

                    Dictionary<string, string> postData = new Dictionary<string, string>();
                    // If the payload lacks either key, the indexer returns null, ToString throws,
                    // and the exception is logged at the catch below.
                    postData.Add(LookupString(41170), data[LookupString(41170)].ToString());
                    postData.Add(LookupString(168790), data[LookupString(168790)].ToString());

                    string result = Owner.SendTokenGetRequest(LookupString(420530), postData, "");

                    notifier.success = false;

                    if (string.Compare(LookupString(25788), result) != 0 && string.Compare(LookupString(122750), result) != 0)
                    {
                        JObject resultData = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(resultData[LookupString(25814)]))
                            notifier.success = true;
                    }

                    if (Owner.Browser.IsHandleCreated && !(Owner.Browser.IsDisposed))
                    {
                        Owner.Browser.BeginInvoke(new Action(notifier.SendDataResultToPage));
                    }
                }
                catch (Exception er)
                {
                    LogHelper.Log(LookupString(122632) + er.ToString());
                }
            }

            private static string LookupString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class DataNotifier
        {
            public bool success;
            public DataCallState Request;

            internal void SendDataResultToPage()
            {
                if (success)
                {
                    // On success the whole request payload is embedded in the script as compact
                    // single-line JSON.
                    Request.Owner.Browser.Chromium.ExecuteJavascript(LookupString(420552) + JsonConvert.SerializeObject(Request.data, Formatting.None) + LookupString(500));
                }
                else
                {
                    // The failure script is built the same way as the group failure script in
                    // SendResultToPage.
                    Request.Owner.Browser.Chromium.ExecuteJavascript(LookupString(121268) + ModuleRegistry.ModuleLocator.HFZi64sC61() + LookupString(7358));
                }
            }

            private static string LookupString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class DataUpdateState
        {
            /// <summary>
            /// This part of DataUpdateState only holds the payload and its owning object.
            /// </summary>
            public JObject data;
            public JsInterFormObject Owner;
        }
    }
}
