using System;
using System.Collections.Generic;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.Utils;

using MessageItem = WCClient.Code.Models.MessageItem;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private void OnSynchDataSuccess(object sender, Code.SynchDataSuccessEventArgs e)
        {
            try
            {
                SyncState state = new SyncState();
                state.owner = this;

                // A null payload returns before anything is sent to the page.
                if (e.data == null)
                    return;

                JObject jdata = new JObject();
                // The page gets the server date before the NoData check, so it is updated even
                // when there is nothing to apply. SynchData.ServerTicks must lie between 0 and
                // DateTime.MaxValue.Ticks, or the constructor throws and the message box below is
                // shown. For example, 0 ticks gives "0001-01-01".
                jdata["data"] = new DateTime(SynchData.ServerTicks).ToString("yyyy-MM-dd");

                ExecuteJavascript("" + jdata.ToString(Formatting.None) + "");

                // If e.data is any other type, this cast throws InvalidCastException, which is
                // reported below.
                state.data = (DummySynchData)e.data;

                if (state.data.NoData)
                    return;

                // ApplyData runs on a thread-pool thread and this handler returns at once, so
                // exceptions thrown inside ApplyData are not caught by this try block.
                new Action(state.ApplyData).BeginInvoke(null, null);
            }
            catch (Exception err)
            {
                Functions.ShowMessageBox("更新程序错误" + err.ToString());
            }
        }

        private string ResolveMessageText(string action, int def)
        {
            try
            {
                bool b1 = def == 1;
                bool b2 = def == 2;
                bool b3 = def == 3;
                bool b4 = def == 4;
                bool b5 = def == 5;
                bool b6 = def == 6;
                bool b7 = def == 7;
                bool b8 = def == 8;
                bool b11 = def == 11;
                bool b13 = def == 13;
                bool b14 = def == 14;
                bool b15 = def == 15;
                bool b16 = def == 16;
                bool b17 = def == 17;

                // Each code maps to at most one text, so the order of these branches does not
                // change the result.
                if (b1)
                {
                    action = "翻译答案";
                }
                else if (b3)
                {
                    action = "获取字句";
                }
                else if (b2)
                {
                    action = "再次系统重置";
                }
                else if (b4)
                {
                    action = "获取失败";
                }
                else if (b5)
                {
                    action = "定位页面";
                }
                else if (b6)
                {
                    action = "跳转页面";
                }
                else if (b7)
                {
                    action = "正在工作";
                }
                else if (b8)
                {
                    action = "测试完成";
                }
                else if (b11)
                {
                    action = "安静等待";
                }
                else if (b13)
                {
                    action = "答题-填空";
                }
                else if (b14)
                {
                    action = "\n";
                }
                else if (b15)
                {
                    action = "跳转页面";
                }
                else if (b16)
                {
                    action = "抓取试卷题目开始";
                }
                else if (b17)
                {
                    action = "抓取试卷题目开始";
                }
                else
                {
                    // Only codes without a fixed text use the incoming action. If that action is
                    // null, Replace throws and the method returns an empty string. For example,
                    // "a{0}b" becomes "a\nb" before UnicodeConvert.
                    action = action.Replace("{0}", "\n");
                    action = Functions.UnicodeConvert(action);
                }

                return action;
            }
            catch (Exception e)
            {
                Functions.ShowMessageBox("获取操作评论 > " + e.ToString());
                return string.Empty;
            }
        }

        private string GetMessageText(MessageItem item)
        {
            try
            {
                string comment = item.Comment;

                bool b1 = item.type == 1L;
                bool b2 = item.type == 2L;
                bool b3 = item.type == 3L;
                bool b4 = item.type == 4L;
                bool b5 = item.type == 5L;
                bool b6 = item.type == 6L;
                bool b7 = item.type == 7L;
                bool b8 = item.type == 8L;
                bool b9 = item.type == 9L;
                bool b10 = item.type == 10L;
                bool b11 = item.type == 11L;
                bool b13 = item.type == 13L;
                bool b14 = item.type == 14L;
                bool b15 = item.type == 15L;
                bool b16 = item.type == 16L;
                bool b17 = item.type == 17L;

                if (b1)
                {
                    comment = "翻译答案";
                }
                else if (b3)
                {
                    comment = "获取字句";
                }
                else if (b2)
                {
                    comment = "再次系统重置";
                }
                else if (b4)
                {
                    comment = "获取失败";
                }
                else if (b5)
                {
                    comment = "定位页面";
                }
                else if (b6)
                {
                    comment = "跳转页面";
                }
                else if (b7)
                {
                    comment = "正在工作";
                }
                else if (b8)
                {
                    comment = "测试完成";
                }
                else if (b9)
                {
                    // If the comment does not yield a JObject, the raw Comment is returned
                    // unchanged.
                    var js = MessageHelper.CommentToJObject(item.Comment) as JObject;

                    if (js != null)
                    {
                        if (item.senderType == 2)
                        {
                            comment = string.Format("", Functions.UTF8Convert((string)js["url"]));
                        }
                        else
                        {
                            comment = string.Format("", Functions.UTF8Convert((string)js["url"]));
                        }
                    }
                }
                else if (b10)
                {
                    var js1 = MessageHelper.CommentToJObject(item.Comment) as JObject;

                    if (js1 != null)
                    {
                        comment = string.Format("通知-以下试题未找到 【{0}】", (string)js1["url"]);
                    }
                }
                else if (b11)
                {
                    comment = "安静等待";
                }
                else if (b13)
                {
                    comment = "答题-填空";
                }
                else if (b14)
                {
                    comment = "\n";
                }
                else if (b15)
                {
                    comment = "跳转页面";
                }
                else if (b16)
                {
                    comment = "抓取试卷题目开始";
                }
                else if (b17)
                {
                    comment = "抓取试卷题目开始";
                }
                else
                {
                    // This covers codes 12, 0 and any code above 17. A null Comment throws here,
                    // and the method returns an empty string.
                    comment = item.Comment.Replace("{0}", "\n");
                    comment = Functions.UnicodeConvert(comment);
                }

                return comment;
            }
            catch (Exception e)
            {
                Functions.ShowMessageBox("获取操作评论 > " + e.ToString());
                return string.Empty;
            }
        }

        private void LoadQuestionAnswers(string keyPre1)
        {
            try
            {
                List<QuestionAnswerItem> list;

                AnswerState state = new AnswerState();
                state.owner = this;

                // Nothing is loaded or shown when StartWith returns true.
                if (!StringHelper.StartWith(keyPre1))
                {
                    state.jdata = new JObject();

                    list = new KnowledgeData().GetAnswers(keyPre1);

                    if (list != null && list.Count > 0)
                    {
                        state.jdata["verion"] = GetAnswerList(list);
                        // Invoke runs the callback on the form's UI thread and waits for it to
                        // finish before returning.
                        Invoke(new Action(state.ApplyAnswers));
                    }
                    else
                    {
                        // A null or empty answer list falls back to OpenTertiaryLink.
                        Invoke(new Action(OpenTertiaryLink));
                    }
                }
            }
            catch (Exception e)
            {
                Functions.ShowMessageBox("加载测试题型 > " + e.ToString());
            }
        }

        /// <summary>
        /// 移除重复项
        /// </summary>
        private void RemoveItemsFromLists(List<string> items, List<string> list1 = null, List<string> list2 = null, List<string> list3 = null)
        {
            // With no items, the lists are left untouched. Any null list is skipped.
            if (items == null || items.Count == 0) return;

            foreach (var item in items)
            {
                if (list1 != null)
                {
                    if (list1.Contains(item))
                    {
                        // List.Remove deletes only the first match. For example, items ["a"] turns
                        // ["a","a"] into ["a"], while items ["a","a"] removes both copies.
                        list1.Remove(item);
                    }
                }

                if (list2 != null)
                {
                    if (list2.Contains(item))
                    {
                        list2.Remove(item);
                    }
                }

                if (list3 != null)
                {
                    if (list3.Contains(item))
                    {
                        list3.Remove(item);
                    }
                }
            }
        }
    }
}
