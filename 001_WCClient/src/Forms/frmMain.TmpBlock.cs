/*
 * Asks the server for a visitor's temporary block status on a background task. It copies any
 * returned block flag and expiry time into the cached session entry keyed by the visitor id, then
 * hands the outcome to UpdateBlockStatusUI on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain
    {
        #region 临时阻止
        /// <summary>
        /// The request describes the form's current session, while the cache entry that gets
        /// updated is chosen by the visitorid argument.
        /// </summary>
        public void RefreshBlockStatus(string visitorid)
        {
            SessionItem session = this.session;
            if (session == null)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("sessionid", session.sessionid.ToString());
                dict.Add("tokey", session.visitorid);
                dict.Add("visitorname", session.visitorname);
                // Unlike an evaluation update, this request to the same endsession endpoint
                // carries a bodytype of GetBlockStatus and no evaluate fields.
                dict.Add("bodytype", "GetBlockStatus");
                string url = Config.ServerURL + "api/endsession.php?accountid=" + Config.AccountID
                + "&t=" + DateTime.Now.Ticks;
                string result = RequestCommon.HttpGetData(url, "GET", dict);
                bool success = false;
                JObject jo = null;
                if (string.Compare("OK", result) != 0)
                {
                    jo = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(jo["success"]))
                    {
                        success = true;
                        // A reply with no data, or whose data deserializes to null, still leaves
                        // success true but changes no cache entry.
                        if (jo["data"] != null)
                        {
                            BlockStatusMsg msg = JsonConvert.DeserializeObject<BlockStatusMsg>(jo["data"].ToString());
                            if (msg != null)
                            {
                                Dictionary<string, object> columns = new Dictionary<string, object>
                                {
                                    { "block", msg.block },
                                    {"expiretime",msg.expiretime },
                                };
                                SessionCacheManager.UpdateCacheModel<SessionItem>(columns, "SessionItem_" + visitorid + "_visitor");
                            }
                        }
                    }
                }
                // Skips the UI callback when the form has no handle or is disposed, since
                // BeginInvoke cannot post to it then.
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }
                BeginInvoke(new Action(() => UpdateBlockStatusUI(success, session)));
            });
        }
        #endregion
    }
}
