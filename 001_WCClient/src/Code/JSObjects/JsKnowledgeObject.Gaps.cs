// JsKnowledgeObject's members the built pieces (.cs, .PageHandlers, .QuestionHandlers, .FetchState, .DeleteRequest, .ExcelExport, .ExcelImport, .RemoveAndLookupRequests) call and no file declares: written from their callers.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject
    {
        // The settings window that creates the module (the copies name it settingsForm, ownerForm, hostForm).
        private frmSetting settingsForm;

        private static void WriteException(string message)
        {
            LogHelper.Log(message);
        }

        private static void ShowErrorMessage(string message)
        {
            LogHelper.Log(message);
        }

        // The question frmQuestion handed back goes into the question list the page works on (.cs keeps it).
        private void SaveQuestion(KnowledgeQuestionItem question)
        {
            if (GetQuestion(question.id) == null)
            {
                AddQuestion(question);
            }
            else
            {
                UpsertQuestion(question);
            }
        }

        private void SaveStudyQuestion(KnowledgeQuestionItem question)
        {
            SaveQuestion(question);
        }

        // The local knowledge database follows the server (the copies call SynchKnowledge after every change).
        private void RefreshKnowledgeCache()
        {
            SynchCommonData.SynchKnowledge();
        }

        private void RefreshQuestionList()
        {
            RefreshKnowledgeCache();
        }

        private int GetQuestionSummary()
        {
            return this.QuestionItems == null ? 0 : this.QuestionItems.Count;
        }

        private int GetStudySummary()
        {
            return this.StudyItems == null ? 0 : this.StudyItems.Count;
        }

        // Script names, texts and titles the code hides behind these calls: placeholders, as Code/HiddenStrings.cs answers.
        private static string GetExportFileName() { return "#GetExportFileName"; }
        private static string GetQuestionListData() { return "#GetQuestionListData"; }
        private static string GetKnowledgeTypeData() { return "#GetKnowledgeTypeData"; }
        private static string GetQuestionAttrData() { return "#GetQuestionAttrData"; }
        private static string GetDeleteConfirmMessage() { return "#GetDeleteConfirmMessage"; }
        private static string GetDeleteConfirmTitle() { return "#GetDeleteConfirmTitle"; }
        private static string GetEditFormName() { return "#GetEditFormName"; }
        private static string GetNewEditFormName() { return "#GetNewEditFormName"; }

        // What the page is told after a delete (.QuestionHandlers HandleConfirmBoxRequest) or an edited/new question class
        // (.QuestionHandlers HandleEditFormRequest, HandleNewEditFormRequest) stands in no file.
        private void OrgListAction()
        {
            LogHelper.Log("JsKnowledgeObject.OrgListAction: stands in no file");
        }

        private void NewQuestionClassAttr()
        {
            LogHelper.Log("JsKnowledgeObject.NewQuestionClassAttr: stands in no file");
        }

        // .PageHandlers ConfirmItemAction's request: no copy holds it.
        private sealed class ItemRequest
        {
            public int id;
            public JsKnowledgeObject owner;

            internal void Execute()
            {
                LogHelper.Log("JsKnowledgeObject.ItemRequest " + id + ": stands in no file");
            }
        }

        // .PageHandlers SaveFile's export: .DeleteRequest holds its fields, .ExcelExport createExcel the export.
        private sealed partial class SaveFileRequest
        {
            internal void Execute()
            {
                Owner.createExcel(filename);
            }
        }

        // .ExcelExport createExcel tells the page through these.
        private static void ExecuteScript(Chromium.WebBrowser.ChromiumWebBrowser chromium, string script)
        {
            chromium.ExecuteJavascript(script);
        }

        private static string GetDefaultHandler() { return "#GetDefaultHandler"; }
        private static string GetAlternateHandler() { return "#GetAlternateHandler"; }

        // .RemoveAndLookupRequests LookupRequest's result: what it tells the page stands in no file.
        private sealed class LookupCallbackState
        {
            public bool success;
            public LookupRequest Request;

            internal void SendResult()
            {
                LogHelper.Log("JsKnowledgeObject.LookupRequest " + Request.RequestId + " success=" + success + ": its page call stands in no file");
            }
        }

        // .QuestionHandlers' page keys: their values stand in no file, so each answers a placeholder.
        private static class ProtocolKey
        {
            public const string JData = "#ProtocolKey.JData";
            public const string Result = "#ProtocolKey.Result";
            public const string Id = "#ProtocolKey.Id";
            public const string Org = "#ProtocolKey.Org";
            public const string QuestionAnswerType = "#ProtocolKey.QuestionAnswerType";
            public const string CurrentPage = "#ProtocolKey.CurrentPage";
            public const string PageSize = "#ProtocolKey.PageSize";
            public const string InfoTypeId = "#ProtocolKey.InfoTypeId";
            public const string InfoType = "#ProtocolKey.InfoType";
            public const string Keyword = "#ProtocolKey.Keyword";
            public const string BeginTime = "#ProtocolKey.BeginTime";
            public const string EndTime = "#ProtocolKey.EndTime";
        }

        private static class Static
        {
            internal static class JsonConvertHelp
            {
                internal static int ToInteger(object o) { return CheckData.Check_Int(o == null ? null : o.ToString()); }
                internal static string ToString(object o) { return o == null ? null : o.ToString(); }
                internal static DateTime ToDateTime(object o) { return CheckData.Check_DateTime(o == null ? null : o.ToString()); }
            }
        }

        private static class PageHelper
        {
            internal static JToken GetValueEx(JObject data, string key) { return data[key]; }
        }

        private static class Helpers
        {
            internal static class PageHelper
            {
                // The handlers run on the window's thread already.
                internal static void RunActionInvokeRequired(Action action, object a, object b) { action(); }

                // The page's address parameters stand in no file.
                internal static string GetUrlParam(string name) { return "#GetUrlParam." + name; }
            }
        }

        private static class KnowledgeConfigRepository
        {
            internal static readonly KnowledgeConfigRepository.Holder Instance = new Holder();

            internal sealed class Holder
            {
                // No file keeps a knowledge page size.
                internal readonly Config config = new Config();
            }

            internal sealed class Config
            {
                internal object pageSize = null;
            }
        }

        private static class ProgramMemory
        {
            internal static class Logger
            {
                internal static void Error(string message) { LogHelper.Log(message); }
            }

            // The cloud question service .QuestionHandlers lists from: its client and its address stand in no file.
            internal static class WCApiCloud
            {
                internal enum QuestionAnswerType { }

                internal enum QuestionType { 图文问题, 语音问题, 视频问题 }

                internal sealed class QuestionCollection
                {
                    public int TotalRecords;
                    public List<Question> Items = new List<Question>();
                }

                internal sealed class Question
                {
                    public long ID;
                    public string QuestionClassAttrGUID;
                    public DateTime CreateDate;
                    public QuestionType QuestionTypes;
                    public QuestionAnswer Answer;
                    public List<QuestionImage> Image;
                    public string MsgContent;
                    public int ReturnCount;
                    public string Statu;
                    public string Nickname;
                }

                internal sealed class QuestionAnswer
                {
                    public bool Answered;
                    public string Content;
                }

                internal sealed class QuestionImage
                {
                    public string MaterialAttachmentPath;
                }

                internal static class Init
                {
                    internal static QuestionCollection GetQuestionList(int typeid, int a, QuestionAnswerType answerType, DateTime begin, DateTime end,
                        string keyword, int pagesize, int page, int itype, int b)
                    {
                        throw new NotSupportedException("WCApiCloud.GetQuestionList: the cloud question service stands in no file");
                    }
                }
            }
        }

        // .PageHandlers ShowQuestionEditor clones the question into the editor's data (an empty object for a new question).
        private static class Utils
        {
            internal static object Clone(object o) { return o == null ? new JObject() : JObject.FromObject(o); }
        }

        private static class WCUtils
        {
            internal static JToken GetJson(object o) { return JToken.FromObject(o); }
        }
    }
}
