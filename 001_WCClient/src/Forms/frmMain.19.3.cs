/*
 * Looks up or updates a WeChat contact's CRM customer record on a background task, then shows the
 * result on the form. ShowCRMCustomerInfo posts the contact's profile fields and one column/value
 * pair to the server's checkcustomer endpoint and parses the JSON reply into a CustomItem. The
 * item is cached in CRMCacheManager. When the RealName column changes, the contact's WeChat remark
 * is also renamed. The item is then handed back to the UI thread for
 * CustomDataAccess.PushCardData.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using NV;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.CRM;
using WCClient.Code.Http;
using WCClient.Code.Models;
using WCClient.Code.Models.Interface;
using WCClient.Code.Models.Wechat;
using WCClient.Code.Models.Config;
using WCClient.Code.SQLLite;
using WCClient.Code.WeiXin.Common;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.Interface;
using WCClient.Code.WeiXin.Helper;
using WCClient.Code.Wechat;
using WCClient.Code.Wechat.Interface;
using WCClient.Code.Wechat.Config;
using WCClient.Controls;
using WCClient.Forms.Controls;
using Net.HtmlUI;
using WCClient.JSCallCSharp;
using WCClient.Code.WeiXin.Models.V614;
using WCClient.Code.ExportExcel;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.PromotionStaff;
using System.Web;
using WCClient.Code.PromotionWechat;
using WCClient.Forms.CaptureImage;
using WCClient.Code.CreateImg;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 绑定CRM
        public void ShowCRMCustomerInfo(WXUser wx, string column, string value, string tagact, long tagid)
        {
            // The HTTP call blocks, so it runs off the UI thread; the method returns at once and
            // gives the caller no result or completion signal.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var success = false;
                    CustomItem visitor = null;

                    Dictionary<string, string> saveData = new Dictionary<string, string>();
                    saveData.Add("userName", wx.Seq.ToString());
                    saveData.Add("visitorKey", wx.Owner);
                    saveData.Add("column", column);
                    // Only the value is URL-encoded here; nickname, city and the other fields are
                    // sent unchanged.
                    saveData.Add("value", HttpUtility.UrlEncode(value));
                    saveData.Add("province", wx.Province);
                    saveData.Add("city", wx.City);
                    saveData.Add("nickname", wx.NickName);
                    saveData.Add("sex", wx.Sex);
                    // Joins owner and sequence number, so owner "a" with Seq 5 gives "a_5".
                    saveData.Add("userKey", wx.Owner + "_" + wx.Seq);
                    // The tag fields are sent only when tagact is non-empty; otherwise tagid is
                    // ignored.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        saveData.Add("tagact", tagact);
                        saveData.Add("tagid", tagid.ToString());
                    }
                    saveData.Add("action", "ChatWnd_TouchCustomer");

                    // The tick count makes each request URL distinct.
                    var url = Config.ServerURL + "/crmchat/checkcustomer?" + "accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                    var returnData = WCClient.Code.RequestCommon.HttpGetData(url, "POST", saveData);

                    // A literal "none" reply skips parsing, so success stays false and nothing is
                    // pushed to the card.
                    if (string.Compare("none", returnData) != 0)
                    {
                        var json = JsonConvert.DeserializeObject(returnData) as Newtonsoft.Json.Linq.JObject;
                        // A found record is signalled when Check_Bool of status returns false, not
                        // true.
                        var exists = !(CheckData.Check_Bool(json["status"]));
                        if (exists)
                        {
                            success = true;
                            visitor = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomItem>(json["data"]["info"].ToString());
                            if (visitor != null)
                            {
                                CRMCacheManager.AddCacheModel(visitor);

                                // The remark is synced only for a non-empty RealName value that
                                // differs from the current remark. The local RemarkName changes
                                // only if WxEditRemark reports success.
                                if (!string.IsNullOrEmpty(value)
                                    && string.Compare(column, "RealName") == 0
                                    && string.Compare(wx.RemarkName, value) != 0)
                                {
                                    // A service that is not a ChatService makes this cast throw,
                                    // which the catch below logs.
                                    ChatService service = (ChatService)GlobalService.GetService(wx.Owner);
                                    if (service != null)
                                    {
                                        var isSuccess = service.WxEditRemark(wx.UserName, value);
                                        if (isSuccess)
                                        {
                                            wx.RemarkName = value;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // BeginInvoke needs a live window handle, so a closed or not-yet-shown form
                    // skips the UI update.
                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }

                    this.BeginInvoke(new Action(() =>
                    {
                        if (success && visitor != null)
                        {
                            CustomDataAccess.PushCardData(visitor);
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // Network, JSON and cast failures all end here and are only logged, never
                    // rethrown.
                    LogHelper.Log("操作CRM出现异常：" + ex.ToString());
                }
            });
        }
        #endregion
    }
}
