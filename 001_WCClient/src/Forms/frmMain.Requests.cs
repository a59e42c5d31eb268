/*
 * Asks the server whether the current session's visitor still exists. When the reply parses and
 * its Exists field does not pass CheckData.Check_Bool, that visitor's cached block count and
 * expiry are reset. Otherwise a 404 closed-by-visitor notice is pushed to the page on the UI
 * thread, guarded the same way against a form without a live handle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using Chromium.WebBrowser;
using Chromium;

namespace WCClient.Forms
{
    partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// 检查访问端是否合法
        /// </summary>
        void CheckVisitorIsValid(Action callback)
        {
            bool success = false;
            string requestURL = $"{Config.ServerURL}/Visitor/Exists/?accountid={Config.AccountID}&t={DateTime.Now.Ticks}";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("sessionid", session.sessionid.ToString());
            headers.Add("visitorid", session.visitorid);
            string responseData = RequestCommon.HttpGetData(requestURL, "application/json", headers);
            // A reply of exactly "True" is not parsed, so success stays false and the 404 notice
            // follows.
            bool isValid = string.Compare(bool.TrueString, responseData) != 0;
            if (isValid)
            {
                JToken checkResult = JsonConvert.DeserializeObject(responseData) as JObject;
                if (!CheckData.Check_Bool(checkResult["Exists"]))
                {
                    success = true;
                    // BlockNumber becomes zero and BlockExpireTime becomes DateTime.MinValue.
                    // Quotes in the visitor id are doubled to fit the quoted filter string.
                    SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "BlockNumber", 0 }, { "BlockExpireTime", DateTime.MinValue } }, $"visitorid='{session.visitorid?.Replace("'", "''")}'");
                }
            }
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(new Action(() =>
                {
                    if (!success)
                        ExecuteJavascript($"{nameof(LoadNotify)}(false,{JObject.FromObject(new { code = 404, msg = "Connection has been closed by visitor" })})");
                }));
        }
    }
}
