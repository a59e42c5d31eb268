/*
 * Connects a Chromium-hosted leave-message page to the desktop client. The constructor exposes
 * named functions to JavaScript. Each handler reads the first call argument, usually a JSON
 * object, and then either opens a browser or picture viewer directly or hands the data to a helper
 * object that runs in the background through delegate BeginInvoke. A dictionary keyed by message
 * id caches message items so that later calls, such as the detail request, can find the item they
 * refer to. A request whose id was never cached is dropped. Most handlers log exceptions instead
 * of passing them back to the page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using WCClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects {
    public partial class JsLeaveMessageObject : JSObject {

        /// <summary>
        /// Cache of message items by id; it stays null until CacheMessageItems first runs, and
        /// lookups treat null as an empty cache.
        /// </summary>
        private Dictionary<Int64, LeaveMessageItem> messageItems = null;
        private Int32 pageSize = 20;
        private DateTime StartTime = DateTime.MinValue;
        private DateTime EndTime = DateTime.MinValue;
        private Int32 pageIndex = 0;

        /// <summary>
        /// Returns null when the id is not positive, the cache does not exist yet or the id is
        /// absent, so callers must check for null.
        /// </summary>
        private LeaveMessageItem GetMessageItem(Int64 msgid) {
            LeaveMessageItem item = null;

            if (msgid <= 0 || messageItems == null)
                return item;

            Boolean exist = messageItems.ContainsKey(msgid);
            if (exist)
                item = messageItems[msgid];

            return item;
        }

        /// <summary>
        /// Upserts each item by its id, so a later item with the same id replaces an earlier one
        /// rather than making Dictionary.Add throw; a null list leaves the cache unchanged.
        /// </summary>
        private void CacheMessageItems(List<LeaveMessageItem> oldMsgList) {
            if (oldMsgList == null) return;
            if (messageItems == null) messageItems = new Dictionary<Int64, LeaveMessageItem>();

            foreach (LeaveMessageItem item in oldMsgList) {
                if (messageItems.ContainsKey(item.id)) {
                    messageItems[item.id] = item;
                } else {
                    messageItems.Add(item.id, item);
                }
            }
        }

        /// <summary>
        /// Passes a cached item and the tag id to SetMessageStatus; ids that are not positive or
        /// not cached are ignored silently.
        /// </summary>
        private void TagMessageItem(Int64 msgid, Int32 tagid) {
            if (msgid <= 0 || messageItems == null)
                return;

            Boolean exist = messageItems.ContainsKey(msgid);
            if (!exist)
                return;

            SetMessageStatus(messageItems[msgid], tagid);
        }

        /// <summary>
        /// Keeps the owning form and registers each JavaScript-callable function, whose name comes
        /// from LookupString, with its handler; the page can call only functions registered here.
        /// </summary>
        internal JsLeaveMessageObject(frmLeaveMessage frm) {
            this.frm = frm;
            this.AddFunction(LookupString(13656)).Execute += OpenDevTools;
            this.AddFunction(LookupString(125076)).Execute += HandleDateRangeSearch;
            this.AddFunction(LookupString(117826)).Execute += HandleMessageUpdate;
            this.AddFunction(LookupString(147010)).Execute += HandleMessageDetail;
            this.AddFunction(LookupString(147032)).Execute += HandleLeaveMessage;
            this.AddFunction(LookupString(117850)).Execute += HandleGetMessageDetail;
            this.AddFunction(LookupString(50236)).Execute += HandleOpenUrl;
            this.AddFunction(LookupString(50262)).Execute += HandleLogMessage;
            this.AddFunction(LookupString(117972)).Execute += HandleSubmitMessage;
            this.AddFunction(LookupString(31192)).Execute += HandleSaveMessage;
            this.AddFunction(LookupString(147050)).Execute += HandlePageRequest;
            this.AddFunction(LookupString(147078)).Execute += HandleLoadMessages;
            this.AddFunction(LookupString(147100)).Execute += HandleRefresh;
        }

        /// <summary>
        /// Starts downloading a message file in the background from the JSON the page passes; the
        /// handler returns before the download finishes.
        /// </summary>
        private void HandleLoadMessages(object sender, CfrV8HandlerExecuteEventArgs e) {
            LeaveMessageContext context;
            try {
                // When Arguments is null the null-conditional yields null, and null > 0 is false,
                // so a call without arguments does nothing.
                if (e.Arguments?.Length > 0) {
                    context = new LeaveMessageContext();
                    context.Owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // Deserializing the text "null" gives a null JObject, which stops the handler
                    // here.
                    if (context.data == null)
                        return;
                    // BeginInvoke runs the delegate on a thread pool thread, so exceptions raised
                    // inside DownloadMessageFile are not caught by this try block.
                    new Action(context.DownloadMessageFile).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                LogMessage(String.Concat(LookupString(147128), ex.ToString()));
            }
        }

        /// <summary>
        /// Follows the same pattern as loading, with MessageSaver.Run doing the work in the
        /// background.
        /// </summary>
        private void HandleSaveMessage(object sender, CfrV8HandlerExecuteEventArgs e) {
            MessageSaver saver;
            try {
                if (e.Arguments?.Length > 0) {
                    saver = new MessageSaver();
                    saver.Owner = this;
                    saver.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (saver.data == null)
                        return;
                    new Action(saver.Run).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                LogMessage(String.Concat(LookupString(147194), ex.ToString()));
            }
        }

        /// <summary>
        /// Opens a browser for a URL taken from the JSON argument; a URL that starts with neither
        /// of the two prefixes is treated as relative and expanded first.
        /// </summary>
        private void HandleSubmitMessage(object sender, CfrV8HandlerExecuteEventArgs e) {
            JObject data;
            String url, param;

            if (!(e.Arguments?.Length > 0))
                return;

            data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            if (data == null)
                return;

            url = (String)data[LookupString(50440)];
            param = (String)data[LookupString(158)];
            Int32 channel = (Int32)data[LookupString(14878)];

            try {
                if (!url.StartsWith(LookupString(24854), StringComparison.OrdinalIgnoreCase)
                    && !url.StartsWith(LookupString(9738), StringComparison.OrdinalIgnoreCase)) {
                    // The expanded URL is the download base followed by the relative path, the
                    // param value, Config.AccountID, Config.SID and Config.OperatorID, each
                    // preceded by its own separator string.
                    url = String.Concat(new Object[] {
                        GetDownloadUrl(), LookupString(24874), url,
                        LookupString(24928), param,
                        LookupString(24940), Config.AccountID,
                        LookupString(24966), Config.SID,
                        LookupString(16674), Config.OperatorID
                    });
                }
                OpenBrowser(url);
            } catch (Exception ex) {
                LogMessage(String.Concat(LookupString(147260), ex.ToString()));
            }
        }

        /// <summary>
        /// URL-decodes the first argument and shows it in the viewer returned by GetPictureViewer.
        /// </summary>
        private void HandleLogMessage(object sender, CfrV8HandlerExecuteEventArgs e) {
            String url;
            try {
                if (e.Arguments?.Length > 0) {
                    url = HttpUtility.UrlDecode(e.Arguments[0].ToString());
                    ShowPicture2(GetPictureViewer(), url);
                }
            } catch (Exception ex) {
                LogMessage(String.Concat(LookupString(147324), ex.ToString()));
            }
        }

        /// <summary>
        /// Decodes first, then opens the result only when it is an absolute http or https URL;
        /// anything else is ignored without a log entry.
        /// </summary>
        private void HandleOpenUrl(object sender, CfrV8HandlerExecuteEventArgs e) {
            String url;
            try {
                if (e.Arguments?.Length > 0) {
                    url = HttpUtility.UrlDecode(e.Arguments[0].ToString());
                    if (IsWebUrl(url))
                        OpenBrowser(url);
                }
            } catch (Exception ex) {
                LogMessage(String.Concat(LookupString(147394), ex.ToString()));
            }
        }

        private static Boolean IsWebUrl(String url) {
            Uri uri;
            if (String.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
        }

        /// <summary>
        /// Builds a LeaveMessageWorker from the JSON argument and runs its SubmitLeaveMessage in
        /// the background, but only for a message id that is already cached.
        /// </summary>
        private void HandleGetMessageDetail(object sender, CfrV8HandlerExecuteEventArgs e) {
            LeaveMessageWorker worker;
            Int32 channel;
            try {
                if (e.Arguments?.Length > 0) {
                    worker = new LeaveMessageWorker();
                    worker.Owner = this;
                    worker.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (worker.data == null)
                        return;

                    Int64 id = (Int64)worker.data[LookupString(7618)];
                    channel = (Int32)worker.data[LookupString(14878)];
                    worker.visitorid = (String)worker.data[LookupString(7552)];
                    worker.visitorname = (String)worker.data[LookupString(147464)];
                    worker.msgid = (Int64)worker.data[LookupString(95594)];
                    // An uncached msgid ends the call here with nothing logged, so the item must
                    // have gone through CacheMessageItems first.
                    worker.messageitem = this.GetMessageItem(worker.msgid);
                    if (worker.messageitem == null)
                        return;

                    worker.customid = worker.visitorid;
                    // Translates the page's channel number to the worker's numbering; for example
                    // 4 becomes 2, 6 becomes 5 and 7 becomes 6, while any unlisted value, such as
                    // 1 or 8, becomes 0.
                    switch (channel) {
                        case 3: worker.channel = 1; break;
                        case 4: worker.channel = 2; break;
                        case 5: worker.channel = 3; break;
                        case 6: worker.channel = 5; break;
                        case 7: worker.channel = 6; break;
                        default: worker.channel = 0; break;
                    }
                    worker.column = (String)worker.data[LookupString(24682)];
                    // Only the value field is URL-decoded; the column text is used as sent.
                    worker.value = HttpUtility.UrlDecode((String)worker.data[LookupString(24698)]);
                    // The tag fields default to empty and zero and are read only when the first
                    // tag field is present; in that case the second must also be present and
                    // numeric, or the cast throws and the error is logged.
                    worker.tagact = String.Empty;
                    worker.tagid = 0L;
                    if (worker.data[LookupString(24712)] != null) {
                        worker.tagact = (String)worker.data[LookupString(24712)];
                        worker.tagid = (Int64)worker.data[LookupString(24728)];
                    }

                    // The worker runs on a thread pool thread, so failures inside
                    // SubmitLeaveMessage are not caught by this handler.
                    new Action(worker.SubmitLeaveMessage).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                LogMessage(String.Concat(LookupString(147490), ex.ToString()));
            }
        }
    }
}
