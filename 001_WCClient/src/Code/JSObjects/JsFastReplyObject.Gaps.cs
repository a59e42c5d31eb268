// JsFastReplyObject's members the built pieces (.cs, .PageHandlers, .FastReplyContext, .ReplyIdContext, .DataAndArrayContexts, .ReplyRequests, .ReplyIndexContext) call and no built copy declares: written from their callers;
// ImportReply moved with its lines from JsFastReplyObject.3.cs (that file stays out, README).
using System;
using System.Collections.Generic;
using System.Threading;
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsFastReplyObject : JSObject
    {
        // The settings window that creates the module (the copies name it settingForm, HostForm, FComponents, hostForm).
        private frmSetting settingForm;

        /// <summary>
        /// 从IM服务器下载用户回复定义
        /// kind=0(群助手),1(公众平台)
        /// 下载完成后，通知页面结果，成功时同步回复数据
        /// </summary>
        /// <param name="kind"></param>
        public void ImportReply(int kind, long id1, int seq1, long id2, int seq2)
        {
            // Returns at once. The download runs on a pool thread so the UI thread is not blocked.
            // The page learns the result only through the import_reply_cb event.
            try
            {
                // Everything inside must stay in this try. In .NET 4.0 an exception escaping a
                // pool thread ends the process.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    try
                    {
                        string url = "";
                        // Appending the current ticks makes each request URL different, so no
                        // cached response is reused.
                        url = Config.ServerURL + "/api/fastreply/getfastreply?serverkey=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        dic.Add("kind", kind.ToString());
                        dic.Add("id1", id1.ToString());
                        dic.Add("seq1", seq1.ToString());
                        dic.Add("id2", id2.ToString());
                        dic.Add("seq2", seq2.ToString());

                        string t = RequestCommon.HttpGetData(url, "utf-8", dic);

                        bool success = false;

                        JObject j = null;

                        string msg = string.Empty;

                        // An empty response leaves success false, so the page is told the import
                        // failed.
                        if (t != "")
                        {
                            // If the body is not valid JSON, or its top level is not an object, an
                            // exception is thrown here. It is only logged, and the page receives
                            // no callback.
                            j = JsonConvert.DeserializeObject(t) as JObject;
                            if (!CheckData.Check_Bool(j["success"]))
                            {
                                success = true;
                            }
                            else
                            {
                                msg = CheckData.Check_String(j["message"]);
                            }
                        }

                        // BeginInvoke throws without a window handle. If the form is gone, the
                        // result is dropped without notice.
                        if (this.settingForm.IsHandleCreated && (!this.settingForm.IsDisposed))
                        {
                            // The script call and the data sync run on the UI thread, in the order
                            // shown.
                            this.settingForm.BeginInvoke(new Action(() =>
                            {
                                if (success)
                                {
                                    this.settingForm.Chromium.ExecuteJavascript("event4method('import_reply_cb', true);");

                                    //数据同步回复
                                    SynchCommonData.SynchReply();
                                }
                                else
                                {
                                    this.settingForm.Chromium.ExecuteJavascript("event4method('import_reply_cb', false);");
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("@@" + ex.ToString());
                    }
                });
            }
            catch(Exception ex)
            {
                LogHelper.Log("@@" + ex.ToString());
            }
        }

        // RunTypeReplyRequest (.ReplyRequests) hands its outcome here; ReplyTypeResultState (.ReplyIndexContext) tells the page.
        private void SendReply(bool success, JObject jData)
        {
            ReplyTypeResultState state = new ReplyTypeResultState();
            state.success = success;
            state.jData = jData;
            state.Helpers = new ReplyFilterContext();
            state.Helpers.Owner = this;
            state.SendReply();
        }

        // OnReplyCheckExecute: a new reply, posted by RunReplyRequest (.ReplyRequests).
        private sealed class ReplyCheckContext
        {
            public JObject data;
            public JsFastReplyObject Owner;

            internal void RunReplyRequest()
            {
                Owner.RunReplyRequest(data);
            }
        }

        // OnReplyFilterExecute: a new reply type, posted by RunTypeReplyRequest (.ReplyRequests).
        private sealed class ReplyFilterContext
        {
            public JObject data;
            public JsFastReplyObject Owner;

            internal void RunTypeReplyRequest()
            {
                Owner.RunTypeReplyRequest(data);
            }
        }

        // HandleReplyEvent (TestReplyForReceive): the pair of request numbers goes to ImportReply.
        private sealed partial class PendingReplyState
        {
            internal void SendFastReply()
            {
                Owner.ImportReply(kind, FirstId, FirstSeq, SecondId, SecondSeq);
            }
        }

        // HandleOpenFileEvent's import. Its only body (JsFastReplyObject.5.cs ImportAndSubmit) cannot compile:
        // DS.DataImportReplay, Helper.InputExcel, CommonHelper, JsonBase and its webView stand in no file.
        private sealed partial class ReplayImportTask
        {
            public JsFastReplyObject Owner;
            public string filename;
            public int kind;
            public int isource;
            public int imode;

            internal void ImportAndSubmit()
            {
            }
        }

        // HandleSaveFileEvent's export. Its only body (JsFastReplyObject.3.cs ImportFileHelper) reads ReplyItem and
        // ReplyTypeItem members and a ReplyOwnerEnum that stand in no file.
        private sealed class ReplyAccessors
        {
            public JsFastReplyObject Owner;
            public int kind;
            public string filename;

            internal void BuildReplyDataSet()
            {
            }
        }

        // AckCallbackState's helpers (.DataAndArrayContexts), as the sibling states of .ReplyIdContext/.DataAndArrayContexts do the same steps.
        private sealed partial class AckCallbackState
        {
            private static string GetResourceText(int id) { return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id); }
            private static ChromiumWebBrowser GetBrowser(object chromium) { return (ChromiumWebBrowser)chromium; }
            private static CfxFrame GetFrame(ChromiumWebBrowser browser, string name) { return browser.Browser.GetFrame(name); }
            private static void ExecuteFrameScript(CfxFrame frame, string script) { frame.ExecuteJavaScript(script); }
            private static void ExecuteBrowserScript(ChromiumWebBrowser browser, string script) { browser.ExecuteJavascript(script); }
            private static string ConcatStrings(string a, string b, string c) { return a + b + c; }
            private static string SerializeJson(object o, Formatting f) { return JsonConvert.SerializeObject(o, f); }
            private static int CompareStrings(string a, string b) { return string.Compare(a, b); }
            private static void RequestSyncReply() { SynchCommonData.SynchReply(); }
            private static object GetCommonDataRecord() { return global::AppContextProvider.RuntimeHelper.GetCommonDataRecord(); }
            private static string GetDataSnapshot() { return global::AppContextProvider.RuntimeHelper.GetDataSnapshot(); }
            private static object GetCommonDataValue() { return global::AppContextProvider.RuntimeHelper.GetCommonDataValue(); }
        }
    }
}
