/*
 * Reacts to sync results, message type codes and reply lookups for the main form. A successful
 * sync first sends the server time to the HTML view, then passes any non-empty sync payload to
 * OnSynchDataReceived on a background thread. Messages are turned into short preview strings from
 * their numeric type codes. Knowledge-base answers for a talker are pushed to the view on the UI
 * thread. A helper drops message values from up to three selection lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using WCClient.Bridge;
using WCClient.Code;
using WCClient.Code.Api;
using WCClient.Code.Api.V3;
using WCClient.Code.Api.V4;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WxLogic;
using WCClient.Code.WxServices;
using WCClient.Code.Xml;
using WCClient.Code.Xml.ContentModel;
using WCClient.Code.Xml.ContentModel.Emoji;
using WCClient.Code.Xml.ContentModel.Msg;
using WCClient.Code.Xml.ContentModel.Sysmsg.Sysmsgtemplate.Contenttemplate;
using WCClient.Code.Xml.ContentModel.Sysmsg.Sysmsgtemplate.Contenttemplate.Lnk;
using WCClient.Code.Xml.ContentModel.Sysmsg.Sysmsgtemplate.Contenttemplate.Seqlist;
using WCClient.Code.Xml.ContentModel.Voip;
using WCClient.Code.Xml.Other;
using WCClient.Forms.CMgr;
using WCClient.Forms.DevMgr;
using WCClient.Properties;
using WCClient.Util;
using File = System.IO.File;
using MessageBox = System.Windows.Forms.MessageBox;
using WxPackBase.MessageData;
using WxPackBase.MessageData.AddMsg;
using WxPackBase.MessageData.SyncCheck;
using WxPackBase.MessageData.WebWxSync;
using Panel = System.Windows.Forms.Panel;
using WCClient.Code.Api.V5;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		/// <summary>
		/// Null data returns before the view gets anything. Otherwise the view receives the server
		/// time on every success, even when the payload turns out to have no data.
		/// </summary>
		private void OnSynchDataSuccess(object sender, SynchDataSuccessEventArgs e)
		{
            try
            {
                bool noData = false;

                if (e.data == null)
                {
                    return;
                }
                JObject data = new JObject();
                // The time comes from the shared SynchData.ServerTicks, not from e.data. It uses
                // the round-trip "o" format, which has the form yyyy-MM-ddTHH:mm:ss.fffffffK.
                data.Add("serverTicks",new DateTime(SynchData.ServerTicks).ToString("o"));
                // The script text has the form eReceiveEvent({"serverTicks":"..."},synchSuccess),
                // with the event name inserted exactly as written.
                HtmlCallViewJs(this, string.Format("eReceiveEvent({0},{1})", JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None), "synchSuccess"));
                // This is a direct cast, so a payload of any other type throws
                // InvalidCastException. The catch below logs that exception.
                DummySynchData synchData = (DummySynchData)e.data;
                noData = synchData.NoData;
                if (!noData)
                {
                    // Delegate BeginInvoke runs OnSynchDataReceived on a thread-pool thread with
                    // no callback, so this handler returns without waiting. Exceptions thrown
                    // inside that call never reach the catch here.
                    new Action(() =>
                    {
                        OnSynchDataReceived(synchData);
                    }).BeginInvoke(null, null);
                }
                return;
            }
            catch (Exception ex)
            {
                Log(string.Format("OnSynchDataSuccess:异常：{0}",ex.ToString()));
            }
        }

        /// <summary>
        /// The result starts as item.Content and is replaced by a Resources placeholder chosen by
        /// nType; 6 and 15 both give the emoji text, and 16 and 17 both give the file text. Types 9
        /// and 10 build text from JSON held in Content instead. Any exception is logged and yields
        /// string.Empty, including bad JSON or a null Content reaching the fallback.
        /// </summary>
        private string GetDescByMsgType(MessageItem item)
		{
            try
            {
                string result = item.Content;
                if (item.nType == 1)
                {
                    result = Resources.MsgDesc_Text;
                }
                else if (item.nType == 2)
                {
                    result = Resources.MsgDesc_Image;
                }
                else if (item.nType == 4)
                {
                    result = Resources.MsgDesc_Card;
                }
                else if (item.nType == 5)
                {
                    result = Resources.MsgDesc_Video;
                }
                else if (item.nType == 3)
                {
                    result = Resources.MsgDesc_Voice;
                }
                else if (item.nType == 6)
                {
                    result = Resources.MsgDesc_Emoji;
                }
                else if (item.nType == 7)
                {
                    result = Resources.MsgDesc_Link;
                }
                else if (item.nType == 8)
                {
                    result = Resources.MsgDesc_Voip;
                }
                else if (item.nType == 11)
                {
                    result = Resources.MsgDesc_Location;
                }
                else if (item.nType == 13)
                {
                    result = Resources.MsgDesc_Notice;
                }
                else if (item.nType == 9)
                {
                    // Content is HTML-decoded before parsing. If the parsed value is not a JSON
                    // object, the result stays the raw Content.
                    JObject jObject = JsonConvert.DeserializeObject(HttpUtility.HtmlDecode(item.Content)) as JObject;
                    if (jObject != null)
                    {
                        // nSubType 2 gets the "[发送]" prefix and any other subtype gets "[接收]". The
                        // "content" field is URL-decoded as well, so "hi%20there" becomes "[发送]hi
                        // there".
                        if (item.nSubType == 2)
                        {
                            result = string.Format("[发送]{0}", HttpUtility.UrlDecode((string)jObject["content"]));
                        }
                        else
                        {
                            result = string.Format("[接收]{0}", HttpUtility.UrlDecode((string)jObject["content"]));
                        }
                    }
                }
                else if (item.nType == 10)
                {
                    JObject jObject = JsonConvert.DeserializeObject(HttpUtility.HtmlDecode(item.Content)) as JObject;
                    if (jObject != null)
                    {
                        // Unlike type 9, the type 10 field is not URL-decoded and takes the "[通知]"
                        // prefix whatever the subtype.
                        result = string.Format("[通知]{0}", (string)jObject["content"]);
                    }
                }
                else if (item.nType == 14)
                {
                    result = Resources.MsgDesc_None;
                }
                else if (item.nType == 15)
                {
                    result = Resources.MsgDesc_Emoji;
                }
                else if (item.nType == 16)
                {
                    result = Resources.MsgDesc_File;
                }
                else if (item.nType == 17)
                {
                    result = Resources.MsgDesc_File;
                }
                else
                {
                    // Every "<br/>" in the text is replaced with the MsgDesc_None resource, and
                    // the result is then trimmed. Unknown type codes fall through to this branch.
                    result = item.Content.Replace("<br/>", Resources.MsgDesc_None);
                    result = result.Trim();
                }
                return result;
            }
            catch (Exception ex)
            {
                Log(string.Format("GetDescByMsgType:异常：{0}", ex.ToString()));
                return string.Empty;
            }
        }

        /// <summary>
        /// This overload maps the same codes but has no branches for 9 and 10. Those two types
        /// therefore fall to the &lt;br/&gt;-replacing fallback and return the content text.
        /// </summary>
        private string GetDescByMsgType(string content, int type)
        {
            try
            {
                string result = content;
                if (type == 1)
                {
                    result = Resources.MsgDesc_Text;
                }
                else if (type == 2)
                {
                    result = Resources.MsgDesc_Image;
                }
                else if (type == 4)
                {
                    result = Resources.MsgDesc_Card;
                }
                else if (type == 5)
                {
                    result = Resources.MsgDesc_Video;
                }
                else if (type == 3)
                {
                    result = Resources.MsgDesc_Voice;
                }
                else if (type == 6)
                {
                    result = Resources.MsgDesc_Emoji;
                }
                else if (type == 7)
                {
                    result = Resources.MsgDesc_Link;
                }
                else if (type == 8)
                {
                    result = Resources.MsgDesc_Voip;
                }
                else if (type == 11)
                {
                    result = Resources.MsgDesc_Location;
                }
                else if (type == 13)
                {
                    result = Resources.MsgDesc_Notice;
                }
                else if (type == 14)
                {
                    result = Resources.MsgDesc_None;
                }
                else if (type == 15)
                {
                    result = Resources.MsgDesc_Emoji;
                }
                else if (type == 16)
                {
                    result = Resources.MsgDesc_File;
                }
                else if (type == 17)
                {
                    result = Resources.MsgDesc_File;
                }
                else
                {
                    result = content.Replace("<br/>", Resources.MsgDesc_None);
                    result = result.Trim();
                }
                return result;
            }
            catch (Exception ex)
            {
                Log(string.Format("GetDescByMsgType:异常：{0}", ex.ToString()));
                return string.Empty;
            }
        }

        /// <summary>
        /// Each call creates a new KnowledgeData to look up answers for the talker. A blank or
        /// whitespace talker returns without notifying the view at all. Both outcomes run on the UI
        /// thread through Invoke, which blocks the calling thread until the UI thread has run the
        /// action.
        /// </summary>
        private void GetReplyA(string talker)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(talker))
                {
                    return;
                }
                JObject data = new JObject();
                List<QuestionAnswerItem> answers = new KnowledgeData().GetAnswers(talker);
                if (answers == null || answers.Count == 0)
                {
                    // No answers and a null list are treated alike: OnNoReplyAnswers runs instead
                    // of a ReplyRobot event.
                    this.Invoke(new Action(OnNoReplyAnswers));
                    return;
                }
                // JToken.FromObject serializes the answer list into a JSON array under "reason".
                // The whole object then becomes the first argument of eReceiveEvent.
                data.Add("reason", JToken.FromObject(answers));
                this.Invoke(new Action(() =>
                {
                    CefIPCDataReceived(this, string.Format("eReceiveEvent({0},{1})", data.ToString(Newtonsoft.Json.Formatting.None), "ReplyRobot"));
                }));
            }
            catch (Exception ex)
            {
                Log(string.Format("GetReplyA:异常：{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// For each value in msg, one matching occurrence is removed from each list that is
        /// non-null. List.Remove drops only the first match, so msg ["a"] turns selected ["a","a"]
        /// into ["a"]. A null or empty msg returns at once. msg must not be the same list as one of
        /// the others, because removing from it during the foreach would throw
        /// InvalidOperationException.
        /// </summary>
        private void RemoveToListIfItemIsNull(List<string> msg, List<string> selected = null, List<string> answered = null, List<string> changed = null)
		{
            if (msg == null || msg.Count == 0)
            {
                return;
            }
            foreach (string val in msg)
            {
                bool flag = selected != null && selected.Contains(val);
                if (flag)
                {
                    selected.Remove(val);
                }
                flag = (answered != null && answered.Contains(val));
                if (flag)
                {
                    answered.Remove(val);
                }
                flag = (changed != null && changed.Contains(val));
                if (flag)
                {
                    changed.Remove(val);
                }
            }
        }
    }
}
