/*
 * Bridges page script in the embedded Chromium view to the shared-material form. Page script calls
 * three registered functions, each with a JSON string as its first argument. The sending and
 * list-fetching handlers parse that argument, then post to the API on a background delegate
 * through the form's HTTP helper. When the reply arrives they marshal back to the form's UI thread
 * to run a script callback in the page. The selection handler instead stores the chosen content on
 * the form and closes it. All handlers share the form's AppID and the configured account id.
 */
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;

using System;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows.Forms;

using WCClient.Code.Common;
using WCClient.Code;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// Script object attached to the browser; it holds only the owning form, which supplies the
    /// AppID, the HTTP helper, the Chromium control and the result field.
    /// </summary>
    public class JsQYShareMaterialObject : JSObject
    {
        private Forms.frmQYShareMaterial frm;

        /// <summary>
        /// The handlers are reached only through the names registered here, so page script must
        /// call exactly SendMessage, FetchMessageList or UseSelectFile.
        /// </summary>
        internal JsQYShareMaterialObject(Forms.frmQYShareMaterial frm)
        {
            this.frm = frm;

            this.AddFunction("SendMessage").Execute += new CfrV8HandlerExecuteEventHandler(SendMessageHandle);
            this.AddFunction("FetchMessageList").Execute += new CfrV8HandlerExecuteEventHandler(FetchMessageListHandle);
            this.AddFunction("UseSelectFile").Execute += new CfrV8HandlerExecuteEventHandler(UseSelectFileHandle);
        }

        /// <summary>
        /// Expects a JSON object argument, which should include a c2cmsgid used to match the reply
        /// in the page callback.
        /// </summary>
        private void SendMessageHandle(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data != null)
                    {
                        // An empty AppID returns before any request is made, so the page gets no
                        // callback at all.
                        if (this.frm.AppID == "")
                        {
                            return;
                        }
                        // The request runs on a background delegate so the UI thread is not
                        // blocked; the surrounding try only covers the work done before this
                        // delegate starts.
                        new Action(delegate()
                        {
                            data.Add("appid", frm.AppID);
                            // The indexer overwrites any account id the page sent, while appid is
                            // added as a new key.
                            data["opt_wechat_accountid"] = Config.AccountID;
                            HttpResult response = frm.Http_Qy_Post(Config.API_QY_MEDIA_SEND_MESSAGE, data);
                            if (response != null)
                            {
                                JObject jobj = JsonConvert.DeserializeObject(response.Html) as JObject;
                                // BeginInvoke needs a live window handle, so a form that was
                                // closed while the request ran is skipped silently.
                                if (!frm.IsHandleCreated || frm.IsDisposed)
                                {
                                    return;
                                }
                                if (jobj == null)
                                {
                                    frm.BeginInvoke(new Action(() =>
                                    {
                                        frm.Chromium.ExecuteJavascript("doQueryMessage(null,'文件管理API返回异常，请检查网络是否正常，然后联系管理员!');");
                                    }));
                                    return;
                                }
                                bool result;
                                // A true result flag is reported to the page with the general
                                // error message; otherwise ret and the message id go to the page
                                // callback.
                                result = Convert.ToBoolean(jobj["result"]);
                                if (result)
                                {
                                    frm.BeginInvoke(new Action(() =>
                                    {
                                        frm.Chromium.ExecuteJavascript("doQueryMessage(null,'文件管理API返回异常，请检查网络是否正常，然后联系管理员!');");
                                    }));
                                }
                                else
                                {
                                    frm.BeginInvoke(new Action(delegate()
                                    {
                                        // ret is inserted as raw script text, while
                                        // JsonConvert.ToString with a single-quote delimiter
                                        // escapes c2cmsgid into a quoted script string literal.
                                        frm.Chromium.ExecuteJavascript("window.parent.__wcefHandle.cb(" + jobj["ret"].ToString() + "," + JsonConvert.ToString(CheckData.Check_String(data["c2cmsgid"]), '\'') + ");");
                                    }));
                                }
                            }
                        }).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SendMessage:" + ex.ToString());
            }
        }

        private void FetchMessageListHandle(object sender, CfrV8HandlerExecuteEventArgs e)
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
                    // Unlike the send handler, this one also treats a null AppID as missing and
                    // returns without a request.
                    if (frm.AppID == "" || frm.AppID == null)
                    {
                        return;
                    }
                    new Action(delegate()
                    {
                        string appid = frm.AppID;
                        int pagecount = CheckData.Check_Int(data["pagesize"]);
                        // A missing or zero pagesize falls back to 15 rows per page.
                        pagecount = pagecount == 0 ? 15 : pagecount;
                        int pageindex = CheckData.Check_Int(data["pindex"]);
                        string media_type = CheckData.Check_String(data["type"]);
                        string keyword = CheckData.Check_String(data["keyword"]);
                        string groupid = CheckData.Check_String(data["groupid"]);

                        JObject query = new JObject();

                        // The page sends a 1-based page number but the API takes a row offset. For
                        // example, pindex 3 with 15 rows per page gives (3-1)*15 = 30.
                        query.Add("pindex", (pageindex - 1) * pagecount);
                        query.Add("pcount", pagecount);
                        query.Add("appid", appid);
                        query.Add("type", media_type);
                        query.Add("keyword", keyword);
                        query.Add("groupid", groupid);
                        query.Add("opt_wechat_accountid", Config.AccountID);

                        string url = Config.API_QY_MESSAGE_QUERY;
                        // The news type is queried from the media endpoint; every other type uses
                        // the message endpoint.
                        if (media_type == "news")
                        {
                            url = Config.API_QY_MEDIA_QUERY;
                        }

                        HttpResult result = frm.Http_Qy_Post(url, query);
                        if (result != null)
                        {
                            JObject obj = (JsonConvert.DeserializeObject(result.Html)) as JObject;

                            if (!frm.IsHandleCreated || frm.IsDisposed)
                            {
                                return;
                            }

                            if (obj == null)
                            {
                                frm.BeginInvoke(new Action(() =>
                                {
                                    frm.Chromium.ExecuteJavascript("doQueryMessage(null,'文件管理API返回异常，请检查网络是否正常，然后联系管理员!');");
                                }));
                                return;
                            }

                            // A true result flag marks a failed query. When mmtype is image, the
                            // cached access token is reset so that a later request can obtain a
                            // new one, and the page is shown the token error.
                            if (Convert.ToBoolean(obj["result"]))
                            {
                                if (obj["mmtype"].ToString() == "image")
                                {
                                    SettingCacheManager.ResetMPAccessToken();
                                    frm.BeginInvoke(new Action(() =>
                                    {
                                        frm.Chromium.ExecuteJavascript("doQueryMessage(null,'获取访问Token过程中出现异常，具体错误请查看日志【Token】');");
                                    }));
                                }
                                else
                                {
                                    frm.BeginInvoke(new Action(() =>
                                    {
                                        frm.Chromium.ExecuteJavascript("doQueryMessage(null,'文件管理API返回异常，请检查网络是否正常，然后联系管理员!');");
                                    }));
                                }
                                return;
                            }

                            // ret holds the payload as a JSON string, so it is parsed a second
                            // time to reach total and list.
                            JObject obj_data = (JsonConvert.DeserializeObject(CheckData.Check_String(obj["ret"]))) as JObject;

                            //分页逻辑
                            if (obj_data != null)
                            {
                                int total = CheckData.Check_Int(obj_data["total"]);
                                // The page count rounds up. For example, a total of 31 with 15 per
                                // page gives ceil(2.07) = 3 pages, and a total of 0 gives 0 pages.
                                int totalpage = (int)Math.Ceiling((double)total / (double)pagecount);

                                frm.BeginInvoke(new Action(() =>
                                {
                                    // The list is inserted as raw JSON script text, the media type
                                    // as an escaped single-quoted literal, and the page size as a
                                    // quoted string.
                                    frm.Chromium.ExecuteJavascript("doQueryMessage(" + CheckData.Check_String(obj_data["list"]) + "," + pageindex + "," + totalpage + "," + total + "," + JsonConvert.ToString(media_type, '\'') + ",'" + pagecount + "');");
                                }));
                            }
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("FetchMessageList:" + ex.ToString());
            }
        }

        /// <summary>
        /// The page calls this when a file is picked; it runs synchronously, with no request.
        /// </summary>
        private void UseSelectFileHandle(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject mitem = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (mitem != null)
                    {
                        // The content is stored before the dialog result is set and the form is
                        // closed, so code that shows this form can read MediaContent once OK comes
                        // back.
                        frm.MediaContent = CheckData.Check_String(mitem["content"]);
                        frm.DialogResult = DialogResult.OK;
                        frm.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("UseSelectFile:" + ex.ToString());
            }
        }
    }
}
