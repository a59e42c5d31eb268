using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.Remote.Event;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : JSObject
    {
        /// <summary>
        /// Carries one paged message-list request from the page to a background worker, together
        /// with the owning bridge object whose form performs the HTTP call.
        /// </summary>
        private sealed class ExportMessageState
        {
            public JObject data;
            public JsWeChatMessageObject Owner;

            /// <summary>
            /// Runs off the UI thread. The result is handed back through BeginInvoke, so the
            /// browser is only touched on the form's thread.
            /// </summary>
            internal void SendPageRequest()
            {
                try
                {
                    PageResult result = new PageResult();
                    result.OwnerRequest = this;
                    result.currPage = CheckData.Check_Int(data["page"]);
                    result.pageSize = CheckData.Check_Int(data["rows"]);
                    string sFilter = CheckData.Check_String(data[GetResourceText(172670)]);
                    string sSearchName = CheckData.Check_String(data["searchName"]);
                    string sMsgType = CheckData.Check_String(data["msgType"]);
                    Dictionary<string, string> paras = new Dictionary<string, string>();
                    // The normalized integers are sent back as strings, so the server and the
                    // reply's page and rows fields agree even when the page sent non-numeric
                    // values.
                    paras["page"] = CheckData.Check_String(result.currPage);
                    paras["rows"] = CheckData.Check_String(result.pageSize);
                    paras[GetResourceText(172670)] = sFilter;
                    paras["searchName"] = sSearchName;
                    paras["msgType"] = sMsgType;

                    string sResult = Owner.settingForm.ClientSmsHttpRequest("/WXApi/getwxmsglistpage", "POST", paras, "");
                    // "Connect Error" is the request helper's sentinel for a failed connection.
                    // jData then stays null and success stays false, so BuildResponse takes the
                    // error branch.
                    if (string.Compare("Connect Error", sResult) != 0)
                    {
                        result.jData = JsonConvert.DeserializeObject(sResult) as JObject;
                        bool isSucessed = CheckData.Check_Bool(result.jData["isSucessed"]);
                        if (!isSucessed)
                        {
                            result.success = true;
                        }
                    }
                    // BeginInvoke throws if the form has no handle or is disposed. If the window
                    // is closing, the result is dropped and nothing is reported to the page.
                    if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed) return;
                    Owner.settingForm.BeginInvoke(new Action(result.BuildResponse));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("获取消息出错：" + ex);
                }
            }

            private static string GetResourceText(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class PageResult
        {
            public bool success;
            public JObject jData;
            public int currPage;
            public int pageSize;
            public ExportMessageState OwnerRequest;

            /// <summary>
            /// Runs on the UI thread and reports either a page of rows or an error text to the
            /// browser.
            /// </summary>
            internal void BuildResponse()
            {
                if (success)
                {
                    // total is the page count rounded up. For example, 45 messages at 20 rows give
                    // Ceiling(2.25) = 3. msgcount is the raw message count.
                    JObject result = new JObject
                    {
                        { "data", jData["list"] == null ? null : JToken.FromObject(jData["list"]) },
                        { "page", currPage },
                        { "rows", pageSize },
                        { "total", (int)Math.Ceiling(CheckData.Check_Double(jData["data"]) / pageSize) },
                        { "msgcount", CheckData.Check_Int(jData["data"]) }
                    };
                    // Targets a specific frame by its fixed identifier rather than the main frame.
                    OwnerRequest.Owner.settingForm.Chromium.Browser.GetFrame("4DCEF4F5-35A9-4efa-97D0-EC13C9830CD5").ExecuteJavaScript("RES_OF_WEBMSG.loadMsgByConditions" + "(" + JsonConvert.SerializeObject(result, Formatting.None, Consts.DateTimeConverter) + ");");
                    return;
                }

                // jData is null after a connection failure, so the code lookup must tolerate it
                // and fall back to the default message.
                string sCode = CheckData.Check_String(jData == null ? null : jData[GetResourceLabel(25832)]);
                // This default message is kept unless the server code matches one of the three
                // codes checked below.
                string sMessage = AppSession.AppDataProvider.MEfvWk1I7m();
                if (string.Compare(sCode, GetResourceLabel(423502)) == 0)
                {
                    sMessage = AppSession.AppDataProvider.Q4yveHa1G6();
                }
                if (string.Compare(sCode, GetResourceLabel(137098)) == 0)
                {
                    sMessage = AppSession.AppDataProvider.PimvErJbMx();
                }
                if (string.Compare(sCode, GetResourceLabel(22664)) == 0)
                {
                    sMessage = AppSession.AppDataProvider.Oy2vowKvkk();
                }
                OwnerRequest.Owner.settingForm.Chromium.ExecuteJavascript(GetResourceLabel(40680) + sMessage + GetResourceLabel(7358));
            }

            private static string GetResourceLabel(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class BridgeHelpers2
        {
            public JObject data;
            public JsWeChatMessageObject Owner;

            /// <summary>
            /// Same flow as SendPageRequest but with a single parameter. The result is delivered
            /// through PageLoader.RunPageLoad on the form's thread.
            /// </summary>
            internal void ProcessSmsRequest()
            {
                try
                {
                    PageLoader loader = new PageLoader();
                    loader.Helpers = this;
                    Dictionary<string, string> paras = new Dictionary<string, string>();
                    paras[GetResourceValue(30548)] = (string)ValidateString(GetJsonValue(data, GetResourceValue(30548)));
                    string sResult = Owner.settingForm.ClientSmsHttpRequest("/WXApi/getwxmsglistpage", GetResourceValue(423532), paras, "");
                    if (CompareStrings("Connect Error", sResult) != 0)
                    {
                        loader.jData = ParseJson(sResult) as JObject;
                        if (!ValidateBool(GetJsonValue(loader.jData, "isSucessed")))
                        {
                            loader.success = true;
                        }
                    }
                    // Same guard as the paged request: a closed or handle-less form drops the
                    // result silently.
                    if (!IsControlHandleCreated(Owner.settingForm) || IsControlDisposed(Owner.settingForm)) return;
                    InvokeOnControl(Owner.settingForm, new Action(loader.RunPageLoad));
                }
                catch (Exception ex)
                {
                    LogMessage(ConcatStrings(GetResourceValue(126952), ex.ToString()));
                }
            }

            private static string GetResourceValue(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
