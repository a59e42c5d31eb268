/*
 * Handles periodic sync ticks and builds short message previews and answer lists for the embedded
 * HTML page. The tick handler pushes the server time to the page through a JavaScript
 * `response(...)` call, then hands any non-empty sync payload to `ProcessDummySynchData`
 * asynchronously. `ToImageString` and `ToAudioString` turn a message type code into a bracketed
 * placeholder label, or into cleaned text for unmapped codes. `LoadAnswers` does its lookup on the
 * calling thread and then uses `Invoke` to marshal showing or hiding the answers onto the form's
 * UI thread. `SynchGroupContactMembers` only removes pending ids from the caller's tracking lists.
 */
using Microsoft.DirectX.DirectSound;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using ThoughtWorks.QRCode.Codec;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Enum;
using WCClient.Code.Models;
using WCClient.Code.UI;
using WCClient.Forms;
using WCClient.Resources;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void dummySynchTimer_NotifyTicksEvent(object sender, SynchDataSuccessEventArgs e)
        {
            try
            {
                // A null payload exits before anything is sent, so the page gets no time update
                // for that tick.
                if (e.data == null) return;
                JObject obj = new JObject();
                // `ServerTicks` is read as `DateTime` ticks and formatted with a 24-hour clock to
                // whole seconds.
                obj.Add("ticks", new DateTime(SynchData.ServerTicks).ToString("yyyy-MM-dd HH:mm:ss"));
                // Unindented serialization gives a single-line object such as {"ticks":"…"} as the
                // argument to the page's `response` function.
                this.ExecuteJavascript("response(" + JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None) + ")");
                // A payload of any other type makes this cast throw, and the catch below only logs
                // it.
                var data = (DummySynchData)e.data;
                if (!data.NoData)
                {
                    // `BeginInvoke` on the delegate returns at once and is never ended, so
                    // exceptions thrown inside `ProcessDummySynchData` are not seen by this catch
                    // block.
                    new Action(() => ProcessDummySynchData(data)).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Debug.Print("dummySynchTimer_NotifyTicksEvent:" + ex.ToString());
            }
        }

        /// <summary>
        /// Maps a message to its preview text; media and special types become fixed labels, and
        /// types 9 and 10 include the item's title.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ToImageString(MessageItem m)
        {
            try
            {
                string c = m.Content;
                // Branches on the numeric value of `m.Type`, so the case numbers must stay in step
                // with that enum's values.
                switch ((int)m.Type)
                {
                    case 1:
                        c = "[图片]";
                        break;
                    case 2:
                        c = "[语音]";
                        break;
                    case 3:
                        c = "[视频]";
                        break;
                    case 4:
                        c = "[文件]";
                        break;
                    case 5:
                        c = "[红包]";
                        break;
                    case 6:
                        c = "[动画表情]";
                        break;
                    case 7:
                        c = "[转账]";
                        break;
                    case 8:
                        c = "[位置]";
                        break;
                    case 9:
                        {
                            // Content for this type is Base64 text holding a serialized object; if
                            // the result is not a `JObject`, `c` keeps the raw content.
                            JObject obj = Serialization.Deserialization(Base64.decode(m.Content)) as JObject;
                            if (obj != null)
                            {
                                // `SubType` 2 marks the item as a file, and any other subtype as a
                                // link; the title is HTML-encoded, so "<" becomes "&lt;".
                                if (m.SubType == 2)
                                    c = String.Format("[文件] {0}", HttpUtility.HtmlEncode((string)obj["title"]));
                                else
                                    c = String.Format("[链接] {0}", HttpUtility.HtmlEncode((string)obj["title"]));
                            }
                            break;
                        }
                    case 10:
                        {
                            JObject obj = Serialization.Deserialization(Base64.decode(m.Content)) as JObject;
                            if (obj != null)
                            {
                                c = String.Format("[小程序] {0}", HttpUtility.HtmlEncode((string)obj["title"]));
                            }
                            break;
                        }
                    case 11:
                        c = "[名片]";
                        break;
                    case 13:
                        c = "[红包封面]";
                        break;
                    case 14:
                        // Type 14 deliberately yields an empty preview rather than a label.
                        c = string.Empty;
                        break;
                    case 15:
                        c = "[动画表情]";
                        break;
                    case 16:
                        c = "[链接]";
                        break;
                    case 17:
                        c = "[链接]";
                        break;
                    default:
                        // Unmapped types, including 12, drop newlines and trim, so "hi\n there "
                        // becomes "hi there"; null content throws here and ends in the catch.
                        c = m.Content.Replace("\n", string.Empty);
                        c = c.Trim();
                        break;
                }
                return c;
            }
            catch (Exception ex)
            {
                Debug.Print("ToImageString错误:" + ex.ToString());
                // Any failure, such as bad Base64 or null content, gives an empty preview instead
                // of propagating.
                return string.Empty;
            }
        }

        /// <summary>
        /// Same label mapping as `ToImageString`, but on a raw string and code; it has no cases for
        /// 9 or 10, so those return cleaned raw text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ToAudioString(string content, int type)
        {
            try
            {
                switch (type)
                {
                    case 1:
                        content = "[图片]";
                        break;
                    case 2:
                        content = "[语音]";
                        break;
                    case 3:
                        content = "[视频]";
                        break;
                    case 4:
                        content = "[文件]";
                        break;
                    case 5:
                        content = "[红包]";
                        break;
                    case 6:
                        content = "[动画表情]";
                        break;
                    case 7:
                        content = "[转账]";
                        break;
                    case 8:
                        content = "[位置]";
                        break;
                    case 11:
                        content = "[名片]";
                        break;
                    case 13:
                        content = "[红包封面]";
                        break;
                    case 14:
                        content = string.Empty;
                        break;
                    case 15:
                        content = "[动画表情]";
                        break;
                    case 16:
                        content = "[链接]";
                        break;
                    case 17:
                        content = "[链接]";
                        break;
                    default:
                        // A null `content` throws here and is turned into an empty string by the
                        // catch.
                        content = content.Replace("\n", string.Empty);
                        content = content.Trim();
                        break;
                }
                return content;
            }
            catch (Exception ex) 
            {
                Debug.Print("ToImageString错误:" + ex.ToString());
                return string.Empty;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadAnswers(string question)
        {
            try
            {
                // Null or empty questions skip the lookup, and the current answer panel is left
                // unchanged.
                if (string.IsNullOrEmpty(question)) return;
                JObject jdata = new JObject();
                List<QuestionAnswerItem> answers = new KnowledgeData().GetAnswers(question);
                // No matches hides the panel; `Invoke` blocks until the UI thread has run the
                // call.
                if (answers == null || answers.Count == 0)
                {
                    this.Invoke(new Action(HideAnswers));
                    return;
                }
                // The list is wrapped under an "answers" key, for example {"answers":[…]}, before
                // `ShowAnswers` receives it.
                jdata.Add("answers", JToken.FromObject(answers));
                this.Invoke(new Action(() => ShowAnswers(jdata)));
            }
            catch (Exception ex)
            {
                Debug.Print("LoadAnswers错误:" + ex.ToString());
            }
        }

        /// <summary>
        /// Removes each pending id from the success, failed and required lists, modifying them in
        /// place; any list passed as null is skipped, and the pending list itself is not changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SynchGroupContactMembers(System.Collections.Generic.List<String> pending_synch_group_contact_ids, System.Collections.Generic.List<String> success_synch_ids = null, System.Collections.Generic.List<String> failed_synch_ids = null, System.Collections.Generic.List<String> require_synch_ids = null)
        {
            // A null or empty pending list leaves every tracking list untouched.
            if (pending_synch_group_contact_ids == null || pending_synch_group_contact_ids.Count == 0) return;
            foreach (var id in pending_synch_group_contact_ids)
            {
                // `Remove` drops only the first match, so an id listed twice in a tracking list
                // keeps one copy unless it is also pending twice.
                if (success_synch_ids != null && success_synch_ids.Contains(id)) success_synch_ids.Remove(id);
                if (failed_synch_ids != null && failed_synch_ids.Contains(id)) failed_synch_ids.Remove(id);
                if (require_synch_ids != null && require_synch_ids.Contains(id)) require_synch_ids.Remove(id);
            }
        }
    }
}
