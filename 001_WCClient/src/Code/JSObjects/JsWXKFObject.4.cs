/*
 * Both nested classes send a request through WXKFHttpRequest on the form held in v0SZMFVmaZD,
 * parse the JSON reply, and pass the outcome back to the UI thread with BeginInvoke. gyy fetches
 * reply rules and sorts them by replytype into three lists. It then sends the first page of type-1
 * rules, together with the other two lists, to a JavaScript callback in the right frame. gzd sends
 * serialized settings and hands the parsed reply to a bpm object, or runs ODuZMHFWiSX when the
 * reply cannot be read as an object. Any exception is caught and logged with a label naming the
 * operation.
 */
using Chromium.WebBrowser;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWXKFObject : JSObject
    {
        private sealed partial class bpi
        {
            internal void gyy()
            {
                try
                {
                    Dictionary<string, string> jParam = new Dictionary<string, string>();
                    // Only the id field of data goes into the request, normalized through
                    // Check_String.
                    jParam[WechatJsNameEvent.id] = CheckData.Check_String(data[WechatJsNameEvent.id]);

                    var json = gyx.v0SZMFVmaZD.WXKFHttpRequest(WechatJsNameEvent.GetReplyRule, jParam, "");
                    bool success = false;
                    JObject jData = null;
                    // A reply equal to WechatJsNameEvent.Success skips all handling, so nothing is
                    // rendered and no callback runs.
                    if (string.Compare(WechatJsNameEvent.Success, json) != 0)
                    {
                        // The `as JObject` cast yields null when the reply is valid JSON but not
                        // an object, such as an array; malformed text throws instead, and the
                        // catch below logs it.
                        jData = JsonConvert.DeserializeObject(json) as JObject;
                        if (jData == null)
                        {
                            gyx.v0SZMFVmaZD.BeginInvoke(new Action(gyx.PwBZMgvuD4S));
                            return;
                        }

                        if (CheckData.Check_Bool(jData[WechatJsNameEvent.success]))
                        {
                            success = true;
                        }
                        else if (jData[WechatJsNameEvent.msg].ToString() == WechatJsNameEvent.NoLogin)
                        {
                            // A failed reply whose msg equals NoLogin runs j1IZMLSBZPa; any other
                            // failure falls through with success still false and renders nothing.
                            gyx.v0SZMFVmaZD.BeginInvoke(new Action(gyx.j1IZMLSBZPa));
                            return;
                        }

                        // The form may have closed while the request was running, and BeginInvoke
                        // on a disposed or handle-less control throws, so the work stops here.
                        if (!gyx.v0SZMFVmaZD.IsHandleCreated || gyx.v0SZMFVmaZD.IsDisposed)
                        {
                            return;
                        }

                        if (success)
                        {
                            // jother arrives as a JSON string inside the reply, so it is parsed a
                            // second time; it is later inlined as text into the script.
                            JObject jother = JsonConvert.DeserializeObject(jData[WechatJsNameEvent.jother].ToString()) as JObject;
                            if (jother != null)
                            {
                                // Sorting and the frame call run on the UI thread, and the closure
                                // captures jData and jother.
                                gyx.v0SZMFVmaZD.BeginInvoke(new Action(() =>
                                {
                                    var other = new JObject();
                                    List<WXKFReplyRuleItem> oth = new List<WXKFReplyRuleItem>();
                                    List<WXKFReplyRuleItem> key = new List<WXKFReplyRuleItem>();
                                    // The list is replaced on each call so rules from an earlier
                                    // fetch do not pile up; it keeps every type-1 rule, not just
                                    // the first page.
                                    gyx.ioXZMr1MmQu = new List<WXKFReplyRuleItem>();

                                    List<WXKFReplyRuleItem> rows = JsonConvert.DeserializeObject<List<WXKFReplyRuleItem>>(jData[WechatJsNameEvent.rows].ToString());
                                    if (rows != null && rows.Count > 0)
                                    {
                                        foreach (var item in rows)
                                        {
                                            // Rows whose replytype is not 1, 2 or 3 are dropped.
                                            switch (item.replytype)
                                            {
                                                case 1:
                                                    gyx.ioXZMr1MmQu.Add(item);
                                                    break;

                                                case 2:
                                                    oth.Add(item);
                                                    break;

                                                case 3:
                                                    key.Add(item);
                                                    break;
                                            }
                                        }
                                    }

                                    // Skip(0).Take(10) is page 1 at size 10, matching the page and
                                    // pageSize values below.
                                    var others = gyx.ioXZMr1MmQu.Skip(0).Take(10);
                                    other.Add(WechatJsNameEvent.data, JToken.FromObject(oth));
                                    other.Add(WechatJsNameEvent.rows, JToken.FromObject(others));
                                    other.Add(WechatJsNameEvent.fast, JToken.FromObject(key));

                                    int total = gyx.ioXZMr1MmQu.Count;
                                    // For example, 23 type-1 rules give 23 / 10.0 = 2.3, rounded
                                    // up to 3 pages; 0 rules give a pageCount of 0 while page
                                    // stays 1.
                                    int minpage = (int)Math.Ceiling(total / (double)10);
                                    other.Add(WechatJsNameEvent.page, 1);
                                    other.Add(WechatJsNameEvent.pageSize, 10);
                                    other.Add(WechatJsNameEvent.pageCount, minpage);
                                    other.Add(WechatJsNameEvent.total, total);

                                    // The script is built by string concatenation, with other and
                                    // jother written as JSON text and separated by Comma.
                                    gyx.v0SZMFVmaZD.Chromium.Browser.GetFrame(WechatJsNameEvent.RightFrameName).ExecuteJavaScript(WechatJsNameEvent.ReplyRuleCallback + other + WechatJsNameEvent.Comma + jother + WechatJsNameEvent.Newline);
                                }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("GetReplyRule:" + ex.ToString());
                }
            }
        }

        private sealed partial class bpl
        {
            public JObject data;
            public JsWXKFObject gzc;

            internal void gzd()
            {
                try
                {
                    Dictionary<string, string> jParam = new Dictionary<string, string>();
                    // The whole data object is serialized to JSON and URL-encoded into a single
                    // form field.
                    jParam[WechatJsNameEvent.data] = HttpUtility.UrlEncode(JsonConvert.SerializeObject(data));

                    var json = gzc.v0SZMFVmaZD.WXKFHttpRequest(WechatJsNameEvent.SetWeChatLiveWXKFSetting, jParam, "");
                    if (string.Compare(WechatJsNameEvent.Success, json) != 0)
                    {
                        // bpm keeps a reference back to this object along with the parsed reply,
                        // so gzf can use both later on the UI thread.
                        bpm result = new bpm();
                        result.gze = this;
                        result.jobj = JsonConvert.DeserializeObject(json) as JObject;

                        // Unlike gyy, this guard comes before either callback is queued.
                        if (!gzc.v0SZMFVmaZD.IsHandleCreated || gzc.v0SZMFVmaZD.IsDisposed)
                        {
                            return;
                        }

                        if (result.jobj == null)
                        {
                            // A reply that does not parse to an object runs ODuZMHFWiSX.
                            gzc.v0SZMFVmaZD.BeginInvoke(new Action(gzc.ODuZMHFWiSX));
                        }
                        else
                        {
                            gzc.v0SZMFVmaZD.BeginInvoke(new Action(result.gzf));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("SaveWXKFSetting:" + ex.ToString());
                }
            }
        }
    }
}
