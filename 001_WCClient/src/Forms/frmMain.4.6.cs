/*
 * Turns chat messages into short preview text by message type, pushes a per-id answer list into
 * the hosted HTML page, and raises new-activity notices through the tray balloon, sound files, a
 * popup and window flashing. Each method catches its own exceptions and logs them.
 * DispatchNewMsgTips changes the id lists it is given: ids already reported under an earlier
 * category are removed from the later categories. As a result, the counts and the later sound and
 * popup checks see only what is left.
 */
using System.Windows.Forms;
using Net.HtmlUI;
using Net.HtmlUI.UIPlugin;
using System;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using WCClient.Code.Net;
using WCClient.Code.Common;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Forms.PopForm;
using WCClient.Code.Config;
using System.Collections.Generic;
using WCClient.Code.Models.Business;
using WCClient.Code.WinAPI;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Returns a one-line preview of a message, chosen by MessageType. If anything throws, for
        /// example a null Content in the fallback branch or a missing AssetName key, the error is
        /// logged and an empty string is returned.
        /// </summary>
        private string FindRemarkS(MessageItem m)
        {
            JObject json = null;
            try
            {
                // Starts with the raw Content, so types 9 and 10 keep it unchanged when the
                // HTML-decoded content does not parse into a JObject.
                string res = m.Content;

                if (m.MessageType == 1)
                {
                    res = ChatStrings.MsgType1;
                }
                else if (m.MessageType == 2)
                {
                    res = ChatStrings.MsgType2;
                }
                else if (m.MessageType == 4)
                {
                    res = ChatStrings.MsgType4;
                }
                else if (m.MessageType == 5)
                {
                    res = ChatStrings.MsgType5;
                }
                else if (m.MessageType == 3)
                {
                    res = ChatStrings.MsgType3;
                }
                else if (m.MessageType == 6)
                {
                    res = ChatStrings.MsgType6;
                }
                else if (m.MessageType == 7)
                {
                    res = ChatStrings.MsgType7;
                }
                else if (m.MessageType == 8)
                {
                    res = ChatStrings.MsgType8;
                }
                else if (m.MessageType == 11)
                {
                    res = ChatStrings.MsgType11;
                }
                else if (m.MessageType == 13)
                {
                    res = ChatStrings.MsgType13;
                }
                else if (m.MessageType == 9)
                {
                    // The content is HTML-decoded before parsing because it may arrive
                    // entity-encoded. Only a JSON object is accepted here; arrays or failed parses
                    // leave json null.
                    json = JsonHelper.GetJsonFromStr(HttpUtility.HtmlDecode(m.Content)) as JObject;
                    if (json != null)
                    {
                        // A sender type of 2 gets a literal prefix, and every other sender gets
                        // Constant.AssetPrefix. AssetName is URL-decoded in this branch but not in
                        // the type 10 branch.
                        if (m.GetFromType() == 2)
                            res = "素材库红包：" + HttpUtility.UrlDecode(json["AssetName"].ToString());
                        else
                            res = Constant.AssetPrefix + HttpUtility.UrlDecode(json["AssetName"].ToString());
                    }
                }
                else if (m.MessageType == 10)
                {
                    json = JsonHelper.GetJsonFromStr(HttpUtility.HtmlDecode(m.Content)) as JObject;
                    if (json != null)
                        res = "素材库链接：" + json["AssetName"].ToString();
                }
                else if (m.MessageType == 14)
                {
                    res = ChatStrings.MsgType14;
                }
                else if (m.MessageType == 15)
                {
                    res = ChatStrings.MsgType6;
                }
                else if (m.MessageType == 16)
                {
                    res = ChatStrings.MsgType16;
                }
                else if (m.MessageType == 17)
                {
                    res = ChatStrings.MsgType16;
                }
                else
                {
                    // Any type not listed, such as 0 or 12, falls back to the content. Each
                    // occurrence of Constant.ContentMarker is replaced with the MsgType14 text,
                    // and the result is trimmed.
                    res = m.Content.Replace(Constant.ContentMarker, ChatStrings.MsgType14);
                    res = res.Trim();
                }

                return res;
            }
            catch (Exception ex)
            {
                LogHelper.Log("FindRemarkS获取消息备份出错：" + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Applies the same type-to-text mapping to a plain string, without a MessageItem. Types 9
        /// and 10 have no branch here, so they use the fallback replace-and-trim path on s.
        /// </summary>
        private string ConvertMessageType(string s, int type)
        {
            try
            {
                if (type == 1)
                {
                    s = ChatStrings.MsgType1;
                }
                else if (type == 2)
                {
                    s = ChatStrings.MsgType2;
                }
                else if (type == 4)
                {
                    s = ChatStrings.MsgType4;
                }
                else if (type == 5)
                {
                    s = ChatStrings.MsgType5;
                }
                else if (type == 3)
                {
                    s = ChatStrings.MsgType3;
                }
                else if (type == 6)
                {
                    s = ChatStrings.MsgType6;
                }
                else if (type == 7)
                {
                    s = ChatStrings.MsgType7;
                }
                else if (type == 8)
                {
                    s = ChatStrings.MsgType8;
                }
                else if (type == 11)
                {
                    s = ChatStrings.MsgType11;
                }
                else if (type == 13)
                {
                    s = ChatStrings.MsgType13;
                }
                else if (type == 14)
                {
                    s = ChatStrings.MsgType14;
                }
                else if (type == 15)
                {
                    s = ChatStrings.MsgType6;
                }
                else if (type == 16)
                {
                    s = ChatStrings.MsgType16;
                }
                else if (type == 17)
                {
                    s = ChatStrings.MsgType16;
                }
                else
                {
                    // A null s throws here. The catch logs it and returns an empty string.
                    s = s.Replace(Constant.ContentMarker, ChatStrings.MsgType14);
                    s = s.Trim();
                }

                return s;
            }
            catch (Exception ex)
            {
                LogHelper.Log("ConvertMessageType出错：" + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Looks up the answers stored for the given id and hands them to the page. Both UI updates
        /// go through Invoke, so the page is touched on the form's thread, and the calling thread
        /// waits until that work finishes. An empty or null id does nothing at all, so the page
        /// keeps whatever it already shows.
        /// </summary>
        private void ReloadQA(string curwxId)
        {
            try
            {
                if (string.IsNullOrEmpty(curwxId))
                    return;

                JObject jdata = new JObject();
                List<QuestionAnswerItem> answers = new KnowledgeData().GetAnswers(curwxId);
                if (answers == null || answers.Count == 0)
                {
                    // A null or empty result clears the page's list instead of sending an empty
                    // array.
                    this.Invoke(new Action(ClearQA));
                    return;
                }

                jdata.Add("Answers", JsonHelper.GetObjFromJson(answers));

                // The page function QALoaded_Callback receives one object, whose Answers property
                // holds the serialized list.
                this.Invoke(new Action(() => {
                    this.ExecuteScriptAsync("QALoaded_Callback", new object[] { jdata });

                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("重新加载快捷回复出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Removes each id in source from up to three optional lists, changing them in place.
        /// List.Remove drops only the first match, so an id that appears twice in a target list
        /// loses one copy per occurrence in source. For example, source {a} with list1 {a,a,b}
        /// leaves {a,b}.
        /// </summary>
        private void RemoveRepeatIds(List<string> source, List<string> list1 = null, List<string> list2 = null, List<string> list3 = null)
        {
            if (source == null || source.Count == 0)
                return;

            foreach (string id in source)
            {
                if (list1 != null && list1.Contains(id))
                {
                    list1.Remove(id);
                }

                if (list2 != null && list2.Contains(id))
                {
                    list2.Remove(id);
                }

                if (list3 != null && list3.Contains(id))
                {
                    list3.Remove(id);
                }
            }
        }

        /// <summary>
        /// Reports new chats, messages, queue entries and visitors according to the per-category
        /// Remind, Tip, Sound and Pop settings. The four lists must not be null; a null list throws
        /// and is only logged.
        /// </summary>
        private void DispatchNewMsgTips(List<string> chatids, List<string> msgids, List<string> visitorids, List<string> queueids)
        {
            try
            {
                if (chatids.Count == 0 && msgids.Count == 0 && visitorids.Count == 0 && queueids.Count == 0)
                    return;

                StringBuilder sb = new StringBuilder();

                // Categories are handled in priority order: chat, message, queue, then visitor.
                // When a category's tip is shown, its ids are removed from the lower-priority
                // lists so no id is counted twice. Example: chatids {a} and msgids {a,b} give a
                // chat count of 1, then msgids becomes {b} and the message count is 1.
                if (UserSetting.NewChatRemind == 1 && chatids.Count > 0 && UserSetting.NewChatTip == 1)
                {
                    sb.Append(string.Format(ChatStrings.NewChatTip, chatids.Count) + "（单击查看）");
                    RemoveRepeatIds(chatids, msgids, queueids, visitorids);
                }

                if (UserSetting.NewMsgRemind == 1 && msgids.Count > 0 && UserSetting.NewMsgTip == 1)
                {
                    sb.Append(string.Format(ChatStrings.NewMessageTip, msgids.Count) + "（单击查看）");
                    // This removal happens only when the message tip was appended. If the message
                    // tip is off, queue and visitor lists keep ids that also appear in msgids.
                    RemoveRepeatIds(msgids, queueids, visitorids, null);
                }

                if (UserSetting.NewWaitRemind == 1 && queueids.Count > 0 && UserSetting.NewWaitTip == 1)
                {
                    sb.Append(string.Format(ChatStrings.NewQueueTip, queueids.Count) + "（单击查看）");
                    RemoveRepeatIds(queueids, visitorids, null, null);
                }

                if (UserSetting.NewVisitorRemind == 1 && visitorids.Count > 0 && UserSetting.NewVisitorTip == 1)
                {
                    sb.Append(string.Format(ChatStrings.NewVisitorTip, visitorids.Count) + "（单击查看）");
                }

                if (sb.Length > 0)
                {
                    // All appended tips are joined into a single balloon with a 1000 ms timeout,
                    // and it is shown only when at least one tip was added.
                    trayMenu.ShowBalloonTip(1000, CPEngine.AppSettings.AppTitle, sb.ToString(), ToolTipIcon.Info);
                }

                string sf = string.Empty;

                // The sound and popup checks run after the removals above. A category whose ids
                // were all taken by a higher-priority tip now has a count of 0 and gets no sound,
                // popup or flash. Several categories can each play a sound or call ShowNewMsg in
                // one pass.
                if (UserSetting.NewChatRemind == 1 && chatids.Count > 0)
                {
                    if (UserSetting.NewChatSound == 1)
                    {
                        sf = UserSetting.GetSoundFile(RemindKind.NewChat);
                        if (System.IO.File.Exists(sf))
                        {
                            SoundPlayer.PlaySoundFile(sf);
                        }
                    }

                    if (UserSetting.NewChatPop == 1)
                    {
                        ShowNewMsg();
                    }
                    else if (UserSetting.NewChatTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }

                if (UserSetting.NewMsgRemind == 1 && msgids.Count > 0)
                {
                    if (UserSetting.NewMsgSound == 1)
                    {
                        sf = UserSetting.GetSoundFile(RemindKind.NewMsg);
                        if (System.IO.File.Exists(sf))
                        {
                            SoundPlayer.PlaySoundFile(sf);
                        }
                    }

                    if (UserSetting.NewMsgPop == 1)
                    {
                        ShowNewMsg();
                    }
                    else if (UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }

                if (UserSetting.NewWaitRemind == 1 && queueids.Count > 0)
                {
                    if (UserSetting.NewWaitSound == 1)
                    {
                        sf = UserSetting.GetSoundFile(RemindKind.NewWait);
                        if (System.IO.File.Exists(sf))
                        {
                            SoundPlayer.PlaySoundFile(sf);
                        }
                    }

                    if (UserSetting.NewWaitPop == 1)
                    {
                        ShowNewMsg();
                    }
                    else if (UserSetting.NewWaitTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }

                if (UserSetting.NewVisitorRemind == 1 && visitorids.Count > 0)
                {
                    if (UserSetting.NewVisitorSound == 1)
                    {
                        sf = UserSetting.GetSoundFile(RemindKind.NewVisitor);
                        if (System.IO.File.Exists(sf))
                        {
                            SoundPlayer.PlaySoundFile(sf);
                        }
                    }

                    if (UserSetting.NewVisitorPop == 1)
                    {
                        ShowNewMsg();
                    }
                    else if (UserSetting.NewVisitorTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }

                // Visitor ids alone never set the tray flag. It is set only when there is chat,
                // message or queue activity and the page is not in a chatting state.
                if ((chatids.Count > 0 || msgids.Count > 0 || queueids.Count > 0) && !PageIsChatting())
                {
                    trayMenu.Tag = 1;
                }

                // The window also flashes here whenever it is visible and chat, message or queue
                // ids remain, whatever the Tip and Pop settings are.
                if (this.Visible && (chatids.Count > 0 || msgids.Count > 0 || queueids.Count > 0))
                {
                    WinAPI.FlashWindow(this.Handle, true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("DispatchNewMsgTips出错：" + ex.ToString());
            }
        }
    }
}
