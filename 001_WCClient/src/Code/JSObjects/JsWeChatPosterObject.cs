/*
 * Exposes three functions that page script in the poster form's embedded Chromium browser can
 * call, each taking a JSON string as its first argument. GetWXPosterData hands the chosen content
 * back to the form and closes it with an OK result. The other two do their work on a thread-pool
 * thread: they get an access token from the settings cache, send a request through the form's HTTP
 * helper, and then answer the page by marshalling JavaScript onto the form's UI thread with
 * BeginInvoke. The form passed to the constructor is the only state the handlers share.
 */
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// Bridge object bound to a single poster form; it holds no state of its own beyond that form
    /// reference.
    /// </summary>
    public class JsWeChatPosterObject : JSObject
    {
        /// <summary>
        /// Set once in the constructor. The handlers use its content property, dialog result,
        /// browser control and request helper.
        /// </summary>
        private frmMPPoster PosterForm;

        /// <summary>
        /// 初始化微信图文对象
        /// </summary>
        /// <param name="frm"></param>
        internal JsWeChatPosterObject(frmMPPoster frm)
        {
            this.PosterForm = frm;

            // Each registered name is the identifier page script uses to reach the handler wired
            // to it here.
            this.AddFunction("GetWXPosterData").Execute += new CfrV8HandlerExecuteEventHandler(this.GetWXPosterData_Execute);
            this.AddFunction("Transform_HTMLDocument").Execute += new CfrV8HandlerExecuteEventHandler(this.Transform_HTMLDocument_Execute);

            this.AddFunction("InitHTMLPageInfo").Execute += new CfrV8HandlerExecuteEventHandler(this.InitHTMLPageInfo_Execute);
        }

        /// <summary>
        /// Every request key, endpoint, sentinel and script fragment below comes through this
        /// lookup. The same id (for example 8346) is used both to read the page's argument and to
        /// build the outgoing request.
        /// </summary>
        private static string LookupString(int id)
        {
            return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        /// <summary>
        /// 获取微信图文
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetWXPosterData_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments does nothing and returns nothing to the page.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // Input that is not a JSON object throws, and the catch below logs it. A JSON
                    // null yields null, which the next line handles.
                    Newtonsoft.Json.Linq.JObject jobj = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (jobj == null) { return; }
                    PosterForm.PosterContent = CheckData.Check_String(jobj["content"]);
                    // The caller that showed the form reads PosterContent only after this OK
                    // result.
                    PosterForm.DialogResult = System.Windows.Forms.DialogResult.OK;
                    PosterForm.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so page script gets no failure signal.
                LogHelper.Log("GetWXPosterData_Execute:"+ex.ToString());
            }
        }

        /// <summary>
        /// 获取图文详情内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Transform_HTMLDocument_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) { return; }
                    // Rejects input without the required key before any work is queued, so no
                    // thread or request is spent on it.
                    if (string.IsNullOrEmpty(CheckData.Check_String(data[LookupString(8346)]))) { return; }
                    // Runs on a thread-pool thread through Action.BeginInvoke so the network
                    // request does not block the browser callback. Any UI work inside must go
                    // through PosterForm.BeginInvoke.
                    Action act = () =>
                    {
                        string primary = CheckData.Check_String(data[LookupString(8346)]);
                        string secondary = CheckData.Check_String(data[LookupString(12740)]);
                        // Tries the cached token first and falls back to calling with true. If
                        // that still returns null, reading tokenItem.token throws, and the
                        // completion callback below catches it.
                        TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(false);
                        if (tokenItem == null)
                        {
                            tokenItem = SettingCacheManager.GetMPAccessToken(true);
                        }
                        JObject param = new JObject();
                        param.Add(LookupString(10740), CheckData.Check_String(tokenItem.token));
                        param.Add(LookupString(8346), primary);
                        param.Add(LookupString(12740), secondary);
                        string result = PosterForm.WeChat_Token_HttpRequest(LookupString(430624), param, "");
                        // A response equal to this sentinel string ends the work silently, with no
                        // message to the page.
                        if (string.Compare(LookupString(25788), result) == 0) { return; }
                        JObject jobj = JsonConvert.DeserializeObject(result) as JObject;
                        // Checked before any BeginInvoke, because the form may be closed while the
                        // request is in flight. BeginInvoke on a disposed or handle-less control
                        // throws.
                        if (!PosterForm.IsHandleCreated || PosterForm.IsDisposed) { return; }
                        if (jobj == null)
                        {
                            PosterForm.BeginInvoke(new Action(() =>
                            {
                                PosterForm.Chromium.ExecuteJavascript(LookupString(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
                            }));
                            return;
                        }
                        // Convert.ToBoolean of a missing key yields false, so only a present, true
                        // flag takes this error branch.
                        if (Convert.ToBoolean(jobj[LookupString(25814)]))
                        {
                            // When the code field matches this value, the cached token is cleared
                            // so the next call fetches a new one, and the page gets a different
                            // message. A missing code field throws here.
                            if (jobj[LookupString(25832)].ToString() == LookupString(25842))
                            {
                                SettingCacheManager.ResetMPAccessToken();
                                PosterForm.BeginInvoke(new Action(() =>
                                {
                                    PosterForm.Chromium.ExecuteJavascript(LookupString(40680) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + LookupString(7358));
                                }));
                            }
                            else
                            {
                                PosterForm.BeginInvoke(new Action(() =>
                                {
                                    PosterForm.Chromium.ExecuteJavascript(LookupString(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
                                }));
                            }
                            return;
                        }
                        // Success: the response's data field is spliced between two script
                        // fragments and run in the page.
                        PosterForm.BeginInvoke(new Action(() =>
                        {
                            PosterForm.Chromium.ExecuteJavascript(LookupString(430672) + CheckData.Check_String(jobj[LookupString(25868)]) + LookupString(19108));
                        }));
                    };
                    // EndInvoke rethrows any exception from act, which would otherwise be lost. It
                    // is logged, and the page gets the same message as a failed parse, but only if
                    // the form is still usable.
                    act.BeginInvoke(ar =>
                    {
                        try
                        {
                            act.EndInvoke(ar);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("Transform_HTMLDocument_Execute:" + ex.ToString());
                            if (PosterForm.IsHandleCreated && !PosterForm.IsDisposed)
                            {
                                PosterForm.BeginInvoke(new Action(() =>
                                {
                                    PosterForm.Chromium.ExecuteJavascript(LookupString(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
                                }));
                            }
                        }
                    }, null);
                }
            }
            catch (Exception ex)
            {
                // Covers only parsing and queuing; failures inside act reach the completion
                // callback above instead.
                LogHelper.Log("Transform_HTMLDocument_Execute:" + ex.ToString());
            }
        }

        /// <summary>
        /// 分页获取图文列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InitHTMLPageInfo_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    Newtonsoft.Json.Linq.JObject data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) { return; }
                    if (string.IsNullOrEmpty(CheckData.Check_String(data[LookupString(8346)]))) { return; }
                    Action act = () =>
                    {
                        string primary = CheckData.Check_String(data[LookupString(8346)]);
                        // number is a 1-based page index; it feeds the offset below and is echoed
                        // back to the page.
                        int number = CheckData.Check_Int(data["number"]);
                        int pagesize = CheckData.Check_Int(data["pagesize"]);
                        string option1 = CheckData.Check_String(data[LookupString(95352)]);
                        string option2 = CheckData.Check_String(data[LookupString(430514)]);
                        JObject jo = new JObject();
                        // Offset from page and size: number 3 with pagesize 10 gives 20. A number
                        // of 0 gives a negative offset.
                        jo.Add(LookupString(415760), (number - 1) * pagesize);
                        jo.Add(LookupString(2002), pagesize);
                        jo.Add(LookupString(8346), primary);
                        jo.Add(LookupString(95352), option1);
                        jo.Add(LookupString(430514), option2);
                        TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(false);
                        if (tokenItem == null)
                        {
                            tokenItem = SettingCacheManager.GetMPAccessToken(true);
                        }
                        // Token lookup happens after the other fields are built; a null second
                        // result throws at this line.
                        jo.Add(LookupString(10740), CheckData.Check_String(tokenItem.token));
                        string result = PosterForm.WeChat_Token_HttpRequest(LookupString(430546), jo, "");
                        if (string.Compare(LookupString(25788), result) == 0) { return; }
                        JObject jobj = JsonConvert.DeserializeObject(result) as JObject;
                        if (!PosterForm.IsHandleCreated || PosterForm.IsDisposed) { return; }
                        if (jobj == null)
                        {
                            PosterForm.BeginInvoke(new Action(() =>
                            {
                                PosterForm.Chromium.ExecuteJavascript(LookupString(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
                            }));
                            return;
                        }
                        if (Convert.ToBoolean(jobj[LookupString(25814)]))
                        {
                            // Same token-reset rule as in Transform_HTMLDocument_Execute: a
                            // matching code clears the cache before the page is told.
                            if (jobj[LookupString(25832)].ToString() == LookupString(25842))
                            {
                                SettingCacheManager.ResetMPAccessToken();
                                PosterForm.BeginInvoke(new Action(() =>
                                {
                                    PosterForm.Chromium.ExecuteJavascript(LookupString(40680) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + LookupString(7358));
                                }));
                            }
                            else
                            {
                                PosterForm.BeginInvoke(new Action(() =>
                                {
                                    PosterForm.Chromium.ExecuteJavascript(LookupString(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
                                }));
                            }
                            return;
                        }
                        // The data field is itself a JSON string and is parsed a second time. A
                        // non-object result runs a fixed script in the page instead of the list.
                        JObject obj_data = JsonConvert.DeserializeObject(CheckData.Check_String(jobj[LookupString(25868)])) as JObject;
                        if (obj_data == null)
                        {
                            PosterForm.BeginInvoke(new Action(() =>
                            {
                                PosterForm.Chromium.ExecuteJavascript(LookupString(139398));
                            }));
                            return;
                        }
                        int total = CheckData.Check_Int(obj_data[LookupString(415838)]);
                        // Rounds up in double arithmetic: total 25 with pagesize 10 gives 2.5,
                        // then 3. A pagesize of 0 does not throw here, because the division is not
                        // integer division.
                        int totalpage = (int)Math.Ceiling((double)total / (double)pagesize);
                        PosterForm.BeginInvoke(new Action(() =>
                        {
                            // Joins the list data, page count, total and current page into one
                            // script call, using the fragment at 444 as the separator and 500 as
                            // the closer.
                            string code = string.Concat(new object[] { LookupString(430584), CheckData.Check_String(obj_data[LookupString(10728)]), LookupString(444), totalpage, LookupString(444), total, LookupString(444), number, LookupString(500) });
                            PosterForm.Chromium.ExecuteJavascript(code);
                        }));
                    };
                    // Queued without a completion callback, so results reach the page only through
                    // the BeginInvoke calls inside act.
                    act.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("InitHTMLPageInfo_Execute:" + ex.ToString());
            }
        }
    }
}
