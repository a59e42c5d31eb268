using Chromium.WebBrowser;
using System;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Forms;
using WCClient.Code.Models;
using ThoughtWorks.QRCode.Codec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace WCClient.Code.JSObjects
{
    public partial class JsMarketingObject : JSObject
    {
        private sealed class MarketingRequestState2
        {
            public JObject data;
            public JsMarketingObject owner;

            internal void SendMarketingRequest()
            {
                try
                {
                    var visitorState = new VisitorState();
                    visitorState.parent = this;
                    visitorState.apptype = CheckData.Check_String(data["apptype"]);

                    var result = "";
                    // Only apptype "02" goes through the Kf request with a fresh access token.
                    // Every other type uses request "62".
                    if (string.Compare(visitorState.apptype, "02") == 0)
                    {
                        var token = SettingCacheManager.GetWAccessToken(true);
                        // JObject.Add throws if "operatorid" is already present, so running this
                        // twice on the same data ends in the catch below.
                        data.Add("operatorid", Config.OperatorID);
                        data.Add("accesstoken", token.token);
                        result = owner.marketingForm.WeChatKfHttpRequest("9", "06", data, "");
                    }
                    else
                    {
                        data.Add("operatorid", Config.OperatorID);
                        result = owner.marketingForm.WeChatProgramClientHttpRequest("62", data, "");
                    }

                    // A reply that is not a JSON object leaves resultData null. The lookup then
                    // throws and is only logged.
                    var resultData = JsonConvert.DeserializeObject(result) as JObject;
                    // Phones are contacted one by one only when the backend reports a false
                    // result.
                    if (!CheckData.Check_Bool(resultData["result"]))
                    {
                        // BeginInvoke needs a live window handle, so a closed form drops the work
                        // silently.
                        if (owner.marketingForm.IsHandleCreated == false || owner.marketingForm.IsDisposed == true)
                        {
                            return;
                        }

                        owner.marketingForm.BeginInvoke(new Action(visitorState.ProcessVisitors));
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log("WCFilter_Activity 异常：" + e.ToString());
                }
            }
        }

        private sealed class VisitorState
        {
            public string apptype;
            public MarketingRequestState2 parent;

            internal void ProcessVisitors()
            {
                try
                {
                var phoneid = string.Empty;
                // "phoneidlist" holds a JSON array as a string. Each item supplies a "phoneid".
                var jArray = JsonConvert.DeserializeObject<JArray>(CheckData.Check_String(parent.data["phoneidlist"]));
                foreach (var item in jArray)
                {
                    if (string.Compare(apptype, "02") == 0)
                    {
                        phoneid = CheckData.Check_String(item["phoneid"]);
                    }
                    else
                    {
                        phoneid = CheckData.Check_String(item["phoneid"]);
                    }

                    var clientId = string.Format(parent.owner.ResolveTargetUrl() + @"{0}:{1}:EVRARA001:apptype={2}&phoneid={3}", Config.OperatorID, Config.AccountID, apptype, phoneid);

                    var result = parent.owner.marketingForm.Post(clientId, "");

                    // An empty reply skips only this phone.
                    if (string.Compare("", result) == 0)
                    {
                        continue;
                    }

                    var resultData = JsonConvert.DeserializeObject(result) as JObject;

                    if (parent.owner.marketingForm.IsHandleCreated == false || parent.owner.marketingForm.IsDisposed == true)
                    {
                        return;
                    }

                    if (resultData == null)
                    {
                        LogHelper.Log("ProcessVisitors 返回无效：" + result);
                        return;
                    }

                    // A missing "code" converts to 0 and counts as success. Any other code stops
                    // the remaining phones and skips the status refresh.
                    if (Convert.ToInt32(resultData["code"]) != 0)
                    {
                        LogHelper.Log("ProcessVisitors 返回错误：" + result);
                        return;
                    }
                }

                if (parent.owner.marketingForm.IsHandleCreated == false || parent.owner.marketingForm.IsDisposed == true)
                {
                    return;
                }

                // The page status is refreshed only when the loop finishes without stopping.
                parent.owner.marketingForm.BeginInvoke(new Action(parent.owner.NotifyBrowserStatus));
                }
                catch (Exception e)
                {
                    LogHelper.Log("ProcessVisitors 异常：" + e.ToString());
                }
            }
        }

        private sealed partial class VisitorContext
        {
            public string visitorid;
            public JObject data;
            public JsMarketingObject Owner;
        }
    }

}
