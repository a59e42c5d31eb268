/*
 * These nested helpers each hold a JObject and a reference back to the plugin, so that work can be
 * queued later as parameterless Actions. The two workflows add Config.AccountID to their data,
 * post it with Http_Qy_Post and parse the reply as a JObject. If the form QFK0x5WeH2W still has a
 * live handle, they use BeginInvoke to move the next step onto its UI thread. That step is picked
 * by whether the reply parsed and by one boolean field in it. ResultScriptState carries the parsed
 * reply into that step and picks one of three scripts from a text field. All literal text comes
 * from a shared string table by numeric id.
 */
#region Using

using System;
using Net.HtmlUI;
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser.Event;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.Remote;
using Net.HtmlUI.Api.CSharp;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.MyTools;
using WCClient.View;
using System.Windows.Forms;
using System.Web;
using WCClient.Code.MyTools.JsonModel;

#endregion

namespace WCClient.Code.JSObjects
{
    public partial class JsWebPluginObject : JSObject
    {
        private sealed class JobRequestContext
        {
            /// <summary>
            /// Must be set before RunPageScript runs. A missing field makes the indexer return
            /// null, which serializes as the text null.
            /// </summary>
            public JObject JsonObject;
            public JsWebPluginObject Plugin;

            internal void RunPageScript()
            {
                // The script is a table prefix, then one field of JsonObject as JSON, then a table
                // suffix. It runs in a frame picked by name, not in the main frame.
                Plugin.QFK0x5WeH2W.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(452570) + JsonConvert.SerializeObject(JsonObject[LookupString(25868)]) + LookupString(500));
            }

            private static string LookupString(int id)
            {
                // The cast assumes the table entry for this id is a string.
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class HttpPostWorkflow
        {
            public JObject data;
            public JsWebPluginObject Plugin;

            internal void RunPostFlow()
            {
                // This changes the caller's object, so the account id also goes into the JSON that
                // SendDataToFrame later sends to the frame.
                data[LookupString(42164)] = Config.AccountID;
                // Runs on the calling thread. A null result ends the flow with no UI callback at
                // all.
                var http = Plugin.QFK0x5WeH2W.Http_Qy_Post(LookupString(452630), data);
                if (http != null)
                {
                    var jobj = JsonConvert.DeserializeObject(http.Html) as JObject;
                    // BeginInvoke needs a created, undisposed handle. Once the form is gone, the
                    // reply is dropped.
                    if (Plugin.QFK0x5WeH2W.IsHandleCreated && !Plugin.QFK0x5WeH2W.IsDisposed)
                    {
                        // Through "as", a reply whose JSON is not an object comes out as null.
                        if ((object)jobj == null)
                        {
                            Plugin.QFK0x5WeH2W.BeginInvoke(new Action(Plugin.ReportFailureDetail));
                        }
                        else if (Convert.ToBoolean((object)jobj[LookupString(25814)]))
                        {
                            Plugin.QFK0x5WeH2W.BeginInvoke(new Action(Plugin.ReportFailureSummary));
                        }
                        else
                        {
                            Plugin.QFK0x5WeH2W.BeginInvoke(new Action(SendDataToFrame));
                        }
                    }
                }
            }

            internal void SendDataToFrame()
            {
                // Two scripts run in order: first one in the main browser built around a
                // RuntimeHelper value, then one in the named frame that carries the whole data as
                // compact JSON.
                Plugin.QFK0x5WeH2W.Chromium.ExecuteJavascript(LookupString(135962) + AppContextProvider.RuntimeHelper.OPOGPO5mqC() + LookupString(7358));
                Plugin.QFK0x5WeH2W.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(452656) + JsonConvert.SerializeObject(data, Formatting.None) + LookupString(500));
            }

            private static string LookupString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ResultHandlingWorkflow
        {
            public JObject data;
            public JsWebPluginObject Plugin;

            internal void RunResultFlow()
            {
                data[LookupString(42164)] = Config.AccountID;
                var http = Plugin.QFK0x5WeH2W.Http_Qy_Post(LookupString(452712), data);
                if (http != null)
                {
                    // A new state object per reply gives the UI-thread step its own parsed reply,
                    // plus a way back to the plugin through Parent.
                    var state = new ResultScriptState();
                    state.Parent = this;
                    state.JsonObject = JsonConvert.DeserializeObject(http.Html) as JObject;
                    if (Plugin.QFK0x5WeH2W.IsHandleCreated && !Plugin.QFK0x5WeH2W.IsDisposed)
                    {
                        if ((object)state.JsonObject == null)
                        {
                            Plugin.QFK0x5WeH2W.BeginInvoke(new Action(Plugin.ReportFailureNotice));
                        }
                        else if (Convert.ToBoolean((object)state.JsonObject[LookupString(25814)]))
                        {
                            // Here a true flag leads to RunRecordFlow. In HttpPostWorkflow, a true
                            // flag leads to ReportFailureSummary instead.
                            Plugin.QFK0x5WeH2W.BeginInvoke(new Action(state.RunRecordFlow));
                        }
                        else
                        {
                            Plugin.QFK0x5WeH2W.BeginInvoke(new Action(state.evc));
                        }
                    }
                }
            }

            private static string LookupString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class ResultScriptState
        {
            public JObject JsonObject;
            public ResultHandlingWorkflow Parent;

            internal void RunRecordFlow()
            {
                // The field's text is compared with two table strings. The first match picks which
                // helper supplies the middle of the script, and any other value goes to the last
                // branch. All three branches use the same prefix and suffix.
                if (us1EGHrja23PYOyRK7oh(KpoiVvrjSSC4r9dy6TYM(JsonObject, i6rw8SrjOTVQDg5ZggXG(25832)).ToString(), i6rw8SrjOTVQDg5ZggXG(113046)))
                {
                    owH7YQrjxIha3HeorJew(mUtsjTrjRpO93kphxdiH(Parent.Plugin.QFK0x5WeH2W), gRBIpUrj3aRor5wjTMhL(i6rw8SrjOTVQDg5ZggXG(40680), tp1C50rjBm1UyUU5ZHyi(), i6rw8SrjOTVQDg5ZggXG(7358)));
                }
                else if (us1EGHrja23PYOyRK7oh(KpoiVvrjSSC4r9dy6TYM(JsonObject, i6rw8SrjOTVQDg5ZggXG(25832)).ToString(), i6rw8SrjOTVQDg5ZggXG(113002)))
                {
                    owH7YQrjxIha3HeorJew(mUtsjTrjRpO93kphxdiH(Parent.Plugin.QFK0x5WeH2W), gRBIpUrj3aRor5wjTMhL(i6rw8SrjOTVQDg5ZggXG(40680), P9CgEPrju5JITIO9ln2s(), i6rw8SrjOTVQDg5ZggXG(7358)));
                }
                else
                {
                    owH7YQrjxIha3HeorJew(mUtsjTrjRpO93kphxdiH(Parent.Plugin.QFK0x5WeH2W), gRBIpUrj3aRor5wjTMhL(i6rw8SrjOTVQDg5ZggXG(40680), H8EoCYrjwxc3H9MB9udQ(), i6rw8SrjOTVQDg5ZggXG(7358)));
                }
            }
        }
    }
}
