/*
 * Part of the main form that reacts to completed data syncs, turns message type codes into short
 * display text, forwards question-and-answer lists to the page, and prunes group id lists. The
 * sync handler sends the server time to the page with CallEvent, then hands non-empty sync data to
 * KillNotifier on a background delegate. Both text mappers replace the message with a fixed label
 * for known type codes and otherwise strip "newsapp" from the raw text. SynchKnowledge uses
 * Invoke, so its page calls always run on the form's thread, and Cleaning edits the caller's lists
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WCClient.Code;
using Net.HtmlUI;
using Net.HtmlUI.CHTML;
using WCClient.Code.Models;
using WCClient.Code.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ChromeUI;
using WCClient.Code.Data.Sqlite;
using JaltaZo.Controls;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 同步后续数据成功
        /// </summary>
        private void ExchangeCore_SynchDataSuccess(object sender, SynchDataSuccessEventArgs e)
        {
            #region 推入通知检查队列
            try
            {
                // Without sync data nothing is sent to the page, so the page learns of a sync only
                // when data is present.
                if (e.data != null)
                {
                    JObject jdata = new JObject();
                    // SynchData.ServerTicks is read as DateTime ticks and formatted to the second,
                    // for example "2000-01-02 03:04:05".
                    jdata["serverTime"] = new DateTime(SynchData.ServerTicks).ToString("yyyy-MM-dd HH:mm:ss");
                    CallEvent("OnSynchticDataOk", JsSerialize(jdata, Formatting.None), "OnSynchticDataOk");
                    // A direct cast: any other payload type throws InvalidCastException, which the
                    // catch below logs.
                    DummySynchData data = (DummySynchData)e.data;
                    if (!data.NoData)
                    {
                        // BeginInvoke runs KillNotifier asynchronously and returns at once, so
                        // exceptions thrown inside it are not caught by this try block.
                        new Action(() => KillNotifier(data)).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                VShowDebug("推入通知检查队列(" + ex.ToString());
            }
            #endregion
        }

        /// <summary>
        /// 过滤系统文件
        /// </summary>
        private string cleanId(MessageItem item)
        {
            try
            {
                string message = item.mMessage;
                // Types 9 and 10 parse the message as JSON, and every other listed type replaces
                // the text with a fixed label. Unlisted types, such as 12 or 0, fall to the last
                // branch.
                if (item.mRetType == 17)
                {
                    message = "当前版本不支持";
                }
                else if (item.mRetType == 16)
                {
                    message = "当前版本不支持";
                }
                else if (item.mRetType == 15)
                {
                    message = "群信息";
                }
                else if (item.mRetType == 14)
                {
                    message = string.Empty;
                }
                else if (item.mRetType == 13)
                {
                    message = "视频通话";
                }
                else if (item.mRetType == 11)
                {
                    message = "最近通话";
                }
                else if (item.mRetType == 10)
                {
                    // If the text is not a JSON object, the as-cast gives null and the raw message
                    // is returned unchanged.
                    JObject json = JSON.Parse(item.mMessage.Trim()) as JObject;
                    if (json != null)
                    {
                        // The duration is appended as plain seconds. A "time" of 65 gives "…65",
                        // and a missing "time" makes the double cast throw, so the method returns
                        // an empty string.
                        message = "语音通话,通话时长" + (double)json["time"];
                    }
                }
                else if (item.mRetType == 9)
                {
                    JObject json = JSON.Parse(item.mMessage.Trim()) as JObject;
                    if (json != null)
                    {
                        if (item.mDirection == 2)
                        {
                            // Here the seconds become a TimeSpan, so 65 appears as "00:01:05". A
                            // direction of 2 selects the received wording, and any other value
                            // selects the outgoing one.
                            message = "收到视频通话,通话时长" + TimeSpan.FromSeconds((double)json["time"]);
                        }
                        else
                        {
                            message = "发出视频通话,通话时长" + TimeSpan.FromSeconds((double)json["time"]);
                        }
                    }
                }
                else if (item.mRetType == 8)
                {
                    message = "群公告";
                }
                else if (item.mRetType == 7)
                {
                    message = "群通知";
                }
                else if (item.mRetType == 6)
                {
                    message = "群信息";
                }
                else if (item.mRetType == 5)
                {
                    message = "分享文件";
                }
                else if (item.mRetType == 4)
                {
                    message = "分享音乐";
                }
                else if (item.mRetType == 3)
                {
                    message = ("发来了图片");
                }
                else if (item.mRetType == 2)
                {
                    message = "表情";
                }
                else if (item.mRetType == 1)
                {
                    message = "文本消息";
                }
                else
                {
                    // A null mMessage throws here, so the method returns an empty string instead
                    // of failing.
                    message = item.mMessage.Replace("newsapp", string.Empty).Trim();
                }
                return message;
            }
            catch (Exception ex)
            {
                VShowDebug("过滤系统文件(" + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 过滤系统文件
        /// </summary>
        private string cleanWXId(string message, int retType)
        {
            try
            {
                // The labels match cleanId for each type code except 9 and 10. Those two have no
                // case here, so they reach the last branch and keep their stripped raw text.
                if (retType == 17)
                {
                    message = "当前版本不支持";
                }
                else if (retType == 16)
                {
                    message = "当前版本不支持";
                }
                else if (retType == 15)
                {
                    message = "群信息";
                }
                else if (retType == 14)
                {
                    message = string.Empty;
                }
                else if (retType == 13)
                {
                    message = "视频通话";
                }
                else if (retType == 11)
                {
                    message = "最近通话";
                }
                else if (retType == 8)
                {
                    message = "群公告";
                }
                else if (retType == 7)
                {
                    message = "群通知";
                }
                else if (retType == 6)
                {
                    message = "群信息";
                }
                else if (retType == 5)
                {
                    message = "分享文件";
                }
                else if (retType == 4)
                {
                    message = "分享音乐";
                }
                else if (retType == 3)
                {
                    message = "发来了图片";
                }
                else if (retType == 2)
                {
                    message = "表情";
                }
                else if (retType == 1)
                {
                    message = "文本消息";
                }
                else
                {
                    // A null message throws here and is turned into an empty string by the catch.
                    message = message.Replace("newsapp", string.Empty).Trim();
                }
                return message;
            }
            catch (Exception ex)
            {
                VShowDebug("过滤系统文件(" + ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 下载问答库
        /// </summary>
        void SynchKnowledge(string data)
        {
            List<QuestionAnswerItem> list = null;
            try
            {
                // Count() is the LINQ character count, so an empty string returns early, just as
                // null does.
                if (data == null || data . Count() == 0)
                {
                    return;
                }
                else
                {
                    JObject jdata = new JObject();
                    // KnowledgeData.GetAnswers turns the raw data into answer items. A null or
                    // empty result shows the empty state on the page and does not send an answer
                    // event.
                    list = new KnowledgeData().GetAnswers(data);
                    if (list == null || list.Count == 0)
                    {
                        // Invoke runs the callback on the form's thread and waits for it before
                        // returning.
                        Invoke(new Action(OnKnowledgeAnswersEmpty));
                        return;
                    }
                    // The list is serialized under "answers", so the page receives an object like
                    // {"answers":[...]}.
                    jdata["answers"] = JToken.FromObject(list);
                    Invoke(new Action(() => CallEvent("OnKnowledgeAnswersRsp", JSON.Convert(jdata), "OnKnowledgeAnswersRsp")));
                    return;
                }
            }
            catch (Exception ex)
            {
                VShowDebug("下载问答库(" + ex.ToString());
            }
        }

        /// <summary>
        /// 清理不存在的群ID
        /// </summary>
        void Cleaning(System.Collections.Generic.List<System.String> pRemoveIds, System.Collections.Generic.List<System.String> pNewGroups = null, System.Collections.Generic.List<System.String> pDelGroups = null, System.Collections.Generic.List<System.String> pUpdateGroups = null)
        {
            // A null or empty removal list leaves all three target lists untouched.
            if (pRemoveIds == null || pRemoveIds.Count == 0)
            {
                return;
            }
            // List.Remove removes only the first matching entry, so an id listed twice in a target
            // list keeps one copy after each pass. The null checks let callers pass only the lists
            // they need.
            foreach (var item in pRemoveIds)
            {
                if (pNewGroups != null && pNewGroups.Contains(item))
                {
                    pNewGroups.Remove(item);
                }
                if (pDelGroups != null && pDelGroups.Contains(item))
                {
                    pDelGroups.Remove(item);
                }
                if (pUpdateGroups != null && pUpdateGroups.Contains(item))
                {
                    pUpdateGroups.Remove(item);
                }
            }
        }
    }
}
