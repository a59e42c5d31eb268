/*
 * Asks the server whether the current session's visitor still exists. When the reply parses and
 * its Exists field does not pass CheckData.Check_Bool, the check counts as a success, and any
 * BlockStatus block count and expiry are copied into that visitor's cached session row.
 * Afterwards, on the UI thread, a failed check pushes a 409 ban notice to the page through
 * LoadNotify. The session id, visitor id and expire kind go as headers, and the tick count in the
 * query keeps each request URL distinct.
 */
using System;
using System.Collections.Generic;
using WCClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Windows.Forms;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 检查Session对应的客户端是否已经被屏蔽
        /// </summary>
        void CheckIsBlocked(Action callback)
        {
            bool success = false;
            string requestURL = $"{WCClient.Code.Config.ServerURL}/Visitor/Exists/?accountid={WCClient.Code.Config.AccountID}&t={DateTime.Now.Ticks}";
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("sessionid", session.sessionid.ToString());
            headers.Add("visitorid", session.visitorid);
            headers.Add("expirekind", expirekind.ToString());
            string responseData = RequestCommon.HttpGetData(requestURL, "application/json", headers);
            // A reply of exactly "True" skips parsing, so success stays false and the ban notice
            // follows.
            bool isOnline = string.Compare(bool.TrueString, responseData) != 0;
            if (isOnline)
            {
                JToken checkResult = JsonConvert.DeserializeObject(responseData) as JObject;
                if (!CheckData.Check_Bool(checkResult["Exists"]))
                {
                    success = true;
                    if (checkResult["BlockStatus"] != null)
                    {
                        var blockStatus = JsonConvert.DeserializeObject<BlockStatusMsg>(checkResult["BlockStatus"].ToString());
                        // Single quotes in the visitor id are doubled so it fits inside the quoted
                        // filter string.
                        if (blockStatus != null)
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "BlockNumber", blockStatus.block }, { "BlockExpireTime", blockStatus.expire } }, $"visitorid='{session.visitorid?.Replace("'", "''")}'");
                    }
                }
            }
            // BeginInvoke needs a live window handle, so nothing is posted once the form is gone.
            if (IsHandleCreated && !IsDisposed)
                BeginInvoke(new Action(() =>
                {
                    if (!success)
                        ExecuteJavascript($"{nameof(LoadNotify)}(false,{JObject.FromObject(new { code = 409, msg = "Connection has been banned by admin" })})");
                }));
        }
    }
}
