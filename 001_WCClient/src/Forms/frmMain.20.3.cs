/*
 * Posts a WeChat contact's field edit, and optionally a tag action, to the server's wxcontact
 * handler and reads back a visitor record. A returned visitor is cached, and a changed remark is
 * also sent through the account's chat service. Card data is then pushed on the form's UI thread,
 * after the blocking HTTP call has returned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ChromeUI;
using Interop.MSScriptControl;
using Net.CefBorwser;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.Storage;
using File = System.IO.File;
using Path = System.IO.Path;
using WCClient.Code.Models;
using Newtonsoft.Json;
using System.Web;
using System.IO;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {


        /// <summary>
        /// Builds the POST form from the contact wx plus the column/value pair, and runs the
        /// follow-up steps only when the reply parses into a visitor.
        /// </summary>
        void VisitorMenu_TagContactOpen(WXUser wx, string tagid, string tagact, string column, string value)
        {
            try
            {
                // The tick count makes the query string differ on each call.
                string url = string.Concat(Config.ServerURL, "ajax/wxcontact.ashx",
                "?act=visitor&info2=chatfanslist&AccountID=", Config.AccountID,
                "&token=", DateTime.Now.Ticks);
                var Load_post_data = new Dictionary<string, string>();
                Load_post_data.Add("wxid", wx.Seq.ToString());
                Load_post_data.Add("OpenID", wx.Owner);
                Load_post_data.Add("column", column);
                Load_post_data.Add("value", System.Web.HttpUtility.UrlEncode(value));
                Load_post_data.Add("province", wx.Province);
                Load_post_data.Add("city", wx.City);
                Load_post_data.Add("nickname", wx.NickName);
                Load_post_data.Add("sex", wx.Sex);
                // The key joins owner and sequence number, e.g. Owner "abc" with Seq 5 gives
                // "abc_5".
                Load_post_data.Add("wxkey", string.Concat(wx.Owner, "_", wx.Seq));
                // With an empty or null tagact, neither act nor tagid is sent, so only the column
                // change is posted.
                if (!string.IsNullOrEmpty(tagact))
                {
                    Load_post_data.Add("act", tagact);
                    Load_post_data.Add("tagid", tagid.ToString());
                }
                Load_post_data.Add("info", "tagcontact");
                CustomItem visitor = null;
                bool success = false;
                {
                    var json = RequestCommon.HttpGetData(url, "POST", Load_post_data);
                    if (json != "")
                    {
                        JObject jobj = JsonConvert.DeserializeObject(json) as JObject;
                        bool suc = CheckData.Check_Bool(jobj["Result"]);
                        if (!suc)
                        {
                            success = true;
                            visitor = JsonConvert.DeserializeObject(jobj["Data"]["visitor"].ToString(), typeof(CustomItem)) as CustomItem;
                            if (visitor != null)
                            {
                                CRMCacheManager.AddCacheModel<CustomItem>(visitor);

                                // The remark is pushed to the chat service only for the "remark"
                                // column with a non-empty value that differs from the current
                                // RemarkName.
                                if (!string.IsNullOrEmpty(value) && column == "remark" && value != wx.RemarkName)
                                {
                                    ChatService cs = (ChatService)GlobalService.GetService(wx.Owner);

                                    if (cs != null)
                                    {
                                        var result = cs.WxEditRemark(wx.UserName, value);
                                        // RemarkName stays unchanged if the chat service reports
                                        // failure.
                                        if (result)
                                        {
                                            wx.RemarkName = value;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // BeginInvoke needs a live window handle, so the push is skipped when the form has
                // none or is disposed.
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
            catch (Exception ex)
            {
                // Any failure, including a reply without the expected Result or Data fields, is
                // logged and not rethrown.
                LogHelper.Log("VisitorMenu_TagContactOpen error:" + ex.ToString());
            }


        }
    }
}
