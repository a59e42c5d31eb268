/*
 * Sends a WeChat contact's profile and an edited field to the chat server, caches the visitor
 * record it returns, and copies a changed remark back to the WeChat contact. UpdateVisitorRemark
 * fills a fresh CardDataPusher with the result and queues its ProcessCardPush on cdr's UI thread.
 * SyncRemarkNames separately forwards remark, tag or phone changes for some session access ways,
 * and only when its success flag is set.
 */
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private sealed partial class SessionRemarkSync
        {
            /// <summary>
            /// 同步访客备注名
            /// </summary>
            internal void SyncRemarkNames()
            {
                // Nothing is synced unless the earlier step set success.
                if (!success)
                {
                    return;
                }

                // Only access ways 3, 4, 6 and 7 are synced; any other value returns without a
                // call.
                if (currentsession.accessway == 3 || currentsession.accessway == 4 || currentsession.accessway == 6 || currentsession.accessway == 7)
                {
                    if (baseinfo != null)
                    {
                        //备注
                        if (cdp.column == ("remark") || !string.IsNullOrEmpty(cdp.tagact) || cdp.column == ("visitor-phone"))
                        {
                            // With base info present, a remark, tag action or phone change resends
                            // the name, group id and tags from baseinfo rather than cdp.value.
                            SynchCommonData.SynchVisitorRemarkName(currentsession.accessway, currentsession.appid, currentsession.openid,
                            baseinfo.name, baseinfo.groupid.ToString(), baseinfo.tags);
                        }
                    }
                    else if (cdp.column == ("remark"))
                    {
                        // Without base info only a remark change is synced, passing the raw value
                        // with null group and tags.
                        SynchCommonData.SynchVisitorRemarkName(currentsession.accessway, currentsession.appid, currentsession.openid, cdp.value, null, null);
                    }
                }
            }
        }

        private sealed partial class VisitorRemarkUpdater
        {
            /// <summary>
            /// 提交微信资料并取得访客详情信息
            /// </summary>
            internal void UpdateVisitorRemark()
            {
                try
                {
                    // A new pusher per call; its fields carry the outcome over to the UI thread.
                    CardDataPusher pusher = new CardDataPusher();

                    var p = new Dictionary<string, string>();
                    p.Add("wxseq", wx.Seq.ToString());
                    p.Add("wxid", wx.Owner);
                    p.Add("column", column);
                    // Only the remark is URL-encoded; the other fields are sent as they are.
                    p.Add("wxremark", HttpUtility.UrlEncode(value));
                    p.Add("wxprovince", wx.Province);
                    p.Add("wxcity", wx.City);
                    p.Add("wxnick", wx.NickName);
                    p.Add("wxsex", wx.Sex);
                    // Joins owner and sequence, so owner "abc" with Seq 5 gives "abc_5".
                    p.Add("wxopenid", wx.Owner + "_" + wx.Seq);

                    // Tag parameters are sent only when a tag action is given.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        p.Add("tagact", tagact);
                        p.Add("tagid", tagid.ToString());
                    }

                    p.Add("type", "get");

                    // The tick count makes each request URL distinct.
                    var credit_url = Config.ServerURL + "/api/chat/post/history.jsp?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;

                    string response = RequestCommon.HttpGetData(credit_url, "GET", p);

                    // Reset first so an empty or rejected response leaves the pusher with nothing
                    // to push.
                    pusher.success = false;
                    JObject jobj = null;
                    pusher.visitor = null;

                    if (response != "")
                    {
                        jobj = JsonConvert.DeserializeObject(response) as JObject;

                        if (!CheckData.Check_Bool(jobj["success"]))
                        {
                            pusher.success = true;
                            // The record is read from the nested visitor.custom object of the
                            // response.
                            pusher.visitor = JsonConvert.DeserializeObject<CustomItem>(jobj["visitor"]["custom"].ToString());

                            if (pusher.visitor != null)
                            {
                                CRMCacheManager.AddCacheModel<CustomItem>(pusher.visitor);

                                //微信同步备注
                                if (!string.IsNullOrEmpty(value) && column == ("remark") && wx.RemarkName != value)
                                {
                                    // The service is looked up by the owning account, and the
                                    // local remark changes only if the WeChat edit succeeds.
                                    ChatService chatService = (ChatService)GlobalService.GetService(wx.Owner);

                                    if (chatService != null && chatService.WxEditRemark(wx.UserName, value))
                                    {
                                        wx.RemarkName = value;
                                    }
                                }
                            }
                        }
                    }

                    // The push is queued only while cdr has a live handle and is not disposed;
                    // otherwise it is dropped.
                    if (cdr.IsHandleCreated && (!cdr.IsDisposed))
                        cdr.BeginInvoke(new Action(pusher.ProcessCardPush));
                }
                catch (Exception ex)
                {
                    // Any failure, network or JSON parsing included, is logged and swallowed, so
                    // no card push is queued.
                    LogHelper.Log("发生异常" + ex.ToString());
                }
            }
        }

        private sealed partial class CardDataPusher
        {
            internal void ProcessCardPush()
            {
                // Pushes only when the server call succeeded and returned a visitor.
                if (success && visitor != null)
                {
                    CustomDataAccess.PushCardData(visitor);
                }
            }
        }

        private sealed class ImageSendState
        {
        }
    }
}
