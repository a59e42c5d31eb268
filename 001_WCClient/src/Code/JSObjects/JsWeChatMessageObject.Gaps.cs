using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Members the built copy of JsWeChatMessageObject uses and no file declares. The workers below
    // exist in no file (their request and page script are nowhere), so each one only logs that.
    public partial class JsWeChatMessageObject
    {
        /// <summary>The settings window hosting this object (the constructor sets it).</summary>
        private frmSetting settingForm;

        private sealed partial class DownloadImageState
        {
            public JObject data;
            public JsWeChatMessageObject Owner;
        }

        private sealed class RecallMessageState
        {
            public JObject data;
            public JsWeChatMessageObject Owner;
            internal void SendSms() { LogHelper.Log("JsWeChatMessageObject.RecallMessageState.SendSms: defined in no file"); }
        }

        private sealed class DataHandlerState
        {
            public JObject data;
            public JsWeChatMessageObject Parent;
            internal void SendRequest() { LogHelper.Log("JsWeChatMessageObject.DataHandlerState.SendRequest: defined in no file"); }
        }

        private sealed class CallbackState2
        {
            public JObject data;
            public JsWeChatMessageObject Parent;
            internal void SendResponse() { LogHelper.Log("JsWeChatMessageObject.CallbackState2.SendResponse: defined in no file"); }
        }

        private sealed class PageFetchState
        {
            public JObject data;
            public JsWeChatMessageObject Owner;
            internal void FetchPage() { LogHelper.Log("JsWeChatMessageObject.PageFetchState.FetchPage: defined in no file"); }
        }

        private sealed class PageRequestState
        {
            public BridgeHelpers Helpers;
            public int currPage;
            public int pageSize;
            public bool success;
            public JObject jData;
            internal void SendPageResponse() { LogHelper.Log("JsWeChatMessageObject.PageRequestState.SendPageResponse: defined in no file"); }
        }

        private sealed partial class FormResult
        {
            internal void Execute() { LogHelper.Log("JsWeChatMessageObject.FormResult.Execute: defined in no file"); }
        }
    }

    /// <summary>Debug output of the page handlers (JsWeChatMessageObject.MessageActions.cs).</summary>
    internal static class WCTool
    {
        internal static void ShowDebugView(string text)
        {
            LogHelper.Log(text);
        }
    }
}
