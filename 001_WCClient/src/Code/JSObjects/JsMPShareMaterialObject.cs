/*
 * Connects JavaScript in the share-material form's embedded browser to background HTTP requests
 * for a paged media list and for one item's details, and lets the page close the dialog with the
 * chosen text. The constructor registers three named functions, and each handler reads its first
 * argument as a JSON string. The list and detail handlers do their work on a delegate started with
 * BeginInvoke, get a token from SettingCacheManager, and call frm.WeChat_Token_HttpRequest. Their
 * results go back to the page through frm.BeginInvoke and Chromium.ExecuteJavascript, so the
 * script runs on the form's thread. The only state shared by the handlers is the form reference,
 * read for AppID and Chromium and written for MediaContent and DialogResult.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Windows.Forms;

using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;
using Net.HtmlUI;



using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using System.Net.Cache;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;


namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// Script object bound to a single frmMPShareMaterial, which supplies the AppID, the browser
    /// control and the HTTP helper.
    /// </summary>
    public class JsMPShareMaterialObject : JSObject
    {
        /// <summary>
        /// 视图主体
        /// </summary>
        WCClient.Forms.frmMPShareMaterial frm;

        /// <summary>
        /// Wires each page-callable name to its handler; a script call by that name raises the
        /// matching Execute event.
        /// </summary>
        internal JsMPShareMaterialObject(WCClient.Forms.frmMPShareMaterial frm)
        {
            this.frm = frm;
            this.AddFunction("MPGetMediaList").Execute += MPGetMediaList_Execute;
            this.AddFunction("MPGetMediaContent").Execute += MPGetMediaContent_Execute;
            this.AddFunction("JS_ShareClose").Execute += JS_ShareClose_Execute;
        }

        /// <summary>
        /// 读取公众号,图文
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MPGetMediaList_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call without arguments does nothing, and the page gets no reply.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The first argument must be a JSON object string; a parse failure is caught
                    // below and logged.
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    // Without an AppID no request is started and the page gets no reply.
                    if (frm.AppID == "" || frm.AppID == null)
                    {
                        return;
                    }

                    //后台请求
                    new Action(() =>
                    {
                        // The delegate runs off the UI thread, so any form call other than reading
                        // AppID or the handle state goes through frm.BeginInvoke.
                        string appId = frm.AppID;
                        int pagecount = CheckData.Check_Int(data[LookupString(415738)]);
                        // A page size of zero, which includes a missing or non-numeric value,
                        // falls back to 15.
                        pagecount = pagecount == 0 ? 15 : pagecount;
                        int pageindex = CheckData.Check_Int(data[LookupString(415760)]);
                        string media_type = CheckData.Check_String(data[LookupString(8360)]);
                        string option1 = CheckData.Check_String(data[LookupString(41170)]);
                        string option2 = CheckData.Check_String(data[LookupString(95352)]);

                        JObject param = new JObject();
                        // The page index is 1-based and becomes a row offset: page 3 with 15 per
                        // page gives (3 - 1) * 15 = 30, and page 1 gives 0.
                        param.Add(LookupString(415760), (pageindex - 1) * pagecount);
                        param.Add(LookupString(2002), pagecount);
                        param.Add("appId", appId);
                        param.Add(LookupString(8360), media_type);
                        param.Add(LookupString(41170), option1);
                        param.Add(LookupString(95352), option2);

                        //获取凭证
                        TokenItem singleToken = SettingCacheManager.GetMPAccessToken(true);
                        // If no token is available the request is dropped and the page gets no
                        // reply.
                        if (singleToken == null)
                        {
                            return;
                        }
                        param.Add("token", CheckData.Check_String(singleToken.token));

                        string url = LookupString(426684);
                        // One media type selects a different endpoint; every other type uses the
                        // default URL.
                        if (media_type == LookupString(426716))
                        {
                            url = LookupString(426722);
                        }
                        string result = frm.WeChat_Token_HttpRequest(url, param, "");
                        // A response that equals this lookup string is treated as a failed request
                        // and ends the work with no reply.
                        if (string.Compare(LookupString(88128), result) == 0)
                        {
                            return;
                        }

                        JObject jobj = JsonConvert.DeserializeObject(result) as JObject;
                        // The form may have closed while the request ran, and BeginInvoke on a
                        // disposed form or one without a handle would throw.
                        if (!frm.IsHandleCreated || frm.IsDisposed)
                        {
                            return;
                        }
                        if (jobj == null)
                        {
                            frm.BeginInvoke(new Action(() => frm.Chromium.ExecuteJavascript(LookupString(132712) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + ");")));
                            return;
                        }
                        // A true value in this field marks an error response.
                        if (Convert.ToBoolean(jobj[LookupString(25814)]))
                        {
                            // For one error code the cached token is reset before the page is
                            // told, so the next call fetches a new token.
                            if (jobj[LookupString(25832)].ToString() == LookupString(25842))
                            {
                                SettingCacheManager.ResetMPAccessToken();
                                frm.BeginInvoke(new Action(() => frm.Chromium.ExecuteJavascript(LookupString(132712) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + ");")));
                                return;
                            }
                            frm.BeginInvoke(new Action(() => frm.Chromium.ExecuteJavascript(LookupString(132712) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + ");")));
                            return;
                        }

                        // The payload field holds a JSON string and is parsed a second time; if it
                        // does not parse as an object, the page gets no reply.
                        JObject obj_data = JsonConvert.DeserializeObject(CheckData.Check_String(jobj[LookupString(25868)])) as JObject;
                        if (obj_data != null)
                        {
                            int total = CheckData.Check_Int(obj_data[LookupString(415838)]);
                            // Rounds the page count up: 31 items at 15 per page gives 31 / 15 ≈
                            // 2.07, so 3 pages, and a total of 0 gives 0 pages.
                            int totalpage = (int)Math.Ceiling((double)total / (double)pagecount);
                            frm.BeginInvoke(new Action(() =>
                            {
                                // Passes the item list, page index, total pages, total items,
                                // media type and page size to a page function as one script call.
                                frm.Chromium.ExecuteJavascript(LookupString(426742) + CheckData.Check_String(obj_data[LookupString(10728)]) + LookupString(444) + pageindex + LookupString(444) + totalpage + LookupString(444) + total + "," + media_type + LookupString(8610) + pagecount + ");");
                            }));
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS事件(读取公众号,图文)异常:" + ex.ToString());
            }

        }
        /// <summary>
        /// 读取公众号,图文的详情
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        void MPGetMediaContent_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    // Only an empty AppID stops the request here.
                    if (frm.AppID == "")
                    {
                        return;
                    }

                    //后台请求
                    new Action(() =>
                    {
                        // The detail endpoint is built from WOSUrls.WOS_WeChat, not from the
                        // lookup table.
                        string url = WOSUrls.WOS_WeChat + "MP_GetWXMaterial";

                        //获取凭证
                        TokenItem singleToken = SettingCacheManager.GetMPAccessToken(true);
                        if (singleToken == null)
                        {
                            return;
                        }
                        // The page's own JSON object is reused as the request body, with token and
                        // appId added to it.
                        data.Add("token", singleToken.token);
                        data.Add("appId", frm.AppID);
                        string result = frm.WeChat_Token_HttpRequest(url, data, "");

                        JObject jobj = null;
                        // A response equal to this lookup string leaves jobj null, which the page
                        // receives as the error reply below.
                        if (string.Compare(LookupString(25788), result) != 0)
                        {
                            jobj = JsonConvert.DeserializeObject(result) as JObject;
                        }
                        if (!frm.IsHandleCreated || frm.IsDisposed)
                        {
                            return;
                        }
                        if (jobj == null)
                        {
                            frm.BeginInvoke(new Action(() => frm.Chromium.ExecuteJavascript(LookupString(132712) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + ");")));
                            return;
                        }
                        // A true value in the error field sends the page the same error script as
                        // a failed parse.
                        if (Convert.ToBoolean(jobj[LookupString(25814)]))
                        {
                            frm.BeginInvoke(new Action(() => frm.Chromium.ExecuteJavascript(LookupString(132712) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + ");")));
                        }
                        else
                        {
                            frm.BeginInvoke(new Action(() =>
                            {
                                // The payload is inserted into the script as raw JSON text, and
                                // the caller's xtype value is passed back so the page can match
                                // the reply to its request.
                                frm.Chromium.ExecuteJavascript("ltGetMediaContentResult(" + jobj[LookupString(25868)].ToString() + "," + CheckData.Check_String(data[CommonString.xtype]) + ");");
                            }));
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS事件(读取公众号,图文的详情)异常:" + ex.ToString());
            }
        }

        /// <summary>
        /// Lets the page hand the edited text back to the form and end the dialog.
        /// </summary>
        void JS_ShareClose_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data != null)
                    {
                        // A missing txt_content field is stored through CheckData.Check_String
                        // rather than read directly.
                        frm.MediaContent = CheckData.Check_String(data["txt_content"]);
                        // DialogResult is set before Close so that the caller of ShowDialog sees
                        // OK and can read MediaContent.
                        frm.DialogResult = DialogResult.OK;
                        frm.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS事件(关闭转发页面)异常:" + ex.ToString());
            }
        }

        /// <summary>
        /// Every literal in this class that is read through an integer id goes through this helper,
        /// which passes the id to the shared string table.
        /// </summary>
        private static string LookupString(int id)
        {
            return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

    }
}
