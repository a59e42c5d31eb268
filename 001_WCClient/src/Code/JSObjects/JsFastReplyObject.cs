/*
 * Exposes a set of functions to the embedded Chromium page and keeps an in-memory reply
 * collection, `currentReply`, that the private helpers here edit. Each handler shown here takes a
 * JSON string as its first argument and reads the fields it needs from it. It then fills a small
 * work object that points back to this instance through `Owner`. Any file dialog runs on the
 * calling thread first, and the work itself is started asynchronously with `BeginInvoke`, so the
 * page call returns before that work finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using System.Runtime.CompilerServices;
using WCClient.Code.Models;
using WCClient.Code.Log4Net;
using WCClient.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 用于监视一些交互用的自定义回复内容。 
    /// </summary>
    public partial class JsFastReplyObject : JSObject
    {
        /// <summary>
        /// Starts as null and is created lazily by the Add helpers. The save handler refuses to run
        /// while it is still null, and the Remove, Rename and Update helpers silently do nothing in
        /// that case.
        /// </summary>
        private ReplyContent currentReply = null;

        /// <summary>
        /// Binds each function name to its handler, so the page can call
        /// `TestReplyForReceive(json)` and the others by name. The other names are looked up
        /// through `GetStringResource`, so their text is not visible here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal JsFastReplyObject(frmSetting frm)
        {
            this.settingForm = frm;
            this.AddFunction(GetStringResource(110240)).Execute += OnReplyIndexExecute;
            this.AddFunction(GetStringResource(141788)).Execute += OnReplyFilterExecute;
            this.AddFunction(GetStringResource(142806)).Execute += OnReplyArrayExecute;
            this.AddFunction(GetStringResource(141806)).Execute += OnReplyDataExecute;
            this.AddFunction(GetStringResource(142830)).Execute += OnReplyCheckExecute;
            this.AddFunction(GetStringResource(142850)).Execute += OnReplyIntExecute;
            this.AddFunction(GetStringResource(142876)).Execute += OnFastReplyExecute;
            this.AddFunction(GetStringResource(142898)).Execute += HandleOpenFileEvent;
            this.AddFunction(GetStringResource(142924)).Execute += HandleSaveFileEvent;
            this.AddFunction("TestReplyForReceive").Execute += HandleReplyEvent;
        }

        /// <summary>
        /// Expects JSON with `id1`, `seq1`, `id2`, `seq2` and `kind`. A missing key converts to 0,
        /// so that pair is rejected by the check below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleReplyEvent(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                PendingReplyState state = new PendingReplyState();
                state.Owner = this;
                //提取前端传来的关于自动回复的一对请求信息编号
                JObject xReq = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (xReq != null)
                {
                    state.FirstId = Convert.ToInt64(xReq["id1"]);
                    state.FirstSeq = Convert.ToInt32(xReq["seq1"]);
                    state.SecondId = Convert.ToInt64(xReq["id2"]);
                    state.SecondSeq = Convert.ToInt32(xReq["seq2"]);

                    //两个编号都有效且互不相同、序号也都有效时才发送。
                    if (state.FirstId > 0 && state.SecondId > 0 && state.FirstId != state.SecondId
                        && state.FirstSeq >= 0 && state.SecondSeq >= 0)
                    {
                        // `kind` is read only after validation, so an invalid request never
                        // touches it.
                        state.kind = Convert.ToInt32(xReq["kind"]);
                        // Runs the send on a pool thread without waiting. Exceptions thrown there
                        // are not caught by the surrounding catch, which only covers parsing and
                        // validation.
                        new Action(state.SendFastReply).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log4NetHelper.Error("OnBindImagesInSessions 自动回复出现错误" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSaveFileEvent(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ReplyAccessors state = new ReplyAccessors();
            state.Owner = this;
            // With nothing loaded to export, the handler only runs a script in the settings form's
            // browser and shows no dialog.
            if (currentReply == null)
            {
                ExecuteJavascript(GetChromiumBrowser(settingForm), (string)GetStringResource(40680) + GetAppContext() + GetStringResource(7358));
                return;
            }
            JObject xReq = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            // A request without `kind` is ignored without any feedback to the page.
            if (xReq != null && !(xReq["kind"] == null))
            {
                state.kind = Convert.ToInt32(xReq["kind"]);
                // The modal dialog blocks the calling thread until the user closes it. Only the
                // export work after OK is moved off that thread.
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                SetFileDialogFilter(saveFileDialog, GetDialogHelper());
                saveFileDialog.FileName = (string)GetSettingValue() + GetStringResource(35810);
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    state.filename = saveFileDialog.FileName;
                    new Action(state.BuildReplyDataSet).BeginInvoke(null, null);
                }
            }
        }

        /// <summary>
        /// Same request shape as saving, but `isource` and `imode` are also read. These are read
        /// only after the user picks a file, and a missing key becomes 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleOpenFileEvent(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ReplayImportTask task = new ReplayImportTask();
            task.Owner = this;
            JObject xReq = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            if (xReq != null && !(xReq["kind"] == null))
            {
                System.Windows.Forms.OpenFileDialog newDialog = new System.Windows.Forms.OpenFileDialog();
                SetFileDialogFilter(newDialog, GetDialogHelper());

                if (newDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    task.filename = newDialog.FileName;
                    task.kind = Convert.ToInt32(xReq["kind"]);
                    task.isource = Convert.ToInt32(xReq["isource"]);
                    task.imode = Convert.ToInt32(xReq["imode"]);
                    new Action(task.ImportAndSubmit).BeginInvoke(null, null);
                }
            }
        }

        /// <summary>
        /// Walks the list backwards so that `RemoveAt` does not shift unvisited entries. This
        /// removes every entry with a matching id, not just the first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveReplyType(long id)
        {
            if (currentReply == null || currentReply.ReplyTypeList == null)
            {
                return;
            }
            for (int i = currentReply.ReplyTypeList.Count - 1; i >= 0; i--)
            {
                if (GetReplyTypeId(currentReply.ReplyTypeList[i]) == id)
                {
                    currentReply.ReplyTypeList.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Creates the container and the list on first use, then appends. Duplicate ids are not
        /// checked for.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddReplyType(ReplyTypeItem item)
        {
            if (currentReply == null)
            {
                currentReply = new ReplyContent();
            }
            if (currentReply.ReplyTypeList == null)
            {
                currentReply.ReplyTypeList = new List<ReplyTypeItem>();
            }
            currentReply.ReplyTypeList.Add(item);
        }

        /// <summary>
        /// Renames every entry whose id matches, so duplicate ids all receive the new name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenameReplyType(long id, string name)
        {
            if (currentReply == null || currentReply.ReplyTypeList == null)
            {
                return;
            }
            for (int i = 0; i < currentReply.ReplyTypeList.Count; i++)
            {
                if (GetReplyTypeId(currentReply.ReplyTypeList[i]) == id)
                {
                    SetReplyTypeName(currentReply.ReplyTypeList[i], name);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddReplyItem(ReplyItem item)
        {
            if (currentReply == null)
            {
                currentReply = new ReplyContent();
            }
            if (currentReply.ReplyItemList == null)
            {
                currentReply.ReplyItemList = new List<ReplyItem>();
            }
            currentReply.ReplyItemList.Add(item);
        }

        /// <summary>
        /// Unlike the rename helper, this stops at the first matching id. Later duplicates keep
        /// their old title and content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateReplyItem(long id, string title, string content)
        {
            if (currentReply == null || currentReply.ReplyItemList == null)
            {
                return;
            }
            for (int i = 0; i < currentReply.ReplyItemList.Count; i++)
            {
                if (GetReplyId(currentReply.ReplyItemList[i]) == id)
                {
                    SetReplyTitle(currentReply.ReplyItemList[i], title);
                    SetReplyContent(currentReply.ReplyItemList[i], content);
                    return;
                }
            }
        }

        /// <summary>
        /// Iterates backwards for the same reason as `RemoveReplyType`, removing all items with the
        /// given id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveReplyItem(long id)
        {
            if (currentReply == null || currentReply.ReplyItemList == null)
            {
                return;
            }
            for (int i = currentReply.ReplyItemList.Count - 1; i >= 0; i--)
            {
                if (GetReplyId(currentReply.ReplyItemList[i]) == id)
                {
                    currentReply.ReplyItemList.RemoveAt(i);
                }
            }
        }
    }
}
