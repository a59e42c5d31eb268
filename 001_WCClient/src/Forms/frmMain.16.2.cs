/*
 * Sends one visitor field edit for a chat contact, with the contact's profile and tag, to the
 * server's DemoVisitorInfo action, then reads back the stored customer record. A successful reply
 * is cached, may trigger a remark-name edit through the owner's chat service, and is finally
 * pushed as a card on the chat window's UI thread. The HTTP call and remark edit run on the
 * calling thread; only the card push is marshalled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Management;
using Net.HtmlUI;
using WCClient.Code;

namespace WCClient.Forms
{
    /// <summary>
    /// 客户主界面
    /// </summary>
    public class frmMain : Formium
    {

        /// <summary>
        /// 初始化访客资料
        /// </summary>
        /// <param name="wx">当前联系人</param>
        /// <param name="tagid">标签ID</param>
        /// <param name="tagact">标签时间</param>
        /// <param name="column">字段名</param>
        /// <param name="value">访客信息</param>
        /// <param name="cfq">聊天窗口</param>
        private void InitDemoVisitor(Code.WeiXin.Models.WXUser wx, long tagid, string tagact, string column, string value,
            Control cfq)
        {
            try
            {
                Code.Models.CustomItem visitor = null;
                bool success = false;

                // The tick count makes each request URL distinct, even when the same contact is
                // sent twice in a row.
                string url = Config.ServerURL + "CustomIntf.ashx?action=DemoVisitorInfo&AccountID=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                Dictionary<string, string> requestArgs = new Dictionary<string, string>();

                requestArgs.Add("DemoContact[IMID]", wx.Seq.ToString());

                requestArgs.Add("DemoContact[ID]", wx.Owner);

                requestArgs.Add("DemoContact[Column]", column);

                // Only the field value is URL-encoded here; the other arguments are passed to
                // HttpGetData unchanged.
                requestArgs.Add("DemoContact[value]", System.Web.HttpUtility.UrlEncode(value));

                requestArgs.Add("DemoContact[Province]", wx.Province);

                requestArgs.Add("DemoContact[City]", wx.City);

                requestArgs.Add("DemoContact[NickName]", wx.NickName);

                requestArgs.Add("DemoContact[Sex]", wx.Sex);

                // The chat serial joins owner and sequence, so owner "A" with Seq 7 gives "A_7".
                requestArgs.Add("DemoContact[ChatSn]", wx.Owner + "_" + wx.Seq);

                // The tag time is left out when null or empty, while the tag ID is always sent, as
                // "0" when zero.
                if (!String.IsNullOrEmpty(tagact))
                {
                    requestArgs.Add("DemoContact[tagact]", tagact);
                }

                requestArgs.Add("DemoContact[tagid]", tagid.ToString());

                requestArgs.Add("DemoContact[Source]", "DEMO_SOURCE");

                string cfv = WCClient.Code.RequestCommon.HttpGetData(url, "Request[Post][Data]", requestArgs);
                success = false;
                Newtonsoft.Json.Linq.JObject cfw = null;
                visitor = null;
                // A reply equal to "EMPTY_RESPONSE" skips parsing entirely, leaving success false
                // and no card pushed.
                if (String.Compare("EMPTY_RESPONSE", cfv) != 0)
                {
                    cfw = Newtonsoft.Json.JsonConvert.DeserializeObject(cfv) as Newtonsoft.Json.Linq.JObject;
                    // Success is taken as Check_Bool on "data" returning false; the record is then
                    // read from the "DemoContact" property.
                    bool cfx = !Code.Common.CheckData.Check_Bool(cfw["data"]);
                    if (cfx)
                    {
                        success = true;
                        visitor = Newtonsoft.Json.JsonConvert.DeserializeObject<Code.Models.CustomItem>(
                            cfw["DemoContact"].ToString());

                        if (visitor != null)
                        {
                            Code.CRMCacheManager.AddCacheModel<Code.Models.CustomItem>(visitor);

                            // The remark is synced only for the remark column, a non-empty value,
                            // and a value that differs from the current RemarkName.
                            bool cfz = !String.IsNullOrEmpty(value)
                                       && String.Compare(column, "REMARK_COLUMN") == 0
                                       && String.Compare(wx.RemarkName, value) != 0;
                            if (cfz)
                            {
                                Code.WeiXin.Services.ChatService cfp =
                                    (Code.WeiXin.Services.ChatService)Code.WeiXin.Services.GlobalService.GetService(wx.Owner);
                                if (cfp != null)
                                {
                                    bool cfu = cfp.WxEditRemark(wx.UserName, value);
                                    if (cfu)
                                    {
                                        // The local RemarkName changes only after WxEditRemark
                                        // reports true, so a failed edit keeps the old name.
                                        wx.RemarkName = value;
                                    }
                                }
                            }
                        }
                    }
                }

                // The card push needs a live window handle; if the window is gone, the record
                // stays cached but is not shown.
                if (cfq.IsHandleCreated && !cfq.IsDisposed)
                {
                    cfq.BeginInvoke(
                        new Action(
                            delegate
                            {
                                if (success && visitor != null)
                                {
                                    CustomDataAccess.PushCardData(visitor);
                                }
                            })
                    );
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as malformed JSON or a missing key, is logged and swallowed,
                // so the caller sees no error.
                Code.Common.LogHelper.Log("访客 错误信息:" + ex.ToString());
            }
        }
    }
}
