/*
 * Sends one field edit for a contact to the server, then refreshes that contact's card on the
 * form's thread. MarkTask builds the request from its public fields, parses the reply, caches the
 * returned visitor and may rename the contact's remark through its chat service. A CardPushState
 * object carries the result to pushcard, which BeginInvoke runs on the form's thread.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// doMark reads every public field below, so the caller must assign them before calling it.
        /// </summary>
        private sealed class MarkTask
        {
            internal void doMark()
            {
                try
                {
                    CardPushState state = new CardPushState();
                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("wxid", wx.Seq.ToString());
                    param.Add("owner", wx.Owner);
                    param.Add("column", column);
                    // Only value is URL-encoded here; the raw value is still used in the remark
                    // comparison further down.
                    param.Add("value", HttpUtility.UrlEncode(value));
                    param.Add("province", wx.Province);
                    param.Add("city", wx.City);
                    param.Add("nickname", wx.NickName);
                    param.Add("sex", wx.Sex);
                    // Joins owner and sequence number with a comma, e.g. owner "a" and Seq 5 give
                    // "a,5".
                    param.Add("p", wx.Owner + "," + wx.Seq);
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        param.Add("tagact", tagact);
                        param.Add("tagid", tagid.ToString());
                    }
                    param.Add("nextaction", "editvisitor");
                    // The current tick count makes each request URL distinct.
                    string url = $"{Config.ServerURL}/UserHandler.aspx?AccountID={Config.AccountID}&_={DateTime.Now.Ticks}";
                    string text = RequestCommon.HttpGetData(url, "UTF-8", param);
                    // An empty reply skips parsing, but pushcard is still scheduled and does
                    // nothing because success stays false.
                    if (string.Compare("", text) != 0)
                    {
                        JObject jsonData = JsonConvert.DeserializeObject(text) as JObject;
                        if (!CheckData.Check_Bool(jsonData["success"]))
                        {
                            state.success = true;
                            state.visitor = JsonConvert.DeserializeObject<CustomItem>(jsonData["data"]["visitor"].ToString());
                            if (state.visitor != null)
                            {
                                CRMCacheManager.AddCacheModel<CustomItem>(state.visitor);
                                // The remark is pushed to the chat service only when this edit
                                // targets remarkName with a non-empty value that differs from the
                                // current remark.
                                if (!string.IsNullOrEmpty(value) && string.Compare(column, "remarkName") == 0 && string.Compare(wx.RemarkName, value) != 0)
                                {
                                    ChatService service = (ChatService)GlobalService.GetService(wx.Owner);
                                    if (service != null && service.WxEditRemark(wx.UserName, value))
                                    {
                                        // The local remark changes only after WxEditRemark reports
                                        // success, so a failed call keeps the old name.
                                        wx.RemarkName = value;
                                    }
                                }
                            }
                        }
                    }
                    // BeginInvoke needs a live window handle, so a closed or not-yet-shown form
                    // skips the card refresh.
                    if (form.IsHandleCreated && !form.IsDisposed)
                    {
                        form.BeginInvoke(new Action(state.pushcard));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, and no card refresh is scheduled in
                    // that case.
                    LogHelper.Log("doMark发生异常：" + ex.ToString());
                }
            }

            public WXUser wx;

            public string value;

            public string column;

            public string tagact;

            public int tagid;

            public frmMain form;
        }

        /// <summary>
        /// Holds the server result built by doMark so pushcard can run it on the form's thread.
        /// </summary>
        private sealed class CardPushState
        {
            internal void pushcard()
            {
                if (success && visitor != null)
                {
                    CustomDataAccess.PushCardData(visitor);
                }
            }

            public bool success;

            public CustomItem visitor;
        }
    }
}
