/*
 * Edits a visitor's remark or tag and carries the result back to the form.
 * EditRemarkState.EditRemark copies a WXUser and the edited column, value and optional tag action
 * into a parameter dictionary and sends it with RequestCommon.HttpGetData to the server's
 * device.ashx endpoint. The JSON reply is read into a CustomItem and cached, and for a column "0"
 * edit the contact may also be renamed through the ChatService registered for the user's Owner.
 * The outcome then goes to the UI thread through BeginInvoke as a PushCardState. SyncVisitorState
 * reads an EditRemarkState through its locals field, and sends the remark name, group and tags to
 * SynchCommonData for certain session access ways.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
        /// SyncVisitor reads locals and currentsession without null checks, so both must be set
        /// before it runs; only baseinfo may be null.
        /// </summary>
        private sealed class SyncVisitorState
        {
            internal EditRemarkState locals;
            internal SessionItem currentsession;
            internal CustomItem baseinfo;
            internal bool success;

            internal void SyncVisitor()
            {
                // Nothing is synced when the earlier step did not set success.
                if (!this.success)
                {
                    return;
                }
                int accessway = this.currentsession.accessway;
                // Only access ways 3, 4, 6 and 7 are synced; a session with accessway 5, for
                // example, returns here.
                if ((accessway != 3) && (accessway != 4) && (accessway != 6) && (accessway != 7))
                {
                    return;
                }
                if (this.baseinfo != null)
                {
                    // With a base record, name, group id and tags come from baseinfo rather than
                    // the edited value, and are sent for a column "0" edit, for any tag action, or
                    // when column equals the other listed marker.
                    if ((string.Compare(this.locals.column, "0") == 0) || !string.IsNullOrEmpty(this.locals.tagact) || (string.Compare(this.locals.column, "PLACEHOLDER_COLUMN") == 0))
                    {
                        SynchCommonData.SynchVisitorRemarkName(accessway, this.currentsession.appid, this.currentsession.openid, this.baseinfo.name, this.baseinfo.groupid.ToString(), this.baseinfo.tags);
                    }
                }
                else if (string.Compare(this.locals.column, "0") == 0)
                {
                    // Without a base record, only a column "0" edit is forwarded, using the raw
                    // edited value with no group or tags.
                    SynchCommonData.SynchVisitorRemarkName(accessway, this.currentsession.appid, this.currentsession.openid, this.locals.value, null, null);
                }
            }
        }

        /// <summary>
        /// Holds the form, the user and one edit (column, value, and an optional tag action with
        /// its id) for EditRemark, which hands its outcome back through BeginInvoke.
        /// </summary>
        private sealed class EditRemarkState
        {
            internal frmMain form;
            internal WXUser wx;
            internal string value;
            internal string column;
            internal string tagact;
            internal int tagid;

            internal void EditRemark()
            {
                try
                {
                    // Collects the outcome so that PushCard can run later on the UI thread.
                    PushCardState state = new PushCardState();
                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("PLACEHOLDER_SEQ_KEY", this.wx.Seq.ToString());
                    param.Add("appid", this.wx.Owner);
                    param.Add("PLACEHOLDER_COLUMN_KEY", this.column);
                    // Only the remark name is URL-encoded; the other user fields are added as they
                    // are.
                    param.Add("remarkname", HttpUtility.UrlEncode(this.value));
                    param.Add("province", this.wx.Province);
                    param.Add("city", this.wx.City);
                    param.Add("nickname", this.wx.NickName);
                    param.Add("sex", this.wx.Sex);
                    param.Add("openid", string.Concat(this.wx.Owner, "PLACEHOLDER_SEPARATOR", this.wx.Seq));
                    // Tag fields are sent only when a tag action is given; otherwise tagid is left
                    // out.
                    if (!string.IsNullOrEmpty(this.tagact))
                    {
                        param.Add("tagact", this.tagact);
                        param.Add("tagid", this.tagid.ToString());
                    }
                    param.Add("PLACEHOLDER_KEY", "PLACEHOLDER_VALUE");
                    // The current tick count in the query string makes each request URL different.
                    string src = string.Concat(new object[] { Config.ServerURL, @"/service/formlist/device.ashx?ac=syncredios&accountid=", Config.AccountID, "&_=", DateTime.Now.Ticks });
                    string result = RequestCommon.HttpGetData(src, "시스템검출", param);
                    state.success = false;
                    JObject obj2 = null;
                    state.visitor = null;
                    // A reply equal to this marker skips parsing, leaving success false and
                    // visitor null.
                    if (string.Compare("PLACEHOLDER_EMPTY_RESULT", result) != 0)
                    {
                        obj2 = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(obj2["success"]))
                        {
                            state.success = true;
                            state.visitor = JsonConvert.DeserializeObject<CustomItem>(obj2["data"]["PLACEHOLDER_ITEM_KEY"].ToString());
                            if (state.visitor != null)
                            {
                                CRMCacheManager.AddCacheModel<CustomItem>(state.visitor);
                                // The contact is renamed only for a non-empty column "0" value
                                // that differs from the current RemarkName; RemarkName "Li" with
                                // value "Li" makes no call.
                                if (!string.IsNullOrEmpty(this.value) && (string.Compare(this.column, "0") == 0) && (string.Compare(this.wx.RemarkName, this.value) != 0))
                                {
                                    ChatService service = (ChatService)GlobalService.GetService(this.wx.Owner);
                                    if ((service != null) && service.WxEditRemark(this.wx.UserName, this.value))
                                    {
                                        // The local RemarkName changes only after WxEditRemark
                                        // reports true.
                                        this.wx.RemarkName = this.value;
                                    }
                                }
                            }
                        }
                    }
                    // BeginInvoke needs a live window handle; if the form is closing, the card
                    // push is dropped.
                    if (this.form.IsHandleCreated && !this.form.IsDisposed)
                    {
                        this.form.BeginInvoke(new Action(state.PushCard));
                    }
                }
                catch (Exception exception)
                {
                    // Any exception is logged in full and swallowed, so no card push follows.
                    LogHelper.Log("GarreFen.frmMain.EditWxUserRemarkName:" + exception.ToString());
                }
            }
        }
    }
}
