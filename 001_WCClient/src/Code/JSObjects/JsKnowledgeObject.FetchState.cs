/*
 * Sends a list of knowledge ids to the server, reads its reply and hands the outcome back to the
 * settings form's UI thread. FetchState holds the ids and the owning object, and RunRequest does
 * the request, parsing and hand-off in one blocking pass. FetchResult carries the success flag
 * together with a link back to the state that produced it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using Chromium.Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using System.Web;

namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject : JSObject
    {
        private sealed class FetchState
        {
            public string KnowledgeIds;
            public JsKnowledgeObject Owner;

            internal void RunRequest()
            {
                try
                {
                    Dictionary<string, string> kvs;
                    string url;
                    string returnstr;
                    JObject jsobj;
                    bool isfalse = false;
                    FetchResult result = new FetchResult();
                    // Links the result back to this state, so Run can reach the ids and the Owner.
                    result.Data = this;

                    kvs = new Dictionary<string, string>();
                    kvs.Add("ids", KnowledgeIds);

                    // The tick count makes each request URL differ from the last.
                    url = Config.ServerURL + "/userclient/api/initknow" + "?accountid=" + Config.AccountID + "&rand=" + DateTime.Now.Ticks;

                    returnstr = RequestCommon.HttpGetData(url, "post", kvs);

                    result.success = false;

                    // An exact "false" reply skips parsing, leaving success false.
                    if (string.Compare(returnstr, "false") == 0)
                    {
                        isfalse = true;
                    }

                    if (!isfalse)
                    {
                        jsobj = JsonConvert.DeserializeObject(returnstr) as JObject;

                        if (!CheckData.Check_Bool(jsobj["success"]))
                        {
                            result.success = true;
                        }
                    }

                    // BeginInvoke needs a live window handle, so without one the result is
                    // dropped.
                    if (!Owner.settingsForm.IsHandleCreated || Owner.settingsForm.IsDisposed)
                    {
                        return;
                    }

                    Owner.settingsForm.BeginInvoke(new Action(result.Run));
                }
                catch (Exception ex)
                {
                    // Errors anywhere in the request or parsing are logged, and no result is
                    // posted.
                    LogHelper.Log("请求知识库基本信息错误：" + ex.ToString());
                }
            }
        }

        private sealed partial class FetchResult
        {
            public bool success;
            public FetchState Data;
        }
    }
}
