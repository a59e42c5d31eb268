/*
 * Handlers that page JavaScript calls through the Chromium V8 bridge for the knowledge and
 * question settings screens. Each one reads its first argument as a string and checks it, then
 * usually shows a dialog that is modal to settingsForm. After that it either saves and refreshes
 * the page itself, or fills a request object with Owner set to this object and starts that
 * object's method in the background. Every handler catches its own exceptions and passes the text
 * to ShowErrorMessage, so no error goes back to the page.
 */
using System;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject : JSObject
    {
        private void ShowQuestionDialog(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // A non-numeric argument makes Convert throw, and the catch block below
                    // reports it.
                    long StudyID = Convert.ToInt64(e.Arguments[0].StringValue);
                    //获得章节信息
                    KnowledageStudyItem item = FindStudy(StudyID);
                    // An unknown study id ends the handler quietly, with no dialog and no message.
                    if (item == null)
                    {
                        return;
                    }

                    frmQuestion frm = new frmQuestion();
                    // The dialog receives its input only through JData. typelist is null when the
                    // type list isn't loaded, and selecttype always starts at 0.
                    JObject data = new JObject();
                    //获得知识点列表
                    data.Add("typelist", knowledgeTypeItems == null ? null : WCUtils.GetJson(knowledgeTypeItems));
                    //获得选中的考试类型
                    data.Add("selecttype", 0);
                    data.Add("studyitem", WCUtils.GetJson(item));
                    data.Add("studyid", StudyID);
                    frm.JData = data;

                    // The dialog is modal to settingsForm, so the page stays blocked until the user
                    // closes it. Only OK leads to a save, a page refresh and a cache rebuild.
                    if (frm.ShowDialog(settingsForm) == DialogResult.OK)
                    {
                        JObject jObject = frm.JResult;
                        // OK with no result counts as a cancel, so nothing is saved and the page
                        // is not refreshed.
                        if (jObject == null)
                        {
                            return;
                        }

                        // The dialog's result is turned back into a typed question by serializing
                        // it to text and deserializing that text.
                        KnowledgeQuestionItem question = JsonConvert.DeserializeObject<KnowledgeQuestionItem>(jObject.ToString());
                        SaveStudyQuestion(question);
                        // The id goes into the script as a plain number, so study 42 becomes
                        // "ReloadData(42)" and runs in the frame named main. The summary below is
                        // pushed to the top-level page.
                        settingsForm.Chromium.Browser.GetFrame("main").ExecuteJavascript("ReloadData(" + StudyID + ")");
                        settingsForm.Chromium.ExecuteJavascript("RefreshSummary(" + GetStudySummary() + ")");
                        // The cache is rebuilt only after the save and both page updates.
                        RefreshKnowledgeCache();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("获得知识点列表" + ex.ToString());
            }
        }

        private void ConfirmAndDelete(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    DeleteRequest request = new DeleteRequest();
                    request.Owner = this;
                    // ids is passed through unparsed, exactly as the page sent it. Only an empty
                    // or null value stops the handler here.
                    request.ids = e.Arguments[0].StringValue;
                    if (string.IsNullOrEmpty(request.ids))
                    {
                        return;
                    }

                    // The confirmation is modal to settingsForm. Any result other than OK cancels the
                    // operation without deleting anything.
                    if (new frmConfirmBox("确认", "不可恢复，确认放弃？", 180, 400).ShowDialog(settingsForm) != DialogResult.OK)
                    {
                        return;
                    }

                    // BeginInvoke runs FetchKnowledge on a thread-pool thread, and the handler
                    // returns without waiting. Exceptions thrown inside the request never reach
                    // this catch block.
                    new Action(request.FetchKnowledge).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("删除知识点问题" + ex.ToString());
            }
        }

        private void SaveFile(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // This handler ignores e.Arguments and works no matter what the page passes.
                SaveFileRequest request = new SaveFileRequest();
                request.Owner = this;
                SaveFileDialog sfd = new SaveFileDialog();
                sfd.InitialDirectory = Application.StartupPath;
                // The suggested name is GetExportFileName plus ".xml", and the dialog opens in the
                // application folder. This dialog is shown without settingsForm as its owner.
                sfd.FileName = GetExportFileName() + ".xml";
                if (sfd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                request.filename = sfd.FileName;
                // The chosen path is stored before the background call starts, because Execute
                // reads it from the request.
                new Action(request.Execute).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                ShowErrorMessage("导出知识点问题" + ex.ToString());
            }
        }

        private void OpenFile(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // No file filter is set, so any file the user picks is handed to
                // ImportKnowledgeData on a background thread.
                OpenFileRequest request = new OpenFileRequest();
                request.Owner = this;
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.InitialDirectory = Application.StartupPath;
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                request.filename = ofd.FileName;
                new Action(request.ImportKnowledgeData).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                ShowErrorMessage("导入知识点问题" + ex.ToString());
            }
        }

        private void ConfirmAndRemoveItems(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ConfirmRemoveRequest request = new ConfirmRemoveRequest();
                    request.Owner = this;
                    // This follows the same path as ConfirmAndDelete, but uses a
                    // ConfirmRemoveRequest.
                    request.ids = e.Arguments[0].StringValue;
                    if (string.IsNullOrEmpty(request.ids))
                    {
                        return;
                    }

                    if (new frmConfirmBox("确认", "不可恢复，确认放弃？", 180, 400).ShowDialog(settingsForm) != DialogResult.OK)
                    {
                        return;
                    }

                    new Action(request.FetchKnowledge).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("移除知识点问题" + ex.ToString());
            }
        }

        private void LookupItemById(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    LookupRequest request = new LookupRequest();
                    request.Owner = this;
                    // Convert turns a null string into 0, and 0 is then treated as "no item", so
                    // nothing is started.
                    request.RequestId = Convert.ToInt32(e.Arguments[0].StringValue);
                    if (request.RequestId == 0)
                    {
                        return;
                    }

                    // No confirmation is asked before this lookup, unlike the delete and remove
                    // handlers.
                    new Action(request.FetchData).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("获得知识点问题" + ex.ToString());
            }
        }

        private void ConfirmItemAction(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ItemRequest request = new ItemRequest();
                    // This request type uses the lowercase members owner and id.
                    request.owner = this;
                    request.id = Convert.ToInt32(e.Arguments[0].StringValue);
                    if (request.id == 0)
                    {
                        return;
                    }

                    if (new frmConfirmBox("确认", "不可恢复，确认放弃？", 180, 400).ShowDialog(settingsForm) != DialogResult.OK)
                    {
                        return;
                    }

                    // Execute runs in the background only after the user presses OK in the
                    // confirmation box.
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("获得知识点问题" + ex.ToString());
            }
        }

        private void ShowQuestionEditor(Object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // If no argument is given, question stays null and the editor opens without an
                // item being looked up.
                KnowledgeQuestionItem question = null;
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    int id = Convert.ToInt32(e.Arguments[0].StringValue);
                    // An id of 0, or an id that GetQuestion can't find, closes the handler before
                    // any dialog appears.
                    if (id == 0)
                    {
                        return;
                    }

                    question = GetQuestion(id);
                    if (question == null)
                    {
                        return;
                    }
                }

                frmQuestion frm = new frmQuestion();
                // Clone must return a JObject, otherwise the cast throws and the catch block
                // reports the error.
                frm.JData = (JObject)Utils.Clone(question);
                // JObject.Add throws if the clone already has a typelist property, so the data
                // passed in must not contain that key.
                frm.JData.Add("typelist", knowledgeTypeItems == null ? null : WCUtils.GetJson(knowledgeTypeItems));
                if (frm.ShowDialog(settingsForm) == DialogResult.OK)
                {
                    JObject jObject = frm.JResult;
                    if (jObject == null)
                    {
                        return;
                    }

                    SaveQuestion(JsonConvert.DeserializeObject<KnowledgeQuestionItem>(jObject.ToString()));
                    // Formatting.None keeps the JSON on one line, so it fits as a literal
                    // argument; {"id":5} becomes "UpdateQuestion({"id":5});".
                    settingsForm.Chromium.Browser.GetFrame("main").ExecuteJavascript("UpdateQuestion(" + jObject.ToString(Formatting.None) + ");");
                    // This handler refreshes the summary with GetQuestionSummary, where
                    // ShowQuestionDialog uses GetStudySummary.
                    settingsForm.Chromium.ExecuteJavascript("RefreshSummary(" + GetQuestionSummary() + ")");
                    RefreshKnowledgeCache();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage("编辑知识点问题" + ex.ToString());
            }
        }
    }
}
