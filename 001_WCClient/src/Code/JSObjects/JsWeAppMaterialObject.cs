/*
 * Bridges a WinForms dialog that hosts a Chromium page to a mini-program material service,
 * exposing three JavaScript functions to the page. Two of them parse a JSON argument from the page
 * and start a background request. That request takes a cached MP access token and the form's
 * AppID, calls the form's HTTP helper and marshals the outcome back to the UI thread with
 * BeginInvoke, which then pushes it to the page by running script. The third function copies the
 * chosen material into the form and closes it with an OK result. Nested context classes carry
 * state between the JS callback, the worker thread and the UI-thread continuation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 小程序js对象
    /// </summary>
    public class JsWeAppMaterialObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// Form shared by every handler and nested context: its AppID, HTTP helper and Chromium
        /// browser are used, and the selection handler writes its result properties.
        /// </summary>
        private frmWeAppMaterial materialForm;
        /// <summary>
        /// Each AddFunction name is the identifier the page calls, and its Execute event is bound
        /// to the matching handler below.
        /// </summary>
        internal JsWeAppMaterialObject(frmWeAppMaterial frm)
        {
            this.AddFunction("getInitData").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(OnGetInitData);
            this.AddFunction("confirmIndex").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(OnConfirmIndex);
            this.AddFunction("selMaterial").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(OnSelectMaterial);
            this.materialForm = frm;
        }

        /// <summary>
        /// Resolves a numeric id to a string through the resource table; the results serve as JSON
        /// keys, request targets and the script fragments wrapped around values.
        /// </summary>
        internal static string LookupString(int id)
        {
            return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        /// <summary>
        /// Expects the page to pass one argument holding JSON text. Nothing is returned to the
        /// script; results reach the page later by script execution from the UI thread.
        /// </summary>
        private void OnGetInitData(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JsWeAppMaterialObject.MaterialRequestContext context = new JsWeAppMaterialObject.MaterialRequestContext();
                    context.Owner = this;
                    context.data= Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    // Unparseable-to-null input is dropped silently, with no message to the page.
                    bool isDataEmpty = context.data == null;
                    if (isDataEmpty)
                    {
                        return;
                    }
                    // Only an exact empty string blocks the request here; the check is an equality
                    // test, not a null test.
                    bool isAppIdEmpty = (materialForm.AppID == "");
                    if (isAppIdEmpty)
                    {
                        return;
                    }
                    // Delegate BeginInvoke runs RequestMaterials on a pool thread, so this
                    // try/catch does not cover exceptions thrown there.
                    new System.Action(context.RequestMaterials).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Js.getInitData出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Same guard sequence as OnGetInitData, but starts the paged request and reply path.
        /// </summary>
        private void OnConfirmIndex(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JsWeAppMaterialObject.MaterialPageRequestContext context = new JsWeAppMaterialObject.MaterialPageRequestContext();
                    context.Owner = this;
                    context.data= Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    bool isDataEmpty = context.data == null;
                    if (isDataEmpty)
                    {
                        return;
                    }
                    bool isAppIdEmpty = (materialForm.AppID == "");
                    if (isAppIdEmpty)
                    {
                        return;
                    }
                    new System.Action(context.RequestPagedMaterials).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Js.confirmIndex出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Always returns a non-null object carrying a boolean under the LookupString(7436) key,
        /// which ProcessPagedResponse reads. A response equal to the LookupString(25788) value
        /// skips parsing and yields false.
        /// </summary>
        private Newtonsoft.Json.Linq.JObject ParseResponse(string response)
        {
            bool success = false;
            Newtonsoft.Json.Linq.JObject jobj = null;
            string content = string.Empty;
            bool hasResponse = string.Compare(LookupString(25788), response) != 0;
            if (hasResponse)
            {
                jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(response) as Newtonsoft.Json.Linq.JObject;
                // A true value under this key takes the error path; a false or missing value
                // counts as success.
                bool isError = CheckData.Check_Bool(jobj[LookupString(25814)]);
                if (!isError)
                {
                    success = true;
                }
                else
                {
                    content = CheckData.Check_String(jobj["errmsg"]);
                    string message = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                    string errmsg = jobj["errmsg"].ToString();
                    // The reply's errmsg text is matched against four fixed strings, each choosing
                    // a different RuntimeHelper message. Any other text falls through to the
                    // default message taken above.
                    if (errmsg == LookupString(47788))
                    {
                        this.materialForm.Chromium.ExecuteJavascript(LookupString(134512) + AppContextProvider.RuntimeHelper.Bi2GjVPKF4() + LookupString(7358));
                    }
                    else if (errmsg == LookupString(104166))
                    {
                        this.materialForm.Chromium.ExecuteJavascript(LookupString(134512) + AppContextProvider.RuntimeHelper.HtS81wVE48() + LookupString(7358));
                    }
                    else if (errmsg == LookupString(112966))
                    {
                        this.materialForm.Chromium.ExecuteJavascript(LookupString(134512) + AppContextProvider.RuntimeHelper.oxs8QnRQ6Z() + LookupString(7358));
                    }
                    else if (errmsg == LookupString(113066))
                    {
                        // This case resets the cached MP access token before showing its message,
                        // so a later GetMPAccessToken call does not return the same token from
                        // cache.
                        SettingCacheManager.ResetMPAccessToken();
                        this.materialForm.Chromium.ExecuteJavascript(LookupString(134512) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + LookupString(7358));
                    }
                    else
                    {
                        this.materialForm.Chromium.ExecuteJavascript(LookupString(134512) + message + LookupString(7358));
                    }
                    LogHelper.Log("(微信接口访问出错)返回值jsonStr=" + content);
                }
            }
            // Guarantees the success flag can be added even when parsing was skipped.
            if (jobj == null)
            {
                jobj = new Newtonsoft.Json.Linq.JObject();
            }
            jobj.Add(LookupString(7436), success);
            return jobj;
        }

        /// <summary>
        /// The page reports a clicked item. Its path, title and media_type are stored on the form
        /// before it closes with DialogResult.OK, so the opener reads them after the dialog
        /// returns.
        /// </summary>
        private void OnSelectMaterial(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    var json = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    if (json != null)
                    {
                        materialForm.AppData = CheckData.Check_String(json["path"]);//点击后打开的小程序path路径
                        materialForm.Content = CheckData.Check_String(json["title"]); //素材标题
                        materialForm.Contenttype = CheckData.Check_Int(json["media_type"]);//素材类型
                        materialForm.DialogResult = System.Windows.Forms.DialogResult.OK;
                        materialForm.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Js.selMaterial出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Both message helpers run the same script wrapping; they are passed to BeginInvoke so
        /// they execute on the form's UI thread.
        /// </summary>
        private void ShowEmptyResponseMessage()
        {
            this.materialForm.Chromium.ExecuteJavascript(LookupString(134512) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
        }

        private void ShowErrorResponseMessage()
        {
            this.materialForm.Chromium.ExecuteJavascript(LookupString(134512) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
        }

        /// <summary>
        /// Captures the page's parsed data and the owning bridge so the background call can reach
        /// the form.
        /// </summary>
        private sealed class MaterialRequestContext
        {
            public Newtonsoft.Json.Linq.JObject data;
            public JsWeAppMaterialObject Owner;

            /// <summary>
            /// Runs on a pool thread. With no token it returns without telling the page. The token
            /// and AppID are added into the page's own JSON object, which is then sent as the
            /// request body.
            /// </summary>
            internal void RequestMaterials()
            {
                JsWeAppMaterialObject.PageRequestContext pageContext = new JsWeAppMaterialObject.PageRequestContext();
                pageContext.RequestContext = this;
                TokenItem token = SettingCacheManager.GetMPAccessToken(true);
                bool isTokenEmpty = token == null;
                if (isTokenEmpty)
                {
                    return;
                }
                data.Add(LookupString(10740), token.token);
                data.Add(LookupString(8346), Owner.materialForm.AppID);
                string response = Owner.materialForm.WeChatProgramClientHttpRequest(LookupString(186368), data, "");
                pageContext.jobj = null;
                bool hasResponse = string.Compare(LookupString(25788), response) != 0;
                if (hasResponse)
                {
                    pageContext.jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(response) as Newtonsoft.Json.Linq.JObject;
                }
                // Control.BeginInvoke needs a live window handle, so a form closed during the
                // request ends the work here instead of posting to it.
                bool isUnavailable = !Owner.materialForm.IsHandleCreated || Owner.materialForm.IsDisposed;
                if (isUnavailable)
                {
                    return;
                }
                // A missing or unparseable reply and a reply with the error flag set each get
                // their own message helper. Only a clean reply is forwarded.
                if (pageContext.jobj == null)
                {
                    Owner.materialForm.BeginInvoke(new System.Action(Owner.ShowEmptyResponseMessage));
                    return;
                }
                // Convert.ToBoolean treats a missing key (null) as false, so such a reply is
                // treated as success.
                bool isError = System.Convert.ToBoolean(pageContext.jobj[LookupString(25814)]);
                if (isError)
                {
                    Owner.materialForm.BeginInvoke(new System.Action(Owner.ShowErrorResponseMessage));
                    return;
                }
                Owner.materialForm.BeginInvoke(new System.Action(pageContext.SendResultToBrowser));
            }
        }

        /// <summary>
        /// Holds the parsed reply until the UI thread forwards it.
        /// </summary>
        private sealed class PageRequestContext
        {
            public Newtonsoft.Json.Linq.JObject jobj;
            public JsWeAppMaterialObject.MaterialRequestContext RequestContext;

            /// <summary>
            /// Script text is the prefix, the raw JSON of one reply property, a separator, a value
            /// echoed back from the original request data, and the closing fragment.
            /// </summary>
            internal void SendResultToBrowser()
            {
                RequestContext.Owner.materialForm.Chromium.ExecuteJavascript(string.Concat(new string[]
                {
                    LookupString(427668),
                    jobj[LookupString(25868)].ToString(),
                    LookupString(11664),
                    CheckData.Check_String(RequestContext.data[LookupString(12740)]),
                    LookupString(7358)
                }));
            }
        }

        /// <summary>
        /// Paged counterpart of MaterialRequestContext; its data holds media type, paging values
        /// and two further fields from the page.
        /// </summary>
        private sealed class MaterialPageRequestContext
        {
            public Newtonsoft.Json.Linq.JObject data;
            public JsWeAppMaterialObject Owner;

            /// <summary>
            /// Builds a fresh request object from the page values rather than forwarding the page
            /// JSON. The raw reply string is kept for parsing on the UI thread.
            /// </summary>
            internal void RequestPagedMaterials()
            {
                JsWeAppMaterialObject.PagedResponseContext responseContext = new JsWeAppMaterialObject.PagedResponseContext();
                responseContext.RequestContext = this;
                TokenItem token = SettingCacheManager.GetMPAccessToken(true);
                bool isTokenEmpty = token == null;
                if (isTokenEmpty)
                {
                    return;
                }
                string appId = Owner.materialForm.AppID;
                responseContext.media_type = CheckData.Check_String(data[LookupString(8360)]);
                string queryValue = CheckData.Check_String(data[LookupString(41170)]);
                responseContext.pagecount = CheckData.Check_Int(data[LookupString(415738)]);
                // A missing or zero page size falls back to 15 items.
                responseContext.pagecount = responseContext.pagecount == 0 ? 15 : responseContext.pagecount;
                responseContext.pageindex = CheckData.Check_Int(data[LookupString(415760)]);
                string extraValue = CheckData.Check_String(data[LookupString(95352)]);
                Newtonsoft.Json.Linq.JObject request = new Newtonsoft.Json.Linq.JObject();
                // Converts the 1-based page index into an item offset: page 3 with size 15 sends
                // 30.
                request.Add(LookupString(415760), (responseContext.pageindex - 1) * responseContext.pagecount);
                request.Add(LookupString(2002), responseContext.pagecount);
                request.Add(LookupString(8346), appId);
                request.Add(LookupString(10740), token.token);
                request.Add(LookupString(8360), responseContext.media_type);
                request.Add(LookupString(41170), queryValue);
                request.Add(LookupString(95352), extraValue);
                // The reply is left unparsed here because ParseResponse runs script on the
                // browser, which is done only after marshalling to the UI thread.
                responseContext.ret = Owner.materialForm.WeChatProgramClientHttpRequest(LookupString(426722), request, "");
                bool isUnavailable = !Owner.materialForm.IsHandleCreated || Owner.materialForm.IsDisposed;
                if (isUnavailable)
                {
                    return;
                }
                Owner.materialForm.BeginInvoke(new System.Action(responseContext.ProcessPagedResponse));
            }
        }

        /// <summary>
        /// Carries the raw reply plus the paging values needed to build the page-count script.
        /// </summary>
        private sealed class PagedResponseContext
        {
            public string ret;
            public int pagecount;
            public int pageindex;
            public string media_type;
            public JsWeAppMaterialObject.MaterialPageRequestContext RequestContext;

            /// <summary>
            /// Runs on the UI thread. On failure ParseResponse has already shown a message, so this
            /// only returns.
            /// </summary>
            internal void ProcessPagedResponse()
            {
                Newtonsoft.Json.Linq.JObject result = RequestContext.Owner.ParseResponse(ret);
                bool success = CheckData.Check_Bool(result[LookupString(7436)]);
                if (!success)
                {
                    return;
                }
                // The same reply property is re-parsed as an object to read the total item count.
                Newtonsoft.Json.Linq.JObject body = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(result[LookupString(25868)].ToString());
                int totalCount = CheckData.Check_Int(body[LookupString(415838)]);
                // Rounds up to whole pages: 31 items at 15 per page gives 31/15 ≈ 2.07, which
                // becomes 3. A count of 0 gives 0.
                int pageTotal = (int)Math.Ceiling((double)totalCount / (double)pagecount);
                // Arguments reach the page in this fixed order: reply JSON, current page, page
                // total, item total, media type, then page size.
                RequestContext.Owner.materialForm.Chromium.ExecuteJavascript(string.Concat(new object[]
                {
                    LookupString(427732),
                    result[LookupString(25868)].ToString(),
                    LookupString(444),
                    pageindex,
                    LookupString(444),
                    pageTotal,
                    LookupString(444),
                    totalCount,
                    LookupString(444),
                    media_type,
                    LookupString(11664),
                    pagecount,
                    LookupString(7358)
                }));
            }
        }
    }
}
