/*
 * Pushes text and reply-rule data from the host into the embedded Chromium page by building
 * JavaScript calls. The status and editor helpers put UIText values into setStatusBar or setEditor
 * calls on the main frame. ReplyRulePageTask reads paging values from its data object, cuts the
 * owner's replyRuleList into one page and hands it to ReplyRuleDisplay. ReplyRuleDisplay's Show
 * runs on the form's UI thread through BeginInvoke and passes that page to loadReplyRules in the
 * replyFrame frame.
 */
#pragma warning disable
#pragma warning disable CA1050

using System;
using System.Collections.Generic;
using System.Linq;
using Chromium.WebBrowser;
using System.Windows.Forms;
using WCClient.Code.WebExHelper;
using WCClient.Code.WX;
using WCClient.Code.Common;
using WCClient.Resources;
using WCClient.Code.Db.Dao;
using WCClient.Code.Db.Models;
using WCClient.WCTime;
using WCClient.Code.Models;
using WCClient.Code.Network;
using WCClient.Code.Network.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Helper;
using System.Web;
using Chromium.Remote.Event;
using Chromium;

namespace WCClient.Code.JSObjects
{
    public partial class JsWXKFObject : JSObject
    {
        private void ShowStatus()
        {
            // The text is joined in as it is, so UIText must already hold a valid JavaScript
            // expression, such as a quoted string.
            this.form.Chromium.ExecuteJavascript("setStatusBar(" + UIText.StatusText + ")");
        }
        private void ShowStatusFormatted()
        {
            this.form.Chromium.ExecuteJavascript("setStatusBar(" + string.Format(UIText.StatusFormat, "1") + ")");
        }
        private void ShowCommonStatusA()
        {
            this.form.Chromium.ExecuteJavascript("setStatusBar(" + UIText.CommonStatusText + ")");
        }
        private void ShowCommonStatusB()
        {
            this.form.Chromium.ExecuteJavascript("setStatusBar(" + UIText.CommonStatusText + ")");
        }
        private void ShowCommonStatusC()
        {
            this.form.Chromium.ExecuteJavascript("setStatusBar(" + UIText.CommonStatusText + ")");
        }
        private void ShowEditorText()
        {
            this.form.Chromium.ExecuteJavascript("setEditor(" + UIText.EditorText + ")");
            // After the editor is filled, the progress indicator inside replyFrame is stopped.
            this.form.Chromium.Browser.GetFrame("replyFrame").ExecuteJavaScript("DOMNProgressStop();");
        }

        private sealed class ReplyRulePageTask
        {
            public JObject data;
            public JsWXKFObject owner;

            internal void Run()
            {
                try
                {
                    // Pages are numbered from 1, since the skip count below is (page - 1) *
                    // pageSize.
                    int page = CheckData.Check_Int(this.data["replypage"]);
                    int pageSize = CheckData.Check_Int(this.data["replynum"]);
                    if (this.owner.replyRuleList == null || this.owner.replyRuleList.Count <= 0)
                    {
                        // With no rules loaded, the page gets no call and keeps what it last
                        // showed.
                        return;
                    }
                    ReplyRuleDisplay display = new ReplyRuleDisplay();
                    display.task = this;
                    int total = this.owner.replyRuleList.Count;
                    display.replyobj = new JObject();
                    // For example, 23 rules at 10 per page give Ceiling(2.3) = 3 pages, and page 3
                    // skips 20 and takes the last 3.
                    int pageCount = (int)Math.Ceiling((double)total / (double)pageSize);
                    IEnumerable<WXKFReplyRuleItem> items = this.owner.replyRuleList.Skip((page - 1) * pageSize).Take(pageSize);
                    display.replyobj.Add("list", JToken.FromObject(items));
                    display.replyobj.Add("page", page);
                    display.replyobj.Add("pagesize", pageSize);
                    display.replyobj.Add("pages", pageCount);
                    display.replyobj.Add("Count", total);
                    // BeginInvoke needs a live window handle, so the display is queued only while
                    // the form exists and is not disposed.
                    if (this.owner.form.IsHandleCreated && !this.owner.form.IsDisposed)
                    {
                        this.owner.form.BeginInvoke(new Action(display.Show));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure here is only logged, and nothing is sent to the page.
                    LogHelper.Log("ReplyRuleFromServer" + ex.ToString());
                }
            }
        }

        private sealed class ReplyRuleDisplay
        {
            public JObject replyobj;
            public ReplyRulePageTask task;

            internal void Show()
            {
                // The JObject turns into JSON text here, which the page reads as an object literal
                // argument.
                this.task.owner.form.Chromium.Browser.GetFrame("replyFrame").ExecuteJavaScript("loadReplyRules(" + this.replyobj + ");");
            }
        }

        private sealed partial class RequestState
        {
            public JObject data;
            public JsWXKFObject owner;
        }
    }
}

#pragma warning restore
#pragma warning restore CA1050
