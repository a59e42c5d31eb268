/*
 * Exposes a set of named functions to JavaScript running in a Chromium browser and answers them
 * from C#. The constructor binds each JavaScript name to one handler method. Most handlers shown
 * here follow one pattern: they parse the first argument as JSON into a JObject, put it in a
 * nested task object together with a back-reference to this instance, and start that task's Run on
 * a thread-pool thread so the browser call returns at once. The mass-task export also asks the
 * user for a file first and sets the page's progress display before it starts. The canRun flag is
 * shared state that the stop handler clears.
 */
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using WCClient.Forms;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatQiyeObject : JSObject
    {
        /// <summary>
        /// Starts true; wechatqiyestop is the only shown code that changes it, setting it to false.
        /// Tasks get this instance as owner, so a running task can read the flag through it.
        /// </summary>
        private bool canRun = true;
        /// <summary>
        /// Each AddFunction call adds a function with that exact name to the object seen by page
        /// script. The paired handler then runs whenever the page calls that name. The names must
        /// match what the page's JavaScript calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public JsWeChatQiyeObject(frmSetting frmSetting)
        {
            // Stored before any handler can run, because handlers reach the page through this
            // form's chromiumWebBrowser1, for example to call setprogress.
            this.settingForm = frmSetting;
            this.AddFunction("wechatqiyegetmasstask").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetmasstask);
            this.AddFunction("wechatqiyegetsendmsglist").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetsendmsglist);
            this.AddFunction("wechatqiyegetmasstaskinfo").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetmasstaskinfo);
            this.AddFunction("wechatqiyeinitmasstask2").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeinitmasstask2);
            this.AddFunction("wechatqiyeinitmasstask").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeinitmasstask);
            this.AddFunction("wechatqiyedelmasstask").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyedelmasstask);
            this.AddFunction("wechatqiyegetmasstaskexportuser").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetmasstaskexportuser);
            this.AddFunction("wechatqiyegetseleterlist").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetseleterlist);
            this.AddFunction("wechatqiyegetmasstasklist").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetmasstasklist);
            this.AddFunction("wechatqiyestop").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyestop);
            this.AddFunction("wechatqiyeuploaduserlist").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeuploaduserlist);
            this.AddFunction("wechatqiyeuploadmediaimage").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeuploadmediaimage);
            this.AddFunction("wechatqiyeuploadmediavideo").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeuploadmediavideo);
            this.AddFunction("wechatqiyeuploadmediafile").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeuploadmediafile);
            this.AddFunction("wechatqiyendladdmasstask").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyendladdmasstask);
            this.AddFunction("wechatqiyesoltask").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyesoltask);
            this.AddFunction("wechatqiyeusetask").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeusetask);
            this.AddFunction("wechatqiyecopytask").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyecopytask);
            this.AddFunction("wechatqiyeedittask").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeedittask);
            this.AddFunction("wechatqiyestart").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyestart);
            this.AddFunction("wechatqiyeedit").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeedit);
            this.AddFunction("wechatqiyegetmasstaskusers").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetmasstaskusers);
            this.AddFunction("wechatqiyegetmaterialadd").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetmaterialadd);
            this.AddFunction("wechatqiyegetconfig").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyegetconfig);
            this.AddFunction("wechatqiyeloadconfig").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeloadconfig);
            this.AddFunction("wechatqiyesaveconfig").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyesaveconfig);
            this.AddFunction("wechatqiyeresetconfig").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeresetconfig);
            this.AddFunction("wechatqiyesavecorp").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyesavecorp);
            this.AddFunction("wechatqiyesaveapp").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyesaveapp);
            this.AddFunction("wechatqiyeuploadapp").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyeuploadapp);
            this.AddFunction("wechatqiyedelapp").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyedelapp);
            this.AddFunction("wechatqiyecopyapp").Execute += new CfrV8HandlerExecuteEventHandler(this.wechatqiyecopyapp);
        }

        #region 群发助手
        /// <summary>
        /// Only sets canRun to false and sends nothing back to the page. It does not stop a task
        /// directly: a running task stops only if it checks the flag through its owner.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wechatqiyestop(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.canRun = false;
        }

        /// <summary>
        /// Lets the user save a mass-task list as an .xls file. The page must pass a JSON object
        /// with number, limit and count. Page count is count divided by limit, rounded up: count 45
        /// and limit 20 give ceiling(2.25) = 3 pages.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wechatqiyegetmasstasklist(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments does nothing and reports nothing to the page.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JsWeChatQiyeObject.MassTaskListExport export = new JsWeChatQiyeObject.MassTaskListExport();
                    export.owner = this;
                    // The first argument's string form is parsed as JSON. Malformed text throws,
                    // and the catch below logs it.
                    export.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // The parse returns null for input such as the JSON literal null, so the
                    // handler stops here.
                    bool flag = export.data == null;
                    if (flag)
                    {
                        return;
                    }
                    export.number = Convert.ToInt32(export.data["number"]);
                    export.pagesize = Convert.ToInt32(export.data["limit"]);
                    int num = Convert.ToInt32(export.data["count"]);
                    // Both operands are cast to double before dividing. Without that, integer
                    // division would drop the partial last page (45 / 20 = 2 instead of 3).
                    export.totalpage = (int)Math.Ceiling((double)num / (double)(Convert.ToInt32(export.data["limit"])));
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.InitialDirectory = Application.StartupPath;
                    saveFileDialog.Filter = "Excel|*.xls";
                    // The dialog is modal and runs on the handler's thread, so the handler waits
                    // until the user picks a file or cancels.
                    DialogResult dialogResult = saveFileDialog.ShowDialog();
                    bool flag2 = dialogResult != DialogResult.OK;
                    // On Cancel, no progress is shown and no export starts.
                    if (!flag2)
                    {
                        // Runs setprogress(1,N) in the frame named "main" before the background
                        // work begins, so the page shows page 1 of N. With the example above the
                        // script is "setprogress(1,3)".
                        this.settingForm.chromiumWebBrowser1.Browser.GetFrame("main").ExecuteJavascript("setprogress(" + string.Format("{0},{1}", 1, export.totalpage) + ")");
                        // The file name must be set before Run starts, because the export runs on
                        // another thread.
                        export.filename = saveFileDialog.FileName;
                        // BeginInvoke queues Run on the thread pool and returns at once. EndInvoke
                        // is never called, so an exception thrown inside Run does not reach this
                        // try block.
                        new Action(export.Run).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. The page receives no return value or error signal from
                // this handler.
                LogHelper.WriteLog("wechatqiyegetmasstasklist error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Same pattern as the export handler, but with no dialog and no progress call. The parsed
        /// JSON is handed to SeleterListTask and run in the background.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wechatqiyegetseleterlist(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JsWeChatQiyeObject.SeleterListTask task = new JsWeChatQiyeObject.SeleterListTask();
                    task.owner = this;
                    task.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    bool flag = task.data == null;
                    if (flag)
                    {
                        return;
                    }
                    new Action(task.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("wechatqiyegetseleterlist error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Parses the JSON argument and starts MassTaskExportUserTask in the background. Unlike the
        /// list export, it shows no save dialog or progress here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wechatqiyegetmasstaskexportuser(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JsWeChatQiyeObject.MassTaskExportUserTask task = new JsWeChatQiyeObject.MassTaskExportUserTask();
                    task.owner = this;
                    task.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    bool flag = task.data == null;
                    // Testing !flag starts the task only when parsing produced an object. This has
                    // the same effect as the early return in the handlers above.
                    if (!flag)
                    {
                        new Action(task.Run).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("wechatqiyegetmasstaskexportuser error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Hands the parsed JSON to DeleteMassTaskTask on a background thread. The page is not told
        /// when or whether the deletion finished.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wechatqiyedelmasstask(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JsWeChatQiyeObject.DeleteMassTaskTask task = new JsWeChatQiyeObject.DeleteMassTaskTask();
                    task.owner = this;
                    task.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    bool flag = task.data == null;
                    if (!flag)
                    {
                        new Action(task.Run).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("wechatqiyedelmasstask error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Starts InitMassTaskTask with the parsed JSON. A null or missing argument does nothing,
        /// and an exception from the handler itself is logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wechatqiyeinitmasstask(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JsWeChatQiyeObject.InitMassTaskTask task = new JsWeChatQiyeObject.InitMassTaskTask();
                    task.owner = this;
                    task.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    bool flag = task.data == null;
                    if (!flag)
                    {
                        new Action(task.Run).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("wechatqiyeinitmasstask error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Identical in shape to wechatqiyeinitmasstask, except that the parsed data goes to
        /// InitMassTask2Task. The page picks which one runs through the JavaScript name it calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wechatqiyeinitmasstask2(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JsWeChatQiyeObject.InitMassTask2Task task = new JsWeChatQiyeObject.InitMassTask2Task();
                    task.owner = this;
                    task.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    bool flag = task.data == null;
                    if (!flag)
                    {
                        new Action(task.Run).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("wechatqiyeinitmasstask2 error: " + ex.ToString());
            }
        }
        #endregion
    }
}
