/*
 * Part of the main form that turns sync results and chat messages into page updates by building
 * HTML fragments and calling script functions through Execute. A successful sync first pushes the
 * server date to the page, then fills calorie data into the items and shows them off the calling
 * thread. Message HTML is built in two layers: ConvertMessageHtml picks a converter by message
 * type, and GetMessageHtml adds send-state markup. The knowledge menu is filled from tag lookups,
 * and RemoveData trims id lists in place.
 */
using ChromeUI.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.Net;
using WCClient.Code.Utils;

namespace WCClient.Forms
{
    using Newtonsoft.Json.Linq;
    using System.Security.Cryptography;
    using System.Web;
    using WCClient.Code.Draw;
    using WCClient.Properties;

    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// Null data ends the handler before the page is told anything. Any exception, including a
        /// failed cast of e.data to DummySynchData, is logged and swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnSynchDataSuccess(object sender, SynchDataSuccessEventArgs e)
        {
            try
            {
                if (e.data == null) return;

                JObject obj = new JObject();
                // Only the date part of the server ticks reaches the page, as a yyyy-MM-dd string
                // inside a {"ticks": ...} object.
                obj["ticks"] = new DateTime(SynchData.ServerTicks).ToString("yyyy-MM-dd");
                this.Execute("nowDayAndGoReload(" + obj.ToString(Newtonsoft.Json.Formatting.None) + ")");

                DummySynchData data = (DummySynchData)e.data;
                if (!data.NoData)
                {
                    // Delegate BeginInvoke runs this on a pool thread. The order matters, since
                    // calorie data is filled into the items before ShowMessages displays them.
                    new Action(
                        () =>
                        {
                            FillCalorieToMessage(data.Items);
                            ShowMessages(data.Items);
                        }
                        ).BeginInvoke(null, null);
                }
                return;
            }
            catch (Exception ex)
            {
                Log.TraceLog(string.Format("OnSynchDataSuccess,{0}", ex.ToString()));
            }
        }


        /// <summary>
        /// Only SendStatus 2 changes the text from ReceivedText. Back-sent messages get in-progress
        /// text with a wc-loading span in place of the body. Others keep their body with a red
        /// resend icon appended, tagged attr1="resend". On error the result is an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string GetMessageHtml(MessageItem m)
        {
            try
            {
                string s = ReceivedText(m);
                if (m.SendStatus == 2)
                {
                    if (IsBackSendMessage(m))
                    {
                        s = string.Format("发送中 <span class=	\"wc-loading\"></span>");

                    }
                    else
                    {
                        s += string.Format("&nbsp<i attr1=\"resend\" class=\"icon-refresh disableclick\" style=\"color:red;cursor:pointer;\"></i>");
                    }
                }
                return s;

            }
            catch (Exception ex)
            {
                Log.TraceLog(string.Format("37,{0}", ex.ToString()));
                return string.Empty;
            }
        }

        /// <summary>
        /// The first matching branch wins, and any unmatched type returns s unchanged. isKnow is
        /// tested before the share-knowledge check, so a type accepted by isKnow never reaches
        /// ToKnowShareHtml. Exceptions are logged and give an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string ConvertMessageHtml(string s, int datatype)
        {
            try
            {
                bool isShareKnow = datatype == (int)WCMessageType.KnowledgeShareMessage;
                if (datatype == (int)WCMessageType.TextMessage)
                {
                    s = MyRegexConvertor.ToSmileImage(s);
                }
                else if (datatype == (int)WCMessageType.RedpocketMessage)
                {
                    s = MyRegexConvertor.ToRedpocketHtml(s);
                }
                else if (datatype == (int)WCMessageType.Exact12MinutesMessage)
                {
                    s = MyRegexConvertor.To12ExactMsgHtml(s);
                }
                else if (datatype == (int)WCMessageType.Exact12MinutesShareMessage)
                {
                    s = MyRegexConvertor.To12ExactShareHtml(s);
                }
                else if (isKnow(datatype))
                {
                    s = MyRegexConvertor.ToKnowQAHtml(s);
                }
                else if (isShareKnow)
                {
                    s = MyRegexConvertor.ToKnowShareHtml(s);
                }
                else if (datatype == (int)WCMessageType.Punchin365Message)
                {
                    s = MyRegexConvertor.To365PunchinHtml(s);
                }
                else if (datatype == (int)WCMessageType.Punchin365ShareMessage)
                {
                    s = MyRegexConvertor.To365ShareHtml(s);
                }
                else if (datatype == (int)WCMessageType.CalorieMessage)
                {
                    s = MyRegexConvertor.ToCalorieHtml(s);
                }
                return s;
            }
            catch (Exception ex)
            {
                Log.TraceLog(string.Format("37,{0}", ex.ToString()));
                return string.Empty;
            }
        }

        /// <summary>
        /// Null or empty tags return at once and leave the current menu untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void RefreshKnowMenu(string tags)
        {
            try
            {
                if (string.IsNullOrEmpty(tags))
                {
                    return;
                }
                JObject jdata = new JObject();
                KnowledgeData d = new KnowledgeData();
                List<QuestionAnswerItem> q = d.GetAnswers(tags);

                // With no answers the menu is reset on the form's thread rather than rendered
                // empty.
                if (q == null || q.Count == 0)
                {
                    BeginInvoke(new Action(ResetKnowsMenu));
                    return;
                }
                // The answers are serialized as a qaitems array. Form BeginInvoke then hands the
                // render script to the UI thread, since this method may run elsewhere.
                jdata["qaitems"] = JArray.FromObject(q);
                BeginInvoke(new Action(
                    () =>
                    {
                        this.Execute("renderKnowsMenuList(" + jdata.ToString(Newtonsoft.Json.Formatting.None) + ")");
                    }
                    ));
               
                return;
            }
            catch (Exception ex)
            {
                Log.TraceLog(string.Format("refreshKnowMenu,{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Edits the caller's lists in place and returns nothing. A null or empty backids list does
        /// nothing, and any null target list is skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void RemoveData(List<string> backids,List<string> unsynchids =null, List<string> hisids = null,List<string> favids=null)
        {
            if (backids == null || backids.Count == 0)
            {
                return ;
            }
            foreach (string backid in backids)
            {
                if(unsynchids!=null)
                {
                    if(unsynchids.Contains(backid))
                    {
                        // List.Remove drops only the first match, so if an id appears twice in a
                        // list, one copy stays.
                        unsynchids.Remove(backid);
                    }
                }
                if(hisids!=null)
                {
                    if(hisids.Contains(backid))
                    {
                        hisids.Remove(backid);
                    }
                }
                if (favids != null)
                {
                    if (favids.Contains(backid))
                    {
                        favids.Remove(backid);
                    }
                }
              
            }
        }
    }
}
