/*
 * Handles the end of a data sync, turns chat message records into display text by their numeric
 * type, looks up related questions from knowledge data, and prunes contact warning lists. After a
 * sync, the page's knowledge statistics are refreshed with the server date, and any non-empty data
 * is then passed to HandleSynchData on a thread-pool thread. Related-question lookups switch back
 * to the UI thread with Invoke before running script in the browser. Both
 * TranslateMessageItemMessage overloads map the same codes to the same MessageTexts, but only the
 * MessageItem overload decodes types 9 and 10 from HTML-escaped JSON. Failures are logged to the
 * log box rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.Util;
using WCClient.Code;
using WCClient.Code.Http;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.Models.API;
using WCClient.Resources;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private void BtnSynch1Completed_OnClick(object sender, SynchDataSuccessEventArgs e)
        {
            try
            {
                // Null data returns before the page refresh, so the statistics are not updated for
                // it.
                if (e.data == null)
                    return;

                JObject jd = new JObject();
                // ServerTicks is read as DateTime ticks and only the date part is kept, e.g.
                // "2020-01-31" style text.
                jd.Add(KEYS.TICKS, new DateTime(SynchData.ServerTicks).ToString("yyyy-MM-dd"));
                // The compact JSON object is pasted in as the single argument of the named
                // JavaScript function.
                this.ExecuteJavascript(KEYS.JS_REFRESH_KNOWLEDGE_STATISTICS_FUNC + "(" + Newtonsoft.Json.JsonConvert.SerializeObject(jd, Newtonsoft.Json.Formatting.None) + ")");

                // A payload of another type throws InvalidCastException here, which the catch
                // below logs.
                var data = (WCClient.Code.Models.DummySynchData)e.data;
                // The statistics refresh above has already run even when the sync reports no data.
                if (data.NoData)
                    return;

                // Delegate BeginInvoke with no callback is fire-and-forget; EndInvoke is never
                // called, so exceptions inside HandleSynchData do not reach this catch.
                new Action(() => this.HandleSynchData(data)).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                CefTools.ChromeTools.AddLogToLogBox("同步数据期间发生异常！请注意联系开发人员。\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Codes not listed below, such as 12, fall through to the else branch, which keeps the raw
        /// text and only replaces marker strings.
        /// </summary>
        private string TranslateMessageItemMessage(Code.Models.MessageItem message)
        {
            try
            {
                string m = message.Message;
                if (message.MessageType == 1)
                {
                    m = MessageTexts.Verify;
                }
                else if (message.MessageType == 2)
                {
                    m = MessageTexts.VoiceReceived;
                }
                else if (message.MessageType == 4)
                {
                    m = MessageTexts.VoiceSent;
                }
                else if (message.MessageType == 5)
                {
                    m = MessageTexts.ShareReceived;
                }
                else if (message.MessageType == 3)
                {
                    m = MessageTexts.ShareSent;
                }
                else if (message.MessageType == 6)
                {
                    m = MessageTexts.NotSupported;
                }
                else if (message.MessageType == 7)
                {
                    m = MessageTexts.Card;
                }
                else if (message.MessageType == 8)
                {
                    m = MessageTexts.Video;
                }
                else if (message.MessageType == 11)
                {
                    m = MessageTexts.Menu;
                }
                else if (message.MessageType == 13)
                {
                    m = MessageTexts.Emoji;
                }
                else if (message.MessageType == 9)
                {
                    // The stored text is HTML-decoded before parsing; if the result is not a
                    // JObject, m keeps the raw Message.
                    Newtonsoft.Json.Linq.JObject jMsgData = JObjectHelper.Parse(HttpUtility.HtmlDecode(message.Message)) as Newtonsoft.Json.Linq.JObject;
                    if (jMsgData != null)
                    {
                        // Direction 2 gets one envelope icon and every other direction the other;
                        // the value under SHOUQUANXUANZE is URL-decoded for both.
                        if (message.MessageDirection == 2)
                        {
                            m = "📩  " + HttpUtility.UrlDecode((string)jMsgData[KEYS.BODY.SHOUQUANXUANZE]);
                        }
                        else
                        {
                            m = "📫  " + HttpUtility.UrlDecode((string)jMsgData[KEYS.BODY.SHOUQUANXUANZE]);
                        }
                    }
                }
                else if (message.MessageType == 10)
                {
                    Newtonsoft.Json.Linq.JObject jMsgData = JObjectHelper.Parse(HttpUtility.HtmlDecode(message.Message)) as Newtonsoft.Json.Linq.JObject;
                    if (jMsgData != null)
                    {
                        // Unlike type 9, this value is shown without URL-decoding.
                        m = "📍 " + (string)jMsgData[KEYS.BODY.SHOUQUANXUANZE];
                    }
                }
                else if (message.MessageType == 14)
                {
                    m = MessageTexts.Live;
                }
                else if (message.MessageType == 15)
                {
                    m = MessageTexts.NotSupported;
                }
                else if (message.MessageType == 16)
                {
                    m = MessageTexts.ViewOnPhone;
                }
                else if (message.MessageType == 17)
                {
                    m = MessageTexts.ViewOnPhone;
                }
                else
                {
                    // A null Message throws here, so the catch returns an empty string.
                    m = message.Message.Replace("###CODESPLIT###", MessageTexts.Live);
                    m = m.Replace(KEYS.MESSAGE_SPLIT, MessageTexts.Verify);
                    m = m.Trim();
                }

                return m;
            }
            catch (Exception ex)
            {
                CefTools.ChromeTools.AddLogToLogBox("获取消息文本期间发生异常！\r\n" + ex.ToString());
                // Any failure yields an empty string, never null, so callers can concatenate the
                // result directly.
                return string.Empty;
            }
        }

        /// <summary>
        /// Codes 9 and 10 have no case in this overload and go to default, so their JSON text is
        /// shown with only the markers replaced.
        /// </summary>
        private string TranslateMessageItemMessage(string message, int messagetype)
        {
            try
            {
                switch (messagetype)
                {
                    case 1:
                        message = MessageTexts.Verify;
                        break;
                    case 2:
                        message = MessageTexts.VoiceReceived;
                        break;
                    case 4:
                        message = MessageTexts.VoiceSent;
                        break;
                    case 5:
                        message = MessageTexts.ShareReceived;
                        break;
                    case 3:
                        message = MessageTexts.ShareSent;
                        break;
                    case 6:
                        message = MessageTexts.NotSupported;
                        break;
                    case 7:
                        message = MessageTexts.Card;
                        break;
                    case 8:
                        message = MessageTexts.Video;
                        break;
                    case 11:
                        message = MessageTexts.Menu;
                        break;
                    case 13:
                        message = MessageTexts.Emoji;
                        break;
                    case 14:
                        message = MessageTexts.Live;
                        break;
                    case 15:
                        message = MessageTexts.NotSupported;
                        break;
                    case 16:
                        message = MessageTexts.ViewOnPhone;
                        break;
                    case 17:
                        message = MessageTexts.ViewOnPhone;
                        break;
                    default:
                        message = message.Replace("###CODESPLIT###", MessageTexts.Live);
                        message = message.Replace(KEYS.MESSAGE_SPLIT, MessageTexts.Verify);
                        // Trimming after the replacements removes spaces left at either end by the
                        // substituted texts.
                        message = message.Trim();
                        break;
                }

                return message;
            }
            catch (Exception ex)
            {
                // As in the other overload, a null message fails in default and yields an empty
                // string.
                CefTools.ChromeTools.AddLogToLogBox("获取消息文本期间发生异常！\r\n" + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Callable from any thread; both UI updates are marshalled with Invoke, which blocks until
        /// the UI thread runs them.
        /// </summary>
        private void GetRelatedQuestion(string questionText)
        {
            try
            {
                // Null or empty text returns without clearing the previous association result.
                if (string.IsNullOrEmpty(questionText))
                    return;

                JObject jData = new JObject();
                // A new KnowledgeData is created for each lookup.
                List<WCClient.Code.Models.QuestionAnswerItem> items = new WCClient.Code.Data.KnowledgeData().GetAnswers(questionText);
                if (items == null || items.Count == 0)
                {
                    // No matches clears the displayed association result instead of leaving stale
                    // answers.
                    this.Invoke(new Action(ClearAssociationResult));
                    return;
                }

                // The matched items are serialized as a JSON array under the ANSWER key.
                jData.Add(KEYS.ANSWER, JArray.FromObject(items));
                this.Invoke(new Action(() =>
                {
                    // The whole object goes to the page as one compact JSON string argument.
                    this.ChromeMain.Browser.ExecuteScriptAsync(KEYS.JS_PREPARE_DISPLAY_ASSOCIATION_RESULT_FUNC, jData.ToString(Newtonsoft.Json.Formatting.None));
                }));
            }
            catch (Exception ex)
            {
                CefTools.ChromeTools.AddLogToLogBox("获取相关问题期间发生异常！" + ex.ToString());
            }
        }

        /// <summary>
        /// Edits the given lists in place; any list passed as null is skipped.
        /// </summary>
        private void RemoveManageResult(List<string> userNames, List<string> contactsWarningRepeat = null, List<string> contactsWarningDeleted = null, List<string> contactsWarningOther = null)
        {
            if (userNames == null || userNames.Count == 0)
                return;

            foreach (string s in userNames)
            {
                // Remove drops only the first match, so a duplicated name stays once: list [a, a]
                // with userNames [a] ends as [a].
                if (contactsWarningRepeat != null && contactsWarningRepeat.Contains(s))
                    contactsWarningRepeat.Remove(s);

                if (contactsWarningDeleted != null && contactsWarningDeleted.Contains(s))
                    contactsWarningDeleted.Remove(s);

                if (contactsWarningOther != null && contactsWarningOther.Contains(s))
                    contactsWarningOther.Remove(s);
            }
        }
    }
}
