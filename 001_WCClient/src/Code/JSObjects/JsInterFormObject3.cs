using System;
using System.Collections.Generic;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// JS交互对象
    /// </summary>
    public partial class JsInterFormObject : JSObject
    {
        private void HandleFormCall(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    // Every JSON handler parses only the first argument, and extra arguments are
                    // ignored. Malformed JSON throws, and the exception is logged by the catch
                    // below, not passed back to the page.
                    JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    if (jsonObj != null)
                    {
                        string formid = (string)jsonObj["formid"];
                        // A missing or empty "formid" is ignored without logging, so the page gets
                        // no sign that nothing opened.
                        if (string.IsNullOrEmpty(formid))
                        {
                            return;
                        }
                        // Opening a window has to run on the UI thread. The V8 handler is invoked
                        // from the browser's callback thread, so the call is marshalled to the
                        // main thread.
                        UITaskOpt.RunOnMain(() => OpenFileWindow(formid));
                    }
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("form_openFilewin error:" + e.ToString());
            }
        }

        private void HandleSelectFileCall(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    if (jsonObj != null)
                    {
                        // statusCode, formId and callerId are set before the dialog opens because
                        // the selected-file result is handled elsewhere and reads them. A second
                        // call before that result arrives overwrites the first call's values.
                        this.statusCode = 1;
                        this.formId = (string)jsonObj["formid"];
                        // The "imageMaxSize" value from the page is stored in callerId.
                        callerId = Global.GetInt64(jsonObj["imageMaxSize"]);
                        IPlatformOpt.SelectFile(this.browser, "选择要发送的文档：", "", "文档文件图片|*.jpeg;*.jpg;*.png;*.gif;*.doc;*.docx;*.txt;*.xls;*.xlsx");
                    }
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("SelectFile error:" + e.ToString());
            }
        }

        private void HandleStatusUpdate(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    if (jsonObj != null)
                    {
                        this.statusCode = 1;
                        this.formId = (string)jsonObj["formid"];
                        this.callerId = Global.GetInt64(jsonObj["imageMaxSize"]);
                        IPlatformOpt.SelectFile(this.browser, "选择要发送的文档：", "", "文档文件图片|*.jpeg;*.jpg;*.png;*.gif;*.doc;*.docx;*.txt;*.xls;*.xlsx");
                    }
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("SelectIPlatformFile error:" + e.ToString());
            }
        }

        private void HandleSessionCall(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    if (jsonObj != null)
                    {
                        // Sets status 2 where the two handlers above set 1, with the same dialog
                        // and filter. Whatever handles the selected file must tell these cases
                        // apart by statusCode alone.
                        this.statusCode = 2;
                        this.formId = (string)jsonObj["formid"];
                        this.callerId = Global.GetInt64(jsonObj["imageMaxSize"]);
                        IPlatformOpt.SelectFile(this.browser,  "选择要发送的文档：", "", "文档文件图片|*.jpeg;*.jpg;*.png;*.gif;*.doc;*.docx;*.txt;*.xls;*.xlsx");
                    }
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("SelectIPlatformFile2 error:" + e.ToString());
            }
        }

        private void HandleCommandCall(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JObject jsonObj = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    if (jsonObj != null)
                    {
                        // Status 0 marks a selection with no form id from the page. A generated
                        // temporary id is used instead.
                        this.statusCode = 0;
                        // Keeps the first 15 characters of the 17-digit stamp, dropping the
                        // milliseconds. For example, 20240305143015123 becomes
                        // "temp_202403051430151", so two calls in the same tenth of a second get
                        // the same form id.
                        this.formId = "temp_" + DateTime.Now.ToString("yyyyMMddHHmmssfff").Substring(0, 15);
                        this.callerId = Global.GetInt64(jsonObj["imageMaxSize"]);
                        IPlatformOpt.SelectFile(this.browser, "选择要发送的文档：", "", "文档文件图片|*.jpeg;*.jpg;*.png;*.gif;*.doc;*.docx;*.txt;*.xls;*.xlsx");
                    }
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("SelectFile2 error:" + e.ToString());
            }
        }

        private void HandleNotifyCall(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    // The arguments are only checked for presence. Their content is never read,
                    // and any call with at least one argument starts VerifySession.
                    UITaskOpt.RunOnMain(() => VerifySession());
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("editorOpenLocalTemResUrl error:" + e.ToString());
            }
        }
        private void HandleGroupCall(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    // The first argument is cast straight to a string rather than parsed as JSON,
                    // so the page passes the group id as a plain value.
                    string groupid = (string)args.Arguments[0];
                    UITaskOpt.RunOnMain(() => TestGroup(groupid));
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("TestGroup error:" + e.ToString());
            }
        }
        private void HandleDataCall(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JObject jObject = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    if (jObject != null)
                    {
                       // The parsed JObject is captured by the closure and used later on the main
                       // thread. The handler does not wait for NotifyRuntime to finish.
                       UITaskOpt.RunOnMain(() => NotifyRuntime(jObject));
                    }
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("NotifyRuntime error:" + e.ToString());
            }
        }
        private void HandleDataUpdateCall(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            
            try
            {                if (args.Arguments != null && args.Arguments.Length != 0)
                {

                    JObject jObject = JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(args.Arguments[0].ToString());
                    if (jObject != null)
                    {
                        UITaskOpt.RunOnMain(() => CollectForward(jObject));
                     }
                }
            }
            catch (Exception e)
            {
                LogOpt.Error("collforward error:" + e.ToString());
            }
        }

        #region  调用后台Api

        private string SendTokenGetRequest(string action, Dictionary<string, string> dicHeader, string postData = "")
        {
            // The token is fetched before the URL is built. When none is available, the Chinese
            // "token is empty" text is returned in place of a response body, so callers cannot
            // tell it apart from server content by type.
            TokenItem itokenObj = SettingCacheManager.GetIPlatformAccessToken(true);
            if (itokenObj == null)
            {
                return "token为空";
            }
            // The _t ticks value changes on every call so that each URL is unique. The access
            // token travels in the query string.
            string actionUrl =
                Config.HttpHeader + Config.IPlatformHost + "?account=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks
                + "&access_token=" + itokenObj.token;
            return RequestCommon.HttpGet(actionUrl, action, dicHeader, postData);
        }

        private string SendAccountGetRequest(string action, Dictionary<string, string> dicHeader, string postData = "")
        {
            TokenItem itokenObj = SettingCacheManager.GetIPlatformAccessToken(true);
            if (itokenObj == null)
            {
                return "token为空";
            }
            string actionUrl =
                Config.HttpHeader + Config.IPlatformHost + "?accountId=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks
                + "&access_token=" + itokenObj.token;
            return RequestCommon.HttpGet(actionUrl, action, dicHeader, postData);
        }

        #endregion 调用后台Api
    }
}
