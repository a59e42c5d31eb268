/*
 * Sends a WeChat contact's details and one tag field to the server's visitor-link endpoint, caches
 * the returned visitor record, and pushes it to the card display on the UI thread. When the field
 * is the remark name and its value differs, the remark is also edited through the owner's chat
 * service. Any exception is logged rather than rethrown.
 */
using System;
using System.Windows.Forms;
using Net.HtmlUI;
using ChromeUI.Controls;
using WCClient.Code;
using System.Collections.Generic;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using WCClient.Code.Common;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using WCClient.Code.RegisterClient;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;

namespace WCClient.Forms
{
    /// <summary>
    /// 主界面
    /// </summary>
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 获取当前访客卡数据
        /// </summary>
        private void GetCurrentVisitorData(WXUser wx, string column, string value, int tagid, string tagact)
        {
            try
            {
                // The success and visitor values are set here on the calling thread and read later
                // inside the BeginInvoke callback.
                bool success = false;
                CustomItem visitor = null;
                Dictionary<string, string> postdata = new Dictionary<string, string>();

                postdata.Add("seq", wx.Seq.ToString());
                postdata.Add("owner", wx.Owner);
                postdata.Add("tagname", column);
                // Only the tag value is URL-encoded; the other fields are sent as they are.
                postdata.Add("tagvalue", HttpUtility.UrlEncode(value));
                postdata.Add("province", wx.Province);
                postdata.Add("city", wx.City);
                postdata.Add("nickname", wx.NickName);
                postdata.Add("sex", wx.Sex);
                // The contact id sent to the server is the owner joined with the sequence number,
                // for example owner "a" and seq 3 give "a_3".
                postdata.Add("wxid", wx.Owner + "_" + wx.Seq);
                // The tag action and tag id are sent together, and only when an action is given.
                if (!string.IsNullOrEmpty(tagact))
                {
                    postdata.Add("tagact", tagact);
                    postdata.Add("tagid", tagid.ToString());
                }
                postdata.Add("type", "client");

                // The tick count appended as callback makes each request URL distinct.
                string serverUrl = WCClient.Code.Config.ServerURL + "GetCurrVistorLink.jsp?uid=" + WCClient.Code.Config.AccountID + "&callback=" + DateTime.Now.Ticks;
                string data = RequestCommon.HttpGetData(serverUrl, "YOUR_API_KEY", postdata);

                // An empty response skips parsing, so nothing is cached or pushed.
                if (string.Compare("", data) != 0)
                {
                    JObject msg = JsonConvert.DeserializeObject(data) as JObject;

                    // Visitor data is read only when Check_Bool on the visitorid field returns
                    // false.
                    bool isVisitor = !CheckData.Check_Bool(msg["visitorid"]);
                    if (isVisitor)
                    {
                        success = true;
                        visitor = JsonConvert.DeserializeObject<CustomItem>(msg["visitor"]["data"].ToString());

                        if (visitor != null)
                        {
                            CRMCacheManager.AddCacheModel<CustomItem>(visitor);

                            // The remark name is edited only for a non-empty value under the
                            // remarkname column that differs from the contact's current remark.
                            if (!string.IsNullOrEmpty(value) && string.Compare(column, "remarkname") == 0 && string.Compare(wx.RemarkName, value) != 0)
                            {
                                ChatService service = (ChatService)GlobalService.GetService(wx.Owner);
                                if (service != null && service.WxEditRemark(wx.UserName, value))
                                {
                                    // The local remark changes only after the chat service reports
                                    // a successful edit.
                                    wx.RemarkName = value;
                                }
                            }
                        }
                    }
                }

                // BeginInvoke needs a window handle, so the push is skipped once the form is
                // closed or not yet shown.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (success && visitor != null)
                        {
                            CustomDataAccess.PushCardData(visitor);
                        }
                    }));
                }
            }
            catch (Exception ex) { LogHelper.Log("GetCurrentVisitorData:" + ex.ToString()); }
        }
    }
}
