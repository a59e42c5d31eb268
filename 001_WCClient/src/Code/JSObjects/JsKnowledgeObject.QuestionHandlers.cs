/*
 * Handles requests that the knowledge settings page sends from JavaScript, through Chromium V8
 * handler events, about questions. Each handler reads the JSON arguments the page sends, may show
 * a modal WinForms dialog owned by settingsForm, and then saves, deletes or queries questions. It
 * sends the results back by running script in the browser. Every handler wraps its whole body in a
 * try/catch that logs the exception and returns nothing to the page, so a failure shows up only in
 * the log. Follow-up work such as repository calls, cloud queries and reloading the page lists
 * runs inside PageHelper.RunActionInvokeRequired after any dialog has closed.
 */
using System;
using System.Linq;
using Chromium.Remote.Event;
using WCClient.Forms;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    //JS->C#
    public partial class JsKnowledgeObject : JSObject
    {
        /// <summary>
        /// Ignores the page's arguments. It shows frmQuestion with the current knowledge types and,
        /// on confirmation, saves the entered question. It then runs two scripts and calls
        /// RefreshQuestionList so the page shows the new entry.
        /// </summary>
        void HandleQuestionRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject obj = null;
                bool editResult;
                JObject JResult;
                KnowledgeQuestionItem question;
                frmQuestion frmaqw = new frmQuestion();
                obj = new JObject();
                // When knowledgeTypeItems is null the dialog receives a null JData token rather
                // than an empty list, so frmQuestion must cope with having no type list.
                obj.Add(ProtocolKey.JData, knowledgeTypeItems == null ? null : JToken.FromObject(knowledgeTypeItems));
                obj.Add(ProtocolKey.Result, 0);
                frmaqw.JData = obj;
                // ShowDialog blocks until the dialog closes. Any result other than OK, such as
                // Cancel or closing the window, returns before anything is saved.
                editResult = frmaqw.ShowDialog(settingsForm) == System.Windows.Forms.DialogResult.OK;
                if (!editResult) return;
                JResult = frmaqw.JResult;
                if (JResult == null) return;
                // The dialog result is round-tripped through JSON text, so its property names must
                // match how KnowledgeQuestionItem deserializes. Properties that are absent keep
                // their default values.
                question = Newtonsoft.Json.JsonConvert.DeserializeObject<KnowledgeQuestionItem>(JResult.ToString());
                SaveQuestion(question);
                // The compact JSON of JResult fills the function slot of "{0}({1});" and the empty
                // string fills the argument slot, so the script sent to the frame named "main" has
                // the form "<json>();".
                settingsForm.Chromium.Browser.GetFrame("main").ExecuteJavaScript(string.Format("{0}({1});", JResult.ToString(Newtonsoft.Json.Formatting.None), ""), string.Empty, 0);
                // The string from GetQuestionListData is placed in front of "()", so it must be a
                // callable script expression. This call goes through the Chromium control's
                // ExecuteJavascript rather than looking up a frame.
                settingsForm.Chromium.ExecuteJavascript(string.Format("{0}({1});", GetQuestionListData(), ""));
                RefreshQuestionList();
            }
            catch (Exception ex) { ProgramMemory.Logger.Error("WorkForm.ExecuteMacro Exception: " + ex.ToString()); }
        }

        /// <summary>
        /// Asks for confirmation before deleting the question whose id is the first argument. If
        /// there are no arguments or the id is 0, it returns before any dialog is shown.
        /// </summary>
        void HandleConfirmBoxRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // The argument is converted by JsonConvertHelp.ToInteger first, and an id of 0
                    // is then treated as "nothing selected".
                    int id = Convert.ToInt32(Static.JsonConvertHelp.ToInteger(((object[])e.Arguments)[0]));
                    if (id == 0) return;
                    var frmas = new WCClient.Forms.frmConfirmBox(GetDeleteConfirmMessage(), GetDeleteConfirmTitle(), 180, 400);
                    if (frmas.ShowDialog(settingsForm) != System.Windows.Forms.DialogResult.OK) return;
                    // Deletion runs before OrgListAction, so the reloaded list already leaves out
                    // the deleted question.
                    Helpers.PageHelper.RunActionInvokeRequired(() =>
                    {
                        WCClient.Repository.KnowledgeRepository repository = new WCClient.Repository.KnowledgeRepository();
                        repository.DelQuestionInfo(id);
                        OrgListAction();
                    }, null, null);
                }
            }
            catch (Exception ex) { ProgramMemory.Logger.Error("WorkForm.ExecuteMacro Exception: " + ex.ToString()); }
        }

        /// <summary>
        /// Opens frmEditForm for an existing item described by the first argument, which is a JSON
        /// object. A confirmed, non-empty result triggers NewQuestionClassAttr. Arguments are not
        /// null-checked here, so a call with no argument throws and is only logged.
        /// </summary>
        void HandleEditFormRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                WCClient.Forms.frmEditForm frm;
                JObject editData;
                bool editResult;
                editData = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                if (editData == null) return;

                // The title is GetEditFormName followed by the item's id. For example, a name
                // "Edit " and id 12 give "Edit 12". A missing id makes GetValueEx(...).ToString()
                // throw, and the catch below logs it.
                frm = new WCClient.Forms.frmEditForm(string.Concat(GetEditFormName(), PageHelper.GetValueEx(editData, ProtocolKey.Id).ToString()), ProtocolKey.Org, 210, 450);
                frm.JSource = editData;
                editResult = frm.ShowDialog(settingsForm) == System.Windows.Forms.DialogResult.OK;
                if (!editResult) return;
                var JResult = frm.JResult;

                // An empty result object is handled the same way as Cancel, so nothing is
                // refreshed.
                if (JResult == null || JResult.Count == 0) return;
                Helpers.PageHelper.RunActionInvokeRequired(() =>
                {
                    NewQuestionClassAttr();
                }, null, null);
            }
            catch (Exception ex) { ProgramMemory.Logger.Error("WorkForm.ExecuteMacro Exception: " + ex.ToString()); }
        }

        /// <summary>
        /// Same flow as HandleEditFormRequest but for a new item. No page data is passed in, and
        /// only a null result stops the refresh, so an empty result object still calls
        /// NewQuestionClassAttr.
        /// </summary>
        void HandleNewEditFormRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                bool editResult;
                WCClient.Forms.frmEditForm frm = new WCClient.Forms.frmEditForm(GetNewEditFormName(), ProtocolKey.Org, 210, 450);
                editResult = frm.ShowDialog(settingsForm) == System.Windows.Forms.DialogResult.OK;
                if (!editResult) return;
                var JResult = frm.JResult;
                if (JResult == null) return;
                Helpers.PageHelper.RunActionInvokeRequired(() =>
                {
                    NewQuestionClassAttr();
                }, null, null);
            }
            catch (Exception ex) { ProgramMemory.Logger.Error("WorkForm.ExecuteMacro Exception: " + ex.ToString()); }
        }

        /// <summary>
        /// Turns a preset period chosen on the page into a date range. It queries one page of
        /// questions from the cloud API, reshapes each item for display and passes the list to the
        /// page's QuestionList function.
        /// </summary>
        void HandleDateRangeRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data;
                    DateTime begin, end;
                    int index;
                    data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                    if (data == null) return;
                    // Maps the "date" index to how far back the range reaches: 1 is 15 days, 2 is
                    // 30 days, 3 is 180 days and 4 is one year. Any other value, including 0 or a
                    // missing key, keeps the 7-day default.
                    index = Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, "date"));
                    begin = DateTime.Now.AddDays(-7);
                    end = DateTime.Now;

                    if (index == 1)
                        begin = end.AddDays(-15);
                    else if (index == 2)
                        begin = end.AddDays(-30);
                    else if (index == 3)
                        begin = end.AddDays(-180);
                    else if (index == 4)
                        begin = end.AddYears(-1);

                    // Widens the range to whole days. For example, with index 2 and the current
                    // time 14:30, begin becomes 00:00:00 thirty days earlier and end becomes
                    // 23:59:59 today.
                    begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                    end = new DateTime(end.Year, end.Month, end.Day, 23, 59, 59);

                    Helpers.PageHelper.RunActionInvokeRequired(() =>
                    {
                        // The page size comes from KnowledgeConfigRepository's config, not from
                        // the request. Status, keyword, page, type and itype are read from the
                        // captured data object when the action runs.
                        ProgramMemory.WCApiCloud.QuestionCollection list = ProgramMemory.WCApiCloud.Init.GetQuestionList(0, 0,
                            (ProgramMemory.WCApiCloud.QuestionAnswerType)Static.JsonConvertHelp.ToInteger(data["status"]),
                            begin, end,
                            Static.JsonConvertHelp.ToString(data["keyword"]),
                            Convert.ToInt32(KnowledgeConfigRepository.Instance.config.pageSize),
                            Static.JsonConvertHelp.ToInteger(data["page"]),
                            Static.JsonConvertHelp.ToInteger(data["type"]),
                            Static.JsonConvertHelp.ToInteger(data["itype"]));

                        // Builds display rows. type is 0, 1 or 2 for the three named question
                        // kinds and 3 for anything else. distype is 1 when answered, and reply is
                        // "/" when unanswered. i is the first image's attachment path or "".
                        // idelete is 0 only for the class attribute GUID "5001". screturnNum,
                        // ftime, htype and num are fixed values.
                        var item = list.Items.Select((p) =>
                          new
                          {
                              name = p.QuestionClassAttrGUID,
                              id = p.ID,
                              num = "问题",
                              time = p.CreateDate.ToString("yyyy-MM-dd"),
                              subtime = p.CreateDate.ToString("yyyy-MM-dd HH:mm"),
                              type = p.QuestionTypes == ProgramMemory.WCApiCloud.QuestionType.图文问题 ? 0 : p.QuestionTypes == ProgramMemory.WCApiCloud.QuestionType.语音问题 ? 1 : p.QuestionTypes == ProgramMemory.WCApiCloud.QuestionType.视频问题 ? 2 : 3,
                              distype = p.Answer.Answered ? 1 : 0,

                              i = (p.Image != null && p.Image.Count() > 0) ? p.Image.First().MaterialAttachmentPath : "",
                              content = p.MsgContent,
                              reply = p.Answer.Answered ? p.Answer.Content : "/",
                              screturnNum = 3,
                              sreturnNum = p.ReturnCount.ToString(),
                              ftime = "2天",
                              htype = 0,
                              uname = p.Nickname,
                              idelete = (p.QuestionClassAttrGUID == "5001" ? 0 : 1)
                          }).ToList();
                        // Refreshes the question class attributes before the list is sent, so both
                        // updates happen in the same action.
                        NewQuestionClassAttr();
                        // Produces "QuestionList(JSON.parse(<rows>),<cb>);" where <cb> is the
                        // "Callback" URL parameter inserted as raw script text.
                        settingsForm.Chromium.Browser.GetMainFrame().ExecuteJavaScript(string.Format("{0}(JSON.parse({1}),{2});", "QuestionList", Newtonsoft.Json.JsonConvert.SerializeObject(item), Helpers.PageHelper.GetUrlParam("Callback")), string.Empty, 0);
                    }, null, null);
                }
            }
            catch (Exception ex) { ProgramMemory.Logger.Error("WorkForm.ExecuteMacro Exception: " + ex.ToString()); }
        }

        /// <summary>
        /// Handles paging for the question list with an optional answer-type filter, type id and
        /// keyword and no date bounds. The query always runs, but results reach the page only when
        /// the answer type is 1.
        /// </summary>
        void HandlePagingRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data;
                    int typeid;
                    int pagesize = 0, currpage = 0;
                    int loadtype = 0;
                    int recordcount;

                    string keyWord = null;
                    data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                    if (data == null) return;

                    loadtype = 0;
                    // If the answer-type key is missing, loadtype stays 0, and the query below
                    // then sends nothing to the page.
                    if (PageHelper.GetValueEx(data, ProtocolKey.QuestionAnswerType) != null)
                    {
                        loadtype = Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, ProtocolKey.QuestionAnswerType));
                    }
                    currpage = Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, ProtocolKey.CurrentPage));
                    pagesize = Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, ProtocolKey.PageSize));
                    typeid = Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, ProtocolKey.InfoTypeId));
                    keyWord = (string)Static.JsonConvertHelp.ToString(PageHelper.GetValueEx(data, ProtocolKey.Keyword));
                    recordcount = 0;

                    Helpers.PageHelper.RunActionInvokeRequired(() =>
                    {
                        // itype is read from data inside the action, whereas the other filters
                        // were read before it.
                        int itype = Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, ProtocolKey.InfoType));
                        // Passing DateTime.MinValue for both bounds stands for "no date filter" in
                        // this call.
                        var temp = ProgramMemory.WCApiCloud.Init.GetQuestionList(typeid, 0, (ProgramMemory.WCApiCloud.QuestionAnswerType)loadtype, DateTime.MinValue, DateTime.MinValue, keyWord, pagesize, currpage, itype, 0);
                        recordcount = temp.TotalRecords;
                        // Uses the same row shape as the date-range handler plus state, which is
                        // set to "采纳" when Statu is "1". Select is lazy, so the rows are only
                        // built if SerializeObject enumerates them below.
                        var item = temp.Items.Select((p) =>
                          new
                          {
                              id = p.ID,
                              num = "问题",
                              name = p.QuestionClassAttrGUID,
                              time = p.CreateDate.ToString("yyyy-MM-dd"),
                              subtime = p.CreateDate.ToString("yyyy-MM-dd HH:mm"),
                              type = p.QuestionTypes == ProgramMemory.WCApiCloud.QuestionType.图文问题 ? 0 : p.QuestionTypes == ProgramMemory.WCApiCloud.QuestionType.语音问题 ? 1 : p.QuestionTypes == ProgramMemory.WCApiCloud.QuestionType.视频问题 ? 2 : 3,
                              distype = p.Answer.Answered ? 1 : 0,
                              i = (p.Image != null && p.Image.Count() > 0) ? p.Image.First().MaterialAttachmentPath : "",

                              content = p.MsgContent,
                              reply = p.Answer.Answered ? p.Answer.Content : "/",
                              screturnNum = 3,
                              sreturnNum = p.ReturnCount == 0 ? "0" : p.ReturnCount.ToString(),
                              ftime = "2天",
                              state = p.Statu == "1" ? "采纳" : "",
                              htype = 0,
                              uname = p.Nickname,
                              idelete = p.QuestionClassAttrGUID == "5001" ? 0 : 1
                          });
                        // For any loadtype other than 1, the page receives nothing even though the
                        // query ran.
                        if (loadtype == 1)
                            settingsForm.Chromium.Browser.GetMainFrame().ExecuteJavaScript(string.Format("{0}(JSON.parse({1}),{2});", "QuestionList", Newtonsoft.Json.JsonConvert.SerializeObject(
                        item), Helpers.PageHelper.GetUrlParam("Callback")), string.Empty, 0);
                    }, null, null);
                }
            }
            catch (Exception ex) { ProgramMemory.Logger.Error("WorkForm.ExecuteMacro Exception: " + ex.ToString()); }
        }

        /// <summary>
        /// Queries a page of questions for a begin/end time range sent by the page. If the range is
        /// unusable, it falls back to the last 7 days. Items are sent unchanged to QuestionList.
        /// </summary>
        void HandleTimeRangeRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data;
                    int currpage, pagesize;
                    int recordcount;
                    string beginText, endText;
                    DateTime begintime, endtime;
                    data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
                    if (data == null) return;
                    currpage = Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, ProtocolKey.CurrentPage));
                    pagesize = Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, ProtocolKey.PageSize));
                    beginText = (string)Static.JsonConvertHelp.ToString(PageHelper.GetValueEx(data, ProtocolKey.BeginTime));
                    endText = (string)Static.JsonConvertHelp.ToString(PageHelper.GetValueEx(data, ProtocolKey.EndTime));

                    begintime = DateTime.Now.AddDays(-7);
                    endtime = DateTime.Now;
                    if (!string.IsNullOrEmpty(beginText) && !string.IsNullOrEmpty(beginText))
                    {
                        // The page's range is used only if both times parse to something other
                        // than DateTime.MinValue, end is after begin, and the gap is at most 90
                        // days. For example, 9 days apart is kept, while 100 days apart or a
                        // reversed pair silently falls back to the default range.
                        if (Static.JsonConvertHelp.ToDateTime(beginText) != DateTime.MinValue
                            && Static.JsonConvertHelp.ToDateTime(endText) != DateTime.MinValue
                            && Static.JsonConvertHelp.ToDateTime(endText) > Static.JsonConvertHelp.ToDateTime(beginText))
                        {
                            TimeSpan span = Static.JsonConvertHelp.ToDateTime(endText) - Static.JsonConvertHelp.ToDateTime(beginText);
                            if (span.TotalDays <= 90)
                            {
                                begintime = Static.JsonConvertHelp.ToDateTime(beginText);
                                endtime = Static.JsonConvertHelp.ToDateTime(endText);
                            }
                        }
                    }

                    // As in HandleDateRangeRequest, begin is set to the start of its day and end
                    // to the last second of its day.
                    begintime = new DateTime(begintime.Year, begintime.Month, begintime.Day, 0, 0, 0);
                    endtime = new DateTime(endtime.Year, endtime.Month, endtime.Day, 23, 59, 59);
                    recordcount = 0;

                    Helpers.PageHelper.RunActionInvokeRequired(() =>
                    {
                        // Unlike the other list handlers, list.Items is serialized as returned, so
                        // the page receives the API item's own property names rather than the
                        // display rows.
                        var list = ProgramMemory.WCApiCloud.Init.GetQuestionList(0, 0,
                            (ProgramMemory.WCApiCloud.QuestionAnswerType)Static.JsonConvertHelp.ToInteger(PageHelper.GetValueEx(data, ProtocolKey.QuestionAnswerType)),
                            begintime, endtime,
                            (string)Static.JsonConvertHelp.ToString(PageHelper.GetValueEx(data, ProtocolKey.Keyword)),
                            pagesize, currpage, 0, 0);
                        recordcount = list.TotalRecords;
                        settingsForm.Chromium.Browser.GetMainFrame().ExecuteJavaScript(string.Format("{0}(JSON.parse({1}),{2});", "QuestionList", Newtonsoft.Json.JsonConvert.SerializeObject(list.Items), Helpers.PageHelper.GetUrlParam("Callback")), string.Empty, 0);
                    }, null, null);
                }
            }
            catch (Exception ex) { ProgramMemory.Logger.Error("WorkForm.ExecuteMacro Exception: " + ex.ToString()); }
        }

        /// <summary>
        /// Runs the string from GetKnowledgeTypeData followed by "()" through the Chromium control.
        /// </summary>
        void ExecuteMainFrameScriptOne()
        {
            settingsForm.Chromium.ExecuteJavascript(string.Format("{0}({1});", GetKnowledgeTypeData(), ""));
        }

        /// <summary>
        /// Runs the string from GetQuestionAttrData followed by "()".
        /// </summary>
        void ExecuteMainFrameScriptTwo()
        {
            settingsForm.Chromium.ExecuteJavascript(string.Format("{0}({1});", GetQuestionAttrData(), ""));
        }

        /// <summary>
        /// Runs the same script as ExecuteMainFrameScriptTwo, so calling either one has the same
        /// effect.
        /// </summary>
        void ExecuteMainFrameScriptThree()
        {
            settingsForm.Chromium.ExecuteJavascript(string.Format("{0}({1});", GetQuestionAttrData(), ""));
        }
    }
}
