/*
 * Deletes and edits knowledge reminder records on the configuration server, then reports the
 * result to the browser in the settings form. Each operation builds a key/value list and sends it
 * through RequestCommon.HttpGetData to a cfg_data URL that carries the action and the account ID.
 * It then reads the error flag in the JSON reply. On success the owning JsKnowledgeObject's local
 * list is updated with RemoveType or SetTypeName. The outcome goes into a ResultNotifier or
 * SaveState and is passed to the settings form with BeginInvoke, so the browser script runs on the
 * form's UI thread.
 */
using Chromium;
using Chromium.Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Datas;
using WCClient.Code.Model;

namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject : Chromium.WebBrowser.JSObject
    {
        private sealed partial class ConfirmBoxContext
        {
            /// <summary>
            /// 删除知识提醒
            /// </summary>
            internal void FetchKnowledge()
            {
                try
                {
                    // The notifier keeps a reference back to this context so NotifyBrowser can
                    // still reach ItemId and Owner after it is marshaled to the UI thread.
                    ResultNotifier notifier = new ResultNotifier();
                    notifier.Fetch = this;
                    Dictionary<string, string> list = new Dictionary<string, string>();
                    list.Add("ZSTX_ID", ItemId.ToString());
                    // The Ticks value makes each request URL different; two deletes made a second
                    // apart carry Ticks values about ten million apart.
                    string url = Config.ServerURL + "/cfg_data/App?Action=Del&Entity=T_Knowledge&AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
                    string data = RequestCommon.HttpGetData(url, HttpKeys.B64Values.CfgDataKey, list);
                    // These defaults mean that a reply equal to JsonKeys.ResultKey is reported as
                    // a failure with an empty error.
                    notifier.success = false;
                    notifier.error = string.Empty;
                    if (string.Compare(JsonKeys.ResultKey, data) != 0)
                    {
                        JObject solidData = JsonConvert.DeserializeObject(data) as JObject;
                        // A false error flag means success, and only then is the item removed
                        // locally, so the local list changes only after the server accepts the
                        // delete.
                        if (!CheckData.Check_Bool(solidData[JsonKeys.ErrorKey]))
                        {
                            notifier.success = true;
                            Owner.RemoveType(ItemId);
                        }
                        else
                        {
                            // The server's message is kept so NotifyBrowser can choose a specific
                            // failure text.
                            notifier.error = CheckData.Check_String(solidData[JsonKeys.ResultKey]);
                        }
                    }

                    // BeginInvoke needs a window handle, so a form that was never shown or is
                    // already disposed gets no notification instead of an
                    // InvalidOperationException.
                    if (Owner.settingsForm.IsHandleCreated &&
                        !Owner.settingsForm.IsDisposed)
                    {
                        Owner.settingsForm.BeginInvoke(new Action(notifier.NotifyBrowser));
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown, so the browser gets no callback in
                    // this case.
                    LogHelper.Log("知识提醒删除出错:" + ex.ToString());
                }
            }
        }

        private sealed class ResultNotifier
        {
            public bool success;
            public string error;
            public ConfirmBoxContext Fetch;

            internal void NotifyBrowser()
            {
                if (success)
                {
                    // Calls deleSuccessAfter with the item id in the frame named knowledgeFrame,
                    // runs a script on the main page, then resynchronises the shared knowledge
                    // data.
                    Chromium.CfxFrame cfxFrame = Fetch.Owner.settingsForm.Chromium.Browser.GetFrame("knowledgeFrame");
                    cfxFrame.ExecuteJavaScript("deleSuccessAfter(" + Fetch.ItemId + ")");
                    Fetch.Owner.settingsForm.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(135962) + AppContextProvider.RuntimeHelper.DfeJKmVs6p() + global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
                    SynchCommonData.SynchKnowledge();
                }
                else
                {
                    string message = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                    // One particular error string selects another message; any other error shows
                    // the default message.
                    if (string.Compare(error, global::StringTable.ResourceLookup.GDW0hjWIw4Y(432332)) == 0)
                    {
                        message = AppContextProvider.RuntimeHelper.eKwJ63YWXG();
                    }
                    Fetch.Owner.settingsForm.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(40680) + message + global::StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
                }
            }
        }

        private sealed class EditFormContext
        {
            public JObject result;
            public EditDataContext Sync;

            /// <summary>
            /// 保存知识提醒
            /// </summary>
            internal void SyncKnowledge()
            {
                try
                {
                    SaveState state = new SaveState();
                    state.Context = this;
                    Dictionary<string, string> list = new Dictionary<string, string>();

                    // Each edited field goes into the request and also into Sync.data, so the
                    // stored row holds the new values even when the save is rejected.
                    foreach (var item in result.Properties())
                    {
                        list.Add(item.Name, item.Value.ToString());
                        Sync.data[item.Name] = item.Value.ToString();
                    }
                    // If result already contains ZSTX_ID, this Add throws; the catch below logs
                    // it, and no request is sent.
                    list.Add("ZSTX_ID", Sync.data["ZSTX_ID"].ToString());

                    string url = Config.ServerURL + "/cfg_data/App?Action=Edit&Entity=T_Knowledge&AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
                    string dataUrl = RequestCommon.HttpGetData(url, HttpKeys.B64Values.CfgDataKey, list);
                    state.success = false;
                    if (string.Compare(JsonKeys.ResultKey, dataUrl) != 0)
                    {
                        JObject solidData = JsonConvert.DeserializeObject(dataUrl) as JObject;
                        if (!CheckData.Check_Bool(solidData[JsonKeys.ErrorKey]))
                        {
                            state.success = true;
                            // The id is parsed as a long, and the owner's type name is refreshed
                            // from the saved type field.
                            Sync.Owner.SetTypeName(CheckData.Check_Long(Sync.data["ZSTX_ID"].ToString()), Sync.data[JsonKeys.TypeKey].ToString());
                        }
                    }

                    // This is the same handle guard as in the delete path; without a live form the
                    // result is dropped.
                    if (!Sync.Owner.settingsForm.IsHandleCreated ||
                        Sync.Owner.settingsForm.IsDisposed)
                    {
                        return;
                    }
                    Sync.Owner.settingsForm.BeginInvoke(new Action(state.Run));
                }
                catch (Exception ex)
                {
                    LogHelper.Log(global::StringTable.ResourceLookup.GDW0hjWIw4Y(436532) + ex.ToString());
                }
            }
        }

        private sealed class EditDataContext
        {
            /// <summary>
            /// The stored row being edited, indexed by field name, including ZSTX_ID and the type
            /// key.
            /// </summary>
            public JObject data;
            public JsKnowledgeObject Owner;
        }

        private sealed partial class SaveState
        {
            /// <summary>
            /// Set only after the server reply reports no error; the form callback reads it through
            /// Run.
            /// </summary>
            public bool success;
            public EditFormContext Context;
        }
    }
}
