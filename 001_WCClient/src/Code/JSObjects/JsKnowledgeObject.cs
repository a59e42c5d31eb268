/*
 * Bridges JavaScript calls from a Chromium page to .NET handlers for knowledge questions, question
 * types and study items. The constructor registers each JavaScript function name with an event
 * handler, so a page call raises that handler with the call's arguments in e.Arguments. The class
 * keeps three in-memory lists, each null until first filled, which the private helpers search,
 * replace or remove by id. Handlers catch their own exceptions and pass the text to
 * WriteException, and dialogs open modally over the form given to the constructor.
 */
namespace WCClient.Code.JSObjects
{
    using System;
    using System.Collections.Generic;
    using Chromium;
    using Chromium.WebBrowser;
    using Chromium.Remote.Event;
    using WCClient.Code.Models;
    using WCClient.Forms;

    public partial class JsKnowledgeObject : JSObject
    {
        /// <summary>
        /// Each list starts null; every lookup and change helper below treats a null list as empty
        /// rather than creating it, so only the add helpers allocate.
        /// </summary>
        private List<KnowledgeQuestionItem> QuestionItems = null;
        private List<KnowledgeTypeItem> knowledgeTypeItems = null;
        private List<KnowledageStudyItem> StudyItems = null;

        /// <summary>
        /// 去问答题集合添加对象
        /// </summary>
        private void AddQuestion(KnowledgeQuestionItem item)
        {
            // The list is created on the first add, so GetQuestion returns null for any id until
            // something has been added.
            if (this.QuestionItems == null)
            {
                this.QuestionItems = new List<KnowledgeQuestionItem>();
            }
            this.QuestionItems.Add(item);
        }

        /// <summary>
        /// 去问答题集合中获取对象
        /// </summary>
        public KnowledgeQuestionItem GetQuestion(long id)
        {
            if (this.QuestionItems != null)
            {
                foreach (KnowledgeQuestionItem item in this.QuestionItems)
                {
                    // Returns the first item whose id matches; if duplicates exist, later ones are
                    // never returned here.
                    if (item.id == id)
                    {
                        return item;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// 带问答题集合去删除某一道问答题 
        /// </summary>
        private void RemoveQuestion(long id)
        {
            if (this.QuestionItems != null)
            {
                // Walks backwards so RemoveAt does not shift an unvisited item into the current
                // index; with ids [5, 5, 7] and id 5, i=2 keeps 7, i=1 and i=0 remove both 5s,
                // leaving [7], whereas a forward loop would skip the second 5.
                for (int i = this.QuestionItems.Count - 1; i >= 0; i--)
                {
                    if (this.QuestionItems[i].id == id)
                    {
                        this.QuestionItems.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// 去问答题集合中修改某项问答
        /// </summary>
        private void UpsertQuestion(KnowledgeQuestionItem quest)
        {
            if (this.QuestionItems != null)
            {
                // Replaces every element with the same id; when the list is null or no id matches,
                // nothing is added and the call has no effect.
                for (int i = 0; i < this.QuestionItems.Count; i++)
                {
                    if (this.QuestionItems[i].id == quest.id)
                    {
                        this.QuestionItems[i] = quest;
                    }
                }
            }
        }

        /// <summary>
        /// 去原始类型集合中添加对象
        /// </summary>
        private void AddType(KnowledgeTypeItem item)
        {
            if (this.knowledgeTypeItems == null)
            {
                this.knowledgeTypeItems = new List<KnowledgeTypeItem>();
            }
            this.knowledgeTypeItems.Add(item);
        }

        /// <summary>
        /// 去类型集合中删除对象
        /// </summary>
        private void RemoveType(long id)
        {
            if (this.knowledgeTypeItems != null)
            {
                // Backward loop for the same reason as RemoveQuestion, so all items with this id
                // are removed.
                for (int i = this.knowledgeTypeItems.Count - 1; i >= 0; i--)
                {
                    if (this.knowledgeTypeItems[i].id == id)
                    {
                        this.knowledgeTypeItems.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// 去原始类型集合修改某一项类型
        /// </summary>
        private void SetTypeName(long id, string type)
        {
            if (this.knowledgeTypeItems != null)
            {
                for (int i = 0; i < this.knowledgeTypeItems.Count; i++)
                {
                    if (this.knowledgeTypeItems[i].id == id)
                    {
                        // Changes the name on the existing object, so any other holder of a
                        // reference to that item sees the new name too.
                        this.knowledgeTypeItems[i].name = type;
                    }
                }
            }
        }

        /// <summary>
        /// 去学习资料集合删除id对应的项
        /// </summary>
        private void RemoveStudy(long id)
        {
            if (this.StudyItems != null)
            {
                // Backward loop removes every study item with this id without skipping adjacent
                // matches.
                for (int i = this.StudyItems.Count - 1; i >= 0; i--)
                {
                    if (this.StudyItems[i].Id == id)
                    {
                        this.StudyItems.RemoveAt(i);
                    }
                }
            }
        }


        /// <summary>
        /// 根据id获取学习资料项
        /// </summary>
        private KnowledageStudyItem FindStudy(long id)
        {
            if (this.StudyItems != null)
            {
                // First match wins, as in GetQuestion; a null list or no match yields null.
                foreach (KnowledageStudyItem item in this.StudyItems)
                {
                    if (item.Id == id)
                    {
                        return item;
                    }
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// The JavaScript name and the handler name often differ, so find what a page call runs by
        /// following this mapping rather than by the names.
        /// </summary>
        internal JsKnowledgeObject(frmSetting frm)
        {
            this.AddFunction("GetKnowledgeQuestionTypes").Execute += new CfrV8HandlerExecuteEventHandler(this.OpenFile);
            this.AddFunction("SaveKnowledgeQuestionType").Execute += new CfrV8HandlerExecuteEventHandler(this.HandlePagingRequest);
            this.AddFunction("SaveKnowledgeQuestion").Execute += new CfrV8HandlerExecuteEventHandler(this.LookupItemById);
            this.AddFunction("ConfirmAndRemoveItems").Execute += new CfrV8HandlerExecuteEventHandler(this.ConfirmAndRemoveItems);
            this.AddFunction("GetKnowledgeQuestions").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowQuestionDialog);
            this.AddFunction("GetKnowledgeQuestion").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleTimeRangeRequest);
            this.AddFunction("HandleDateRangeRequest").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleDateRangeRequest);
            this.AddFunction("GetKnowledages").Execute += new CfrV8HandlerExecuteEventHandler(this.ConfirmItemAction);
            this.AddFunction("PlayKnowledage").Execute += new CfrV8HandlerExecuteEventHandler(this.ConfirmAndDelete);
            this.AddFunction("DelKnowledgeQuestion").Execute += new CfrV8HandlerExecuteEventHandler(this.OnViewHistory);
            this.AddFunction("AddQuestionsAndStudys").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleQuestionRequest);
            this.AddFunction("ImportKnowledage").Execute += new CfrV8HandlerExecuteEventHandler(this.OnSetKnowledgeIds);
            this.AddFunction("ImportKnowledageQuestion").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleConfirmBoxRequest);
            this.AddFunction("DelOptionalObject").Execute += new CfrV8HandlerExecuteEventHandler(this.SaveFile);
            this.AddFunction("PlayOptionalMedia").Execute += new CfrV8HandlerExecuteEventHandler(this.ShowQuestionEditor);
            this.AddFunction("ViewHistoryDetail").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleEditFormRequest);
            this.AddFunction("ShareKnowledage").Execute += new CfrV8HandlerExecuteEventHandler(this.HandleNewEditFormRequest);
            // Leaves all three caches empty for a new instance; the form is kept as the owner for
            // modal dialogs such as the history view.
            this.QuestionItems = null;
            this.knowledgeTypeItems = null;
            this.StudyItems = null;
            this.settingsForm = frm;
        }

        private void OnSetKnowledgeIds(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments != null) && (e.Arguments.Length > 0))
                {
                    FetchState state = new FetchState();
                    state.Owner = this;
                    // The first argument is passed through as one string in state.KnowledgeIds;
                    // null or empty ends the call with no request.
                    state.KnowledgeIds = e.Arguments[0].StringValue;
                    if (string.IsNullOrEmpty(state.KnowledgeIds))
                    {
                        return;
                    }
                    // BeginInvoke runs RunRequest on a thread-pool thread and returns to the page
                    // at once; exceptions thrown inside RunRequest happen after this try has
                    // exited, so the catch below does not see them.
                    new Action(state.RunRequest).BeginInvoke(null, null);
                }
            }
            catch (Exception exception)
            {
                WriteException(exception.ToString());
            }
        }

        private void OnViewHistory(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            string visitorID = null;
            try
            {
                // Needs at least three arguments; with fewer the call returns silently and no
                // dialog opens.
                if ((e.Arguments != null) && (e.Arguments.Length > 2))
                {
                    // Convert.ToInt64 throws FormatException for text such as "abc", which jumps
                    // to the catch, so no dialog is shown.
                    long recordID = Convert.ToInt64(e.Arguments[0].StringValue);
                    visitorID = e.Arguments[1].StringValue;
                    long sessionID = Convert.ToInt64(e.Arguments[2].StringValue);
                    frmViewHistory history = new frmViewHistory();
                    history.VisitorID = visitorID;
                    history.SessionID = sessionID;
                    // ShowDialog blocks this handler until the history window closes, with the
                    // settings form as its owner.
                    history.ShowDialog(this.settingsForm);
                }
            }
            catch (Exception exception)
            {
                WriteException(exception.ToString());
            }
        }
    }
}
