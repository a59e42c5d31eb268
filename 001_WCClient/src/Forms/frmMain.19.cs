/*
 * Bridges the main form's embedded Chromium pages to server calls, local files and a local
 * database. Most public methods are called from page script. They answer either by return value or
 * by invoking a named JavaScript callback, marshalled onto the UI thread with Invoke or
 * BeginInvoke, because much of the work runs on pool, Task or dedicated threads. Server actions
 * append the account id and a tick count to Config.ServerURL and parse a JSON success flag. The
 * session field carries the selected visitor between the sync, reply and database methods, and
 * file methods keep writes and deletes inside the account's Yulu_CAI folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Chromium.WebBrowser;
using ChromeUI;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Remark;
using WCClient.Forms.Setting;
using WCClient.Properties;
using System.Data.SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.mmdb;
using WCClient.Forms.WorkOrders;
using Chromium.Remote.Event;
using WCClient.Code.FileTrans;
using WCClient.Code.Controller;
using WCClient.Code.Customerize;
using WCClient.Forms.PublicNotice;
using System.Data;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Posts new reply text for the given session and reports whether the server accepted it.
        /// The raw body must contain the literal text {"success":true before it is parsed at all,
        /// so any other response returns false and leaves UI state untouched.
        /// </summary>
        private bool ChangeReply(SessionItem model, string message)
        {
            var success = false;
            // The _ parameter carries DateTime.Now.Ticks so that each request URL differs and no
            // cached response is reused.
            var url = Config.ServerURL + "API/Remark.ashx?action=changereply&AccountID=" + Config.AccountID +
                "&_=" + DateTime.Now.Ticks;
            // The content and session id are posted as a name/value dictionary, unlike ChangeLevel
            // and ChangePhoneArea below, which build a form-encoded string by hand.
            var postdata = new System.Collections.Generic.Dictionary<string, string>() { { "content", message }, { "sessionid", model.sessionid.ToString() } };
            var postresult = RequestCommon.HttpGetData(url, "POST", postdata);
            // The substring test is literal and exact, so a body that spaces the colon differently
            // fails it and the method returns false without parsing.
            if (!string.IsNullOrWhiteSpace(postresult) && postresult.IndexOf("{\"success\":true") != -1)
            {
                JObject postjson = JsonConvert.DeserializeObject(postresult) as JObject;
                var valid = CheckData.Check_Bool(postjson["success"]);
                var result = CheckData.Check_String(postjson["data"]);
                // Continues when the server either accepted the change or returned a data string.
                // In the second case success stays false, but the data text still becomes the
                // current selection below.
                if (valid || !string.IsNullOrWhiteSpace(result))
                {
                    success = valid;
                    if (valid)
                    {
                        // Re-publishes the current session as the global __tager_objdata in the
                        // SESSION/Editor frame so page script sees fresh state. This step is
                        // skipped when no session is selected.
                        if (this.session != null) this.Chromium.Browser.GetFrame(@"SESSION/Editor").ExecuteJavaScript(
                            "var __tager_objdata = " + JsonConvert.SerializeObject(this.session, Formatting.None) + ";");
                        var valuelog = SessionCacheManager.GetCacheModel<SessionItem>("visitorid" +
                            model.visitorid, "") as SessionItem;
                    }
                    // On success the sent message becomes AppGlobal.CurrentSelected, and otherwise
                    // the server's data text does. LoadHertLang then runs through Invoke because
                    // this method may be called off the UI thread.
                    AppGlobal.CurrentSelected = success ? message : result;
                    this.Invoke((MethodInvoker)delegate
                    {
                        LoadHertLang();
                    });
                }
            }
            return success;
        }
		
        /// <summary>
        /// 封禁和解禁访客的具体操作函数
        /// </summary>
        /// <param name="model"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool ChangeBlacklist(SessionItem model, string message)
        {
            // Hands the ban or unban to page script by calling changeSessionStatus with the
            // session id and message, each inside single quotes. The method always returns true
            // because no result is read back from the script.
            this.ExecuteScript("changeSessionStatus('" + model.sessionid + "','" + message + "')");
            return true;
        }

        /// <summary>
        /// 通知通讯中心刷新会话内容
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private bool SessionUpdateTip(int id)
        {
            // Acts only when the single configuration has IsAnalyseLog equal to 1. Any other value
            // returns false, and the QUEUE frame is not asked to refresh.
            var ss = ConfigurationManager.SingleConfig();
            if (ss.IsAnalyseLog != 1)
            {
                return false;
            }
            var f = this.Chromium.GetFrame("QUEUE");
            // The id is spliced in as a number literal rather than a quoted string, so the page
            // receives a numeric argument.
            f.ExecuteJavaScript("JSTools.DispatcherRefresh(" + id + ");");
            return true;
        }

        /// <summary>
        /// 更新窗口标题
        /// </summary>
        public void UpdateWindowText()
        {
        }

        /// <summary>
        /// Adopts the given model as the current session only when none is selected or it belongs
        /// to the same visitor, so a sync for another visitor leaves the selection alone. The
        /// editor frame's syncRecent() result is coerced with Check_Bool, and only a true result
        /// reloads the session from the cache.
        /// </summary>
        public bool SynchRecentChatRecord(SessionItem model)
        {
            if (this.session == null || this.session.visitorid == model.visitorid)
            {
                session = model;
            }
            var success = CheckData.Check_Bool(this.Chromium.ExecuteJavascriptWithResult(@"SESSION/Editor.syncRecent()"));
            if (success)
            {
                UpdateSessionRecord();
            }
            return success;
        }

        /// <summary>
        /// Replaces the session field with the cached copy under the key "visitorid" plus the
        /// visitor id, so visitor 42 reads key visitorid42. The copy is then pushed to the editor
        /// as __tager_objdata. The session must already be set, because its visitorid builds the
        /// key.
        /// </summary>
        public void UpdateSessionRecord()
        {
            session = SessionCacheManager.GetCacheModel<SessionItem>("visitorid" +
                session.visitorid, "") as SessionItem;
            this.Chromium.Browser.GetFrame(@"SESSION/Editor").ExecuteJavaScript(
                "var __tager_objdata = " + JsonConvert.SerializeObject(session, Formatting.None) + ";");
        }


        /// <summary>
        /// Requests the first page of ten recent sessions from the Manage handler, passing ss as
        /// the max query value and _extfields64=0.
        /// </summary>
        private void GetRecentTenSession(int ss)
        {
            var url = Config.ServerURL + "API/Manage.ashx?action=GetRecentSession&AccountID=" + Config.AccountID +
                "&_=" + DateTime.Now.Ticks + "&pageSize=10&pageIndex=1&max=" + ss + "&_extfields64=0";
            // This uses the one-argument HttpGetData overload, without a method or body, unlike
            // the POST calls in this file.
            var result = RequestCommon.HttpGetData(url);
            if (!string.IsNullOrWhiteSpace(result))
            {
                JObject json = JsonConvert.DeserializeObject(result) as JObject;
                var success = CheckData.Check_Bool(json["success"]);
            }
        }

        /// <summary>
        /// 初始化会话手机号控件下拉选项
        /// </summary>
        private void InitPhoneArea()
        {
            // Loads phone-area options from the getphonearea action and feeds them to the page's
            // UIExtForm.initPhoneArea. The configuration read here decides whether the full list
            // or only preselected entries are sent.
            var ss = ConfigurationManager.SingleConfig();
            var url = Config.ServerURL + "API/Manage.ashx?action=getphonearea&AccountID=" + Config.AccountID +
                "&_=" + DateTime.Now.Ticks;
            var result = RequestCommon.HttpGetData(url);
            if (!string.IsNullOrWhiteSpace(result))
            {
                JObject json = JsonConvert.DeserializeObject(result) as JObject;
                var success = CheckData.Check_Bool(json["success"]);
                if (success)
                {
                    // Each entry must carry id and text, which are read with ToString. Selected,
                    // series and sort go through the CheckData helpers. A missing id or text makes
                    // the JObject indexer yield null and ToString throw.
                    JArray jarray = json["data"] as JArray;
                    var list = new List<PhoneAreaItem>();
                    foreach (var c in jarray)
                    {
                        var ds = c as JObject;
                        var ddd = new PhoneAreaItem();
                        ddd.id = ds["id"].ToString();
                        ddd.text = ds["text"].ToString();
                        ddd.selected = CheckData.Check_Bool(ds["selected"]);
                        ddd.series = CheckData.Check_String(ds["series"]);
                        ddd.sort = CheckData.Check_String(ds["sort"]);
                        list.Add(ddd);
                    }
                    // When updateTimestamp is set, only the entries flagged selected are sent.
                    // Otherwise the whole list is sent, regardless of selection.
                    if (ss.updateTimestamp)
                    {
                        // With updateTimestamp, an empty selection sends nothing at all, so the
                        // page control keeps whatever options it already had.
                        var selectmodel = list.Where(c => c.selected == true).ToList();
                        if (selectmodel.Count > 0)
                        {
                            // The guard inside the script makes the call a no-op on pages that do
                            // not define UIExtForm.initPhoneArea.
                            this.ExecuteScript("if(window.UIExtForm && UIExtForm.initPhoneArea) UIExtForm.initPhoneArea(" + JsonConvert.SerializeObject(selectmodel) + ");");
                        }
                    }
                    else
                    {
                        this.ExecuteScript("if(window.UIExtForm && UIExtForm.initPhoneArea) UIExtForm.initPhoneArea(" + JsonConvert.SerializeObject(list) + ");");
                    }
                }
            }

        }

        /// <summary>
        /// 初始化会话级别控件下拉选项
        /// </summary>
        private void InitLevel()
        {
            // Follows the same flow as InitPhoneArea against the getsessionls action. It reuses
            // PhoneAreaItem for each level entry and calls UIExtForm.initMemberRank instead.
            var ss = ConfigurationManager.SingleConfig();
            var url = Config.ServerURL + "API/Manage.ashx?action=getsessionls&AccountID=" + Config.AccountID +
                "&_=" + DateTime.Now.Ticks;
            var result = RequestCommon.HttpGetData(url);
            if (!string.IsNullOrWhiteSpace(result))
            {
                JObject json = JsonConvert.DeserializeObject(result) as JObject;
                var success = CheckData.Check_Bool(json["success"]);
                if (success)
                {
                    JArray jarray = json["data"] as JArray;
                    var list = new List<PhoneAreaItem>();
                    foreach (var c in jarray)
                    {
                        var ds = c as JObject;
                        var ddd = new PhoneAreaItem();
                        ddd.id = ds["id"].ToString();
                        ddd.text = ds["text"].ToString();
                        ddd.selected = CheckData.Check_Bool(ds["selected"]);
                        ddd.series = CheckData.Check_String(ds["series"]);
                        ddd.sort = CheckData.Check_String(ds["sort"]);
                        list.Add(ddd);
                    }
                    if (ss.updateTimestamp)
                    {
                        var selectmodel = list.Where(c => c.selected == true).ToList();
                        if (selectmodel.Count > 0)
                        {
                            this.ExecuteScript("if(window.UIExtForm && UIExtForm.initMemberRank) UIExtForm.initMemberRank(" + JsonConvert.SerializeObject(selectmodel) + ");");
                        }
                    }
                    else
                    {
                        this.ExecuteScript("if(window.UIExtForm && UIExtForm.initMemberRank) UIExtForm.initMemberRank(" + JsonConvert.SerializeObject(list) + ");");
                    }
                }
            }
        }
		
		
		
		
		/// <summary>
		/// Flashes the window identified by accid only when it is not already the active window, so
		/// a focused window never flashes. Passing false stops any flashing.
		/// </summary>
		private void SetWindowFlashStatus(Boolean flash){
			if(flash) {
                if (!FlashWindow.FormIsActivated(accid))
                {
                    FlashWindow.Flash(accid);
                }
            }else{
				FlashWindow.Stop(accid);
			}
		}
		
        /// <summary>
        /// 控件修改手机号操作
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        private bool ChangePhoneArea(string enable)
        {
            // Posts the chosen phone area for the current session as a form-encoded string.
            // session.sessionid is read before the later null check, so a session must be selected
            // when this is called.
            var success = false;
            var url = Config.ServerURL + "API/Manage.ashx?action=savephonearea&AccountID=" + Config.AccountID +
                "&_=" + DateTime.Now.Ticks;
            var postdatastr = "phonearea=" + enable + "&sessionid=" + session.sessionid;
            var result = RequestCommon.HttpGetData(url, "POST", postdatastr);
            // Any body containing the literal {"success":false counts as failure without parsing.
            // Other non-empty bodies are parsed, and their success flag decides the result.
            if (!string.IsNullOrWhiteSpace(result) && result.IndexOf("{\"success\":false") == -1)
            {
                JObject json = JsonConvert.DeserializeObject(result) as JObject;
                success = CheckData.Check_Bool(json["success"]);
                if (success)
                {
                    // On success the posted value is written into the in-memory session so later
                    // serialisations of the session carry it.
                    if (this.session != null)
                        this.session.MemberRankName = enable;
                }
            }
            return success;
        }

        /// <summary>
        /// 控件修改会员等级操作
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        private bool ChangeLevel(string enable)
        {
            // Uses the same request pattern as ChangePhoneArea against the saveMemberRank action,
            // sending the value as MemberRank and storing it in MemberRankName on success.
            var success = false;
            var url = Config.ServerURL + "API/Manage.ashx?action=saveMemberRank&AccountID=" + Config.AccountID +
                "&_=" + DateTime.Now.Ticks;
            var postdatastr = "MemberRank=" + enable + "&sessionid=" + session.sessionid;
            var result = RequestCommon.HttpGetData(url, "POST", postdatastr);
            if (!string.IsNullOrWhiteSpace(result) && result.IndexOf("{\"success\":false") == -1)
            {
                JObject json = JsonConvert.DeserializeObject(result) as JObject;
                success = CheckData.Check_Bool(json["success"]);
                if (success)
                {
                    if (this.session != null)
                        this.session.MemberRankName = enable;
                }
            }
            return success;
        }

        /// <summary>
        /// Chromium事件，开启调试模式
        /// </summary>
        public void DebugCodeEnabled()
        {
            // Debugger.Launch asks the user to attach a debugger to this process. Page script can
            // trigger it through this bridge method.
            Debugger.Launch();
        }

        /// <summary>
        /// 获取当前启动模式
        /// </summary>
        /// <returns></returns>
        public string GetLogonMode()
        {
            // Returns the enum member name, such as Login or Locked, because page script reads the
            // mode as text.
            return LogonMode.ToString();
        }

        /// <summary>
        /// 界面准备就绪，切换至用户界面
        /// </summary>
        /// <param name="loginLog"></param>
        public void NavisToHome(string loginLog)
        {
            // Closes the splash and stops any taskbar flash before switching the @APP frame to
            // @home/index, without clearing history and without animation.
            CloseSplash();
            FlashWindow.Stop(accid);
            Chromium.GetFrame("@APP").ExecuteJavaScript(@"App.navigate('@home/index', { autoClear: false, animation: false });");
            
            // A non-empty login log is sent to the sign-in page as {failureLogin: ...} through
            // __UpdateConnectState with status success. An empty log skips this.
            if (!string.IsNullOrWhiteSpace(loginLog))
            {
                var index = ThreadPool.QueueUserWorkItem(state =>
                {
                    var pamser = new { failureLogin = loginLog };
                    var jsonString = JsonConvert.SerializeObject(pamser);
                    // The pool thread polls every 5 ms until the window handle exists, because
                    // BeginInvoke needs a created handle.
                    while (!this.IsHandleCreated)
                        Thread.Sleep(5);
                    this.BeginInvoke(new MethodInvoker(delegate
                    {
                        //登录界面准备就绪  变更文字提示
                        this.window.SignInPage.Invoke("__UpdateConnectState", "success", jsonString);
                        // Clearing loginLog only changes the variable captured by this closure.
                        // The JSON sent above was already built from its earlier value.
                        loginLog = "";
                    }));
                });
            }
        }

        public void ClearLoginLog()
        {
            //界面准备完成 清空文字输出
            this.window.SignInPage.Invoke("__UpdateConnectState");
        }

        /// <summary>
        /// 获取参数是否为单一启动模式
        /// </summary>
        /// <returns></returns>
        public string GetLogonAppMsgEnabled()
        {
            // Yields ack when Program._appmsg is set, and otherwise an empty string, so page
            // script can test the result for truthiness.
            return Program._appmsg ? "ack" : "";
        }

        /// <summary>
        /// 获取当前登录信息
        /// </summary>
        /// <returns></returns>
        public string GetLogonAccount()
        {
            return Program._options;
        }

        /// <summary>
        /// 界面准备完成，执行显示交互
        /// </summary>
        public void SetWindowReady()
        {
            // Blocks the calling thread in 5 ms steps until the form handle exists, so the
            // BeginInvoke below has a handle to post to.
            while (!this.IsHandleCreated)
            {
                System.Threading.Thread.Sleep(5);
            }
            // Showing the window and locking it are queued onto the UI thread. The lock applies if
            // the last session ended locked or the form was started in Locked mode.
            this.BeginInvoke(new MethodInvoker(delegate
            {
                this.window.Visible = true;

                if (system.lockScreen.lastLockState || LogonMode == Forms.LogonMode.Locked)
                    Lockscreen();
            }));
            // In Locked mode the menubar is left untouched and the method returns right after
            // queuing the display work.
            if (LogonMode == Forms.LogonMode.Locked) return;
            switch (LogonMode)
            {
                case Forms.LogonMode.Login:
                    // In Login mode the logon screen is resized only if the last recorded login
                    // state was up.
                    if (AppGlobal.LastSetting.lastLoginState == "up")
                        this.Chromium.GetFrame("@FRM/menubar").ExecuteJavaScript(
                            @"FRM.LOGON.resizeScreen(1)");
                    break;
                default:
                    // Every other mode enables the menubar buttons and, if #menubar exists,
                    // removes its HOLDER class after 200 ms.
                    this.Chromium.GetFrame("@FRM/menubar").ExecuteJavaScript(
                        @"FRM.MENUBAR.enableButtons();
var div=document.querySelector('#menubar');if(div){ setTimeout(()=>div.classList.remove('HOLDER'),200); }");
                    break;
            }
        }


        /// <summary>
        /// 更新图片库中已删掉的图片
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>

        public bool updateImgReposity(String src)
        {
            // Deletes the local copy of a gallery image named by its URL. It returns false when
            // the cache root is unset, when the name resolves outside the Yulu_CAI folder, or when
            // anything throws. A src without File/ returns true without doing anything.
            try
            {
                String rootDir = WCClient.Utility.GetSepcialData("LocalImageCacheDir");
                if (string.IsNullOrEmpty(rootDir))
                {
                    return false;
                }
                // IndexOf is ordinal-sensitive to case here only in the culture sense, and it
                // finds the first File/ occurrence, so earlier occurrences in the URL win.
                int index = src.IndexOf("File/");

                if (index >= 0)
                {
                    // Everything after the first File/ becomes the relative name. For a src ending
                    // in /File/pic/abc.png that is pic/abc.png, which is joined under
                    // <root>\<AccountID>\Yulu_CAI\.
                    String file_name = src.Substring(index + 5);
                    if (file_name != null)
                    {
                        String ydir = rootDir + "\\" + Config.AccountID + "\\Yulu_CAI\\";
                        String yFile = ydir + file_name;
                        // Rejects names that resolve outside the account's Yulu_CAI folder, such
                        // as ones containing ..\ segments.
                        if (!IsPathInsideFolder(ydir, yFile))
                        {
                            return false;
                        }
                        // File.Delete does not throw when the file is already absent, so a
                        // previously removed image still yields true.
                        System.IO.File.Delete(yFile);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Normalises both paths with Path.GetFullPath, which resolves . and .. segments, and then
        /// tests a case-insensitive prefix. The base gets exactly one trailing backslash, so a
        /// sibling such as Yulu_CAI2\x is not inside Yulu_CAI. The base folder itself, having no
        /// trailing name, also fails the test.
        /// </summary>
        private static bool IsPathInsideFolder(string baseDir, string fullPath)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd('\\', '/') + "\\";
            string target = Path.GetFullPath(fullPath);
            return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /**
 * 打开本地图片
 * @description chooseChromefile
 * @date 2018-01-31
 * @param callback:回调函数;ChromefileType:要打开的本地文件类型;isPhoto:是否为截图;iscommon:是否公用
 */
        public void chooseChromefile(string callback, string ChromefileType, bool isPhoto, bool iscommon, bool isChange)
        {
            // Returns at once. The chosen path, a screenshot result, or false on cancel or failure
            // is later passed to the named callback on the main page.
            string path = null;
            if (isPhoto)
            {
                // With isPhoto set and a null callback, nothing happens at all.
                if (callback != null)
                {

                    // The screenshot is captured on a pool thread and the callback is invoked
                    // straight from that thread. A null result is sent as false so the page always
                    // receives a value.
                    var index = ThreadPool.QueueUserWorkItem(state =>
                    {
                        string result = null;
                        result = PrintScreen.LocalPrintScreen(iscommon, isChange);
                        this.window.MainPage.Invoke(callback, result ?? (object)false);
                    }, 0);
                }

            }
            else
            {
                // OpenFileDialog needs a single-threaded apartment, so the dialog runs on its own
                // STA thread. The filter comes from ChromefileType: media and image have extension
                // lists, and anything else gets All Files.
                Thread t = new Thread(delegate ()
                {
                    OpenFileDialog file = new OpenFileDialog();
                    file.Title = "选择文件";
                    if ((ChromefileType == "media"))
                    {
                        file.Filter = "视频文件(*.mp4,*.wmv,*.rmb,*.mov,*.avi,*.rm)|*.mp4;*.wmv;*.rmb;*.rm;*.mov;*.avi";
                    }
                    else if ((ChromefileType == "image"))
                    {
                        file.Filter = "图片(*.jpg,*.png,*.gif,*.jpeg,*.bmp)|*.jpg;*.png;*.gif;*.jpeg;*.bmp";
                    }
                    else
                    {
                        file.Filter = "All Files|*.*";
                    }
                    if (file.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        path = file.FileName;
                    }

                    // The callback is marshalled back with BeginInvoke. A cancelled dialog leaves
                    // path null, which is sent as false.
                    this.BeginInvoke(new Action(() => { this.window.MainPage.Invoke(callback, path ?? (object)false); }));
                });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }
        }

        /**
         *复制视频或图片到指定目录
         *@description copyPhoto
         *@date 2018-01-31
         * @callback 回调
         * @input 视频或者图片的本地路径
         * @path 复制后的本机图片或者视频的路径
         */
        public bool CopyPhoto(string callback, string input, string path)
        {
            // Starts the copy on a background thread and returns at once, so the returned value is
            // whatever data holds at that moment. The page learns of a finished copy only through
            // the callback on InputPage.
            bool data = false;
            try
            {
                // Only a path whose second character is a colon, such as a drive path, starts the
                // copy. A path shorter than two characters makes Substring throw, and the outer
                // catch logs it and returns false.
                if (path.Substring(1, 1) == ":")
                {
                    Thread t = new Thread(delegate ()
                    {
                        try
                        {
                        // The destination is the cache root, account id and Yulu_CAI folder, with
                        // path appended unchanged.
                        string mealsdir = WCClient.Utility.GetSepcialData("LocalImageCacheDir") + "\\" + Config.AccountID + "\\Yulu_CAI" + path;
                        if (mealsdir == null)
                        {
                            return;
                        }
                        // If the text after the last dot is not a known image, mp3 or mp4
                        // extension, the code tries replacing 凶 with a dot, then tries XXX
                        // instead. It keeps whichever result it reached last, so a name ending
                        // abcXXXpng becomes abc.png.
                        string type = mealsdir.Substring(mealsdir.LastIndexOf(".") + 1);
                        if (type != "jpg" && type != "png" && type != "gif" && type != "jpeg" && type != "bmp"
                            && type != "mp3" && type != "mp4")
                        {
                            string mealsdir1 = mealsdir.Replace("凶", ".");
                            string type1 = mealsdir1.Substring(mealsdir1.LastIndexOf(".") + 1);
                            if (type1 != "jpg" && type1 != "png" && type1 != "gif" && type1 != "jpeg" && type1 != "bmp"
                            && type1 != "mp3" && type1 != "mp4")
                            {
                                mealsdir1 = mealsdir.Replace("XXX", ".");
                                type1 = mealsdir1.Substring(mealsdir1.LastIndexOf(".") + 1);
                            }
                            mealsdir = mealsdir1;
                        }
                        string type2 = mealsdir.Substring(mealsdir.LastIndexOf(".") + 1);
                        // Images get a fresh unique name instead of keeping path. Up to ten
                        // attempts each build <guid>_2 plus the source extension under
                        // /File/Yulu_CAI/, skip a name that already exists, then copy and report
                        // the relative URL path to the callback.
                        if (type2 == "jpg" || type2 == "png" || type2 == "gif" || type2 == "jpeg" || type2 == "bmp")
                        {
                            for (int i = 0; i < 10; i++)
                            {
                                FileInfo f_input = new FileInfo(input);

                                // A source with no extension makes every one of the ten attempts
                                // continue, so nothing is copied and no callback fires.
                                if (f_input.Extension != "")
                                {
                                    string file_Name = string.Format("{0}_2", Guid.NewGuid()) + f_input.Extension;
                                    string urlpath = "/File/Yulu_CAI/" + file_Name; //远程服务器的相对路径，假设源文件放在http://server/rs/movie.swf 对应根目录/webcache/rs/movie.swf 
                                    string fi = WCClient.Utility.GetSepcialData("LocalImageCacheDir") + "\\" + Config.AccountID + "\\Yulu_CAI" + urlpath;
                                    if (fi == null)
                                    {
                                        break;
                                    }
                                    if (System.IO.File.Exists(fi))
                                    {
                                        continue;
                                    }
                                    // The folder chain is created first because File.Copy does not
                                    // create missing directories.
                                    MakeSureDirectoryExist(fi);
                                    File.Copy(input, fi, true);
                                    data = true;
                                    this.window.InputPage.Invoke(callback, urlpath);
                                    break;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Non-image files keep the resolved name and are copied only when it
                            // stays inside the account's Yulu_CAI folder. The callback then
                            // receives the original path, not the resolved one.
                            string copyBaseDir = WCClient.Utility.GetSepcialData("LocalImageCacheDir") + "\\" + Config.AccountID + "\\Yulu_CAI";
                            if (!IsPathInsideFolder(copyBaseDir, mealsdir))
                            {
                                return;
                            }
                            System.IO.File.Copy(input, mealsdir, true);
                            data = true;
                            this.window.InputPage.Invoke(callback, path);
                        }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    });
                    // A background thread does not keep the process alive, so an unfinished copy
                    // is abandoned when the application exits.
                    t.IsBackground = true;
                    t.Start();
                }
            }catch(Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return data;
        }
        
        
        
        bool tcp_cli_state = true;
        
        /// <summary>
        /// 图片上传实现
        /// </summary>
        public void Upload_File_Link(string callback,string file_name,string file_path,int file_type_num,string tip,string TcpLink,string path,string path_file,string byte_data,int pro_i, int file_type,string fileUrlPath,string upload_dec)
        {
            
            // Runs the whole upload on a Task so the caller returns immediately. Each reported
            // outcome reaches page script on the UI thread through Invoke, as a progress string, a
            // success callback, or file_tcp_Fail with a numeric code.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    string url = "";

                    // A new FileTransferClient and a new progress record are made per call, so
                    // nothing is shared between concurrent uploads here.
                    FileTransferClient tcp_transfer = new FileTransferClient();
                    FileTransModle_Proto protoTransfer = new FileTransModle_Proto();
                    // A null or empty TcpLink fails at once with code 4.
                    if (TcpLink != null && TcpLink != "")
                    {
                        // pro_i is incremented here, and the percentage is computed with integer
                        // arithmetic before widening to double. A pro_i of 1499 becomes 1500, and
                        // 1500*100/3000 gives 50, shown as 50%.
                        int pro = pro_i++ / 30;
                        double SProcent = pro_i * 100 / 3000;

                        string pr = SProcent.ToString() + "%";
                        // The value reaches 99 or more when pro_i is 2969 or higher before the
                        // increment. The page is then told 99% plus upload_dec, and tip is
                        // replaced by path_file so that file is sent. The return inside the
                        // delegate only leaves the delegate.
                        if (SProcent > 98)
                        {
                            string pr2 = "99%," + upload_dec;
                            this.Invoke((EventHandler)(delegate
                            {
                                // Backslashes are doubled first and quotes escaped second, so the
                                // call survives inside the single-quoted script string built next.
                                string script = string.Format("{0}('" + path_file + "','" + pr2 + "')", callback);
                                    script = script.Replace("\\", "\\\\");
                                    script = script.Replace("\'", "\\\'");
                                    var pamt = " "
                                    + "if (window.HtmlEditorProvider) {\r\n"
                                    + "window.HtmlEditorProvider.addUploaderFile('" + script + "');\r\n"
                                    + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                                    + "} "
                                    + "if (ActiveXObject) {\r\n"
                                    + "eval('" + script + "');\r\n"
                                    + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                                    + "}";
                                this.ExecuteScript(pamt);
                                return;
                            }));
                            tip = path_file;
                            SProcent = 99;
                        }
                        // A null or empty tip ends the task silently, with no callback.
                        if (tip != null && tip != "")
                        {
                            string filePath = WCClient.Utility.GetSepcialData("LocalImageCacheDir") + "\\" + Config.AccountID + "\\Yulu_CAI" + path;

                            // The first transfer passes the current progress counter. If it yields
                            // no URL, a single retry passes 10000 in its place.
                            url = tcp_transfer.FiletoServer("/File/Yulu_CAI/" + file_name, tip, filePath, TcpLink, fileUrlPath, pro_i, protoTransfer, file_type_num);
                            if (url == null || url.Equals(""))
                            {
                                url = tcp_transfer.FiletoServer("/File/Yulu_CAI/" + file_name, tip, filePath, TcpLink, fileUrlPath, 10000, protoTransfer, file_type_num);
                            }
                            if (url != "" && url != null)
                            {
                                // Once a URL comes back, protoTransfer.value decides the outcome.
                                // A value of 3 is reported as code 10000 and a value of 2 as code
                                // 10001 carrying protoTransfer.err_info. Any other value counts as
                                // transferred.
                                int value = protoTransfer.value;
                                if (value == 3)
                                {
                                    // For a tip of C:\pics\a.png this yields a.png. A tip with no
                                    // backslash is kept whole, because LastIndexOf returns -1 and
                                    // Substring(0) returns the full string.
                                    int i = tip.LastIndexOf("\\");
                                    string tip_1 = tip.Substring(i + 1);
                                    //文件上传失败
                                    this.Invoke((EventHandler)(delegate
                                    {
                                        file_tcp_Fail(callback, tip_1, 10000, path_file, path, byte_data, true, file_type, url,"");
                                    }));
                                    return;
                                }
                                else if (value == 2)
                                {
                                    int i = tip.LastIndexOf("\\");
                                    string tip_1 = tip.Substring(i + 1);
                                    this.Invoke((EventHandler)(delegate
                                    {
                                        file_tcp_Fail(callback, tip_1, 10001, path_file, path, byte_data, true, file_type, url,protoTransfer.err_info);
                                    }));
                                    return;
                                }
                                // Below 99% only progress is shown: file type 2 goes through
                                // UploadProporst and other types through UploadVideoProporst,
                                // which also starts transcoding. At 99% or more, including the
                                // forced 99 above, the success callback receives 100%.
                                if (SProcent < 99)
                                {
                                    if (file_type == 2)
                                    {
                                        var pamt = string.Format("{0}(\'" + path_file + "','" + pr + "')", callback);
                                        pamt = pamt.Replace("\\", "\\\\");
                                        pamt = pamt.Replace("\'", "\\\'");
                                        UploadProporst(pamt, byte_data);
                                    }
                                    else
                                    {
                                        UploadVideoProporst(callback, path_file, byte_data, file_type, url, upload_dec, pr);
                                    }
                                }
                                else
                                {
                                    string pr2 = "100%";
                                    this.Invoke((EventHandler)(delegate
                                    {
                                        // file_type is passed twice and file_type_num lands in
                                        // UploadDecriSuccess's file_type1 parameter, which is what
                                        // selects its customer-service branch.
                                        UploadDecriSuccess(callback, path_file, file_type, url, file_type, file_type_num, "", byte_data, pr2);
                                    }));
                                    return;
                                }
                                return;
                            }
                            else
                            {
                                // No URL even after the retry is reported as code 10002 with state
                                // false, which also notifies the gallery frame.
                                int i = tip.LastIndexOf("\\");
                                string tip_1 = tip.Substring(i + 1);
                                //文件上传失败
                                this.Invoke((EventHandler)(delegate
                                {
                                    file_tcp_Fail(callback, tip_1, 10002, path_file, path, byte_data, false, file_type, url, "");
                                }));
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        this.Invoke((EventHandler)(delegate
                        {
                            file_tcp_Fail(callback, "", 4, path_file, path, byte_data, true, file_type, url, "");
                        }));
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Any exception is logged to the console and reported as code 5 with a null
                    // URL.
                    Console.WriteLine(e.ToString());
                    this.Invoke((EventHandler)(delegate
                    {
                        file_tcp_Fail(callback, "", 5, path_file, path, byte_data, true, file_type, null, "");
                    }));
                    return;
                }
            });
        }

        /// <summary>
        /// Always reports 99% plus upload_dec, whatever pr holds, and then hands the file to
        /// UploadVideo for transcoding and the follow-up upload.
        /// </summary>
        private void UploadVideoProporst(string callback, string path_file,string byte_data,int file_type,string url,string upload_dec,string pr)
        {
            var pamt = string.Format("{0}(\'" + path_file + "','" + "99%," + upload_dec + "')", callback);
            pamt = pamt.Replace("\\", "\\\\");
            pamt = pamt.Replace("\'", "\\\'");
            UploadProporst(pamt,byte_data);
            UploadVideo(path_file, file_type, url, upload_dec);
        }
        /// <summary>
        /// Reports a finished upload. The escaping turns cb('C:\a','100%') into
        /// cb(\'C:\\a\',\'100%\'): backslashes are doubled first, then each single quote gets a
        /// backslash. Without the first pass, the backslashes added for quotes would themselves be
        /// doubled.
        /// </summary>
        public void UploadDecriSuccess(string callback, string path_file, int file_type, string url, int file_type_num, int file_type1, string filename, string byte_data,string protoDec)
        {
            var pamt = string.Format("{0}(\'" + path_file + "','" + protoDec + "')", callback); //前端回调传回路径
            pamt = pamt.Replace("\\", "\\\\");
            pamt = pamt.Replace("\'", "\\\'");

            // When a gallery frame exists, type 1 files are sent to it by URL and the gallery is
            // reloaded on the UI thread. Other types go either to Upload_Kf_Service_File or to the
            // editor script.
            if (this.Chromium.GetFrame("@FRM/gallery") != null)
            {
                if (file_type == 1)
                {
                    this.ExecuteScript("FRM.GALLERY.sendFileContent('" + url + "');");
                    this.Invoke((EventHandler)(delegate
                    {
                        this.ExecuteScript("FRM.GALLERY.loadConfig();FRM.GALLERY.refresh();FRM.GALLERY.refresh();FRM.HTMLEDITOR.onUploaderSelectTabChanged();");
                    }));
                }
                else
                {
                    if (file_type1 == 1)
                    {
                        // This branch passes the filename parameter, which Upload_File_Link always
                        // supplies as an empty string.
                        RequestCommon.Upload_Kf_Service_File(url, filename, callback, path_file, file_type);
                    }
                    else
                    {
                        string pamt1 = " "
                        + "if (window.HtmlEditorProvider) {\r\n"
                        + "window.HtmlEditorProvider.addUploaderFile('" + pamt + "');\r\n"
                        + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                        + "} "
                        + "if (ActiveXObject) {\r\n"
                        + "eval('" + pamt + "');\r\n"
                        + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                        + "}";
                        ExecuteScript(pamt1);
                    }
                }
            }
            else
            {
                // Without a gallery frame, every file type is handed to the editor provider with
                // the escaped callback.
                string pamt1 = " "
                + "if (window.HtmlEditorProvider) {\r\n"
                + "window.HtmlEditorProvider.addUploaderFile('" + pamt + "');\r\n"
                + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                + "} "
                + "if (ActiveXObject) {\r\n"
                + "eval('" + pamt + "');\r\n"
                + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                + "}";
                ExecuteScript(pamt1);
            }
        }


        /// <summary>
        /// Wraps the escaped call in a script that passes it to
        /// window.HtmlEditorProvider.addUploaderFile and also evaluates it when the ActiveXObject
        /// test passes. Both blocks write byte_data into the element with id byte_data, and as two
        /// separate if statements both can run. Invoke keeps the script on the UI thread.
        /// </summary>
        private void UploadProporst(string pamt,string  byte_data)
        {
            this.Invoke((EventHandler)(delegate
            {
                string pamt1 = " "
                    + "if (window.HtmlEditorProvider) {\r\n"
                    + "window.HtmlEditorProvider.addUploaderFile('" + pamt + "');\r\n"
                    + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                    + "} "
                    + "if (ActiveXObject) {\r\n"
                    + "eval('" + pamt + "');\r\n"
                    + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                    + "}";
                ExecuteScript(pamt1);
            }));
        }

        /**
         * @description 视频编码，并上传编码后的地址
         * @date 2019-2-12
         * @param callback：回调函数，filePath：视频路径,file_type:文件类型(图片还是视频)
         */
        public void UploadVideo(string file_path, int file_type,string file_url,string upload_dec)
        {
            // Runs on a Task, and a null file_path does nothing. The transcoding target is the
            // LocalVideTranscodingThreSupDir setting, extended with account id, Yulu_CAI and
            // file_url when a URL is given.
            Task.Factory.StartNew(() =>
            {
                if(file_path!=null)
                {
                    string url = WCClient.Utility.GetSepcialData("LocalVideTranscodingThreSupDir");
                    if (file_url != null && !file_url.Equals(""))
                    {
                        url = WCClient.Utility.GetSepcialData("LocalVideTranscodingThreSupDir") + @"\" + Config.AccountID + "\\Yulu_CAI" + file_url;
                    }

                    // After transcoding returns true, the task polls videInfo once a second for up
                    // to 20 seconds. The first non-null value is passed to UploadVideoFinsh on the
                    // UI thread and then cleared. If none arrives, nothing is reported.
                    if (transcoding(file_path,url,"", Config.AccountID, file_type, upload_dec)) {
                        try
                        {
                            for (int i = 0; i < 20; i++)
                            {
                                Thread.Sleep(1000);
                                if (videInfo==null)
                                {
                                    continue;
                                }
                                
                                this.Invoke((EventHandler)(delegate
                                {
                                    this.UploadVideoFinsh(videInfo, file_type, file_url);
                                    videInfo = null;
                                }));
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            System.IO.File.AppendAllText("C:/Users/Administrator/Desktop/trans.txt",e.ToString()+"\r\n");
                            // A failure while waiting calls UploadVideoFinsh with null, which
                            // returns immediately.
                            this.Invoke((EventHandler)(delegate
                            {
                                this.UploadVideoFinsh(null, 0, null);
                            }));
                            return;
                        }
                    }
                }
            });
        }

        /**
         * @description 上传视频成功并且获取视\频地址之后的回调-》发送贴图等到指定会话中
         * @date 2019-2-12
         * @param fileContent:视频信息;file_type:要更新的文件类型
         */
        public void UploadVideoFinsh(string fileContent,int file_type,string file_url) {
                 // Null content is ignored. Otherwise the JSON's data field is passed as both URL
                 // and path, together with fileName, to Upload_Kf_Service_File with the
                 // HTMLPAGE.InsertUploadFile callback.
                 if(fileContent==null)
                 {
                    return;
                 }
            JObject json = JsonConvert.DeserializeObject(fileContent) as JObject;
               
                  RequestCommon.Upload_Kf_Service_File(CheckData.Check_String(json["data"]), CheckData.Check_String(json["fileName"]), "HTMLPAGE.InsertUploadFile", CheckData.Check_String(json["data"]), file_type);
                  // A non-empty file_url is additionally sent to UploadVideoMulFile, and its
                  // result is not examined.
                  if (file_url != null && !file_url.Equals(""))
                  {
                    var t = RequestCommon.UploadVideoMulFile(file_url);
                    
                  }
                return;
            }

            /// <summary>
            /// 文件上传失败
            /// </summary>
            /// <param name="path"></param>
            public void file_tcp_Fail(string callback, string tip,int i,string path_file,string path,string byte_data,bool state,int file_type,string file_url,string err_info)
        {
              // Builds a JavaScript object literal { success: false, errInfo: ... }, where errInfo
              // is JSON-serialised so quotes in the text stay valid. The default message applies
              // to any code not handled below.
              var  ret = string.Format("{{ success: false ,errInfo:{0}}}", JsonConvert.SerializeObject("upload server error"));
              // state selects the branch. true maps the code to a message. false keeps the default
              // message and first evaluates callback(tip,true) in the gallery frame, escaped the
              // same way as success callbacks.
              if(state)
            {

               

               
                // Codes 3, 4, 5, 10000, 10001 and 10002 each have their own message. 10000 and
                // 10002 embed the file name in tip, and 10001 passes the server's err_info through
                // as given.
                if (i == 3)
                {
                    ret = string.Format("{{ success: false ,errInfo:{0}}}", JsonConvert.SerializeObject("您选择的此文件已经在上传服务器有同名文件,不需要重复上传!"));
                }
                else if (i == 4)
                {
                    ret = string.Format("{{ success: false ,errInfo:{0}}}", JsonConvert.SerializeObject("文件注册失败 ！"));
                }
                else if (i == 5)
                {
                    ret = string.Format("{{ success: false ,errInfo:{0}}}", JsonConvert.SerializeObject("服务器错误！"));
                }
                else if (i == 10000)
                {
                    ret = string.Format("{{ success: false ,errInfo:{0}}}", JsonConvert.SerializeObject("传输文件:" + tip + "上传不成功，服务器传输繁忙！"));
                }
                else if (i == 10001)
                {
                    ret = string.Format("{{ success: false ,errInfo:{0}}}", JsonConvert.SerializeObject(err_info));
                }
                else if (i == 10002)
                {
                    ret = string.Format("{{ success: false ,errInfo:{0}}}", JsonConvert.SerializeObject("传输文件:" + tip + "上传到通讯中心不成功！"));
                }
                }
            else
            {
                this.Invoke((EventHandler)(delegate
                {
                    string script = string.Format("{0}('" + tip + "',true)", callback);
                    script = script.Replace("\\", "\\\\");
                    script = script.Replace("\'", "\\\'");
                    this.Chromium.Browser.GetFrame("@FRM/gallery").ExecuteJavaScript("eval('" + script + "')");
                }));
            }

            // Both branches then pass the callback name and failure object to the editor provider,
            // or call the callback directly with the object, and refresh the byte_data element.
            this.Invoke((EventHandler)(delegate
                {
                    var pamt = " "
                    + "if (window.HtmlEditorProvider) {\r\n"
                    + "window.HtmlEditorProvider.addUploaderFile('" + callback + "'," + ret + ");\r\n"
                    + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                    + "} "
                    + "if (ActiveXObject) {\r\n"
                    + callback + "(" + ret + ");\r\n"
                    + "document.getElementById('byte_data').innerText='" + byte_data + "';\r\n"
                    + "}";
                    ExecuteScript(pamt);
                    return; 
            }));
        }


        //被动链接最大次数
         int num = 1;

        //数据的长度  只能获取一次，获取两次会报错
        int Proto_data_length = 0;

        /// <summary>
        /// The first call sets Proto_data_length to 10000*10000 = 100,000,000, bumps num to 2, and
        /// returns true. Every later call returns false and leaves the length as it was, and
        /// nothing here resets num.
        /// </summary>
        public bool Get_Proto_Length()
        {
             
            if (num == 1) {
                Proto_data_length = 10000 * 10000;
                num++;
                return true;
            }
            return false;
        }

        public void Up_load_Proto()
        {

        }

        /// <summary>
        /// Creates a fresh FileTransferClient and asks whether the file server is reachable. A
        /// false answer or any exception yields false.
        /// </summary>
        public Boolean IsUploadServerConnoction(){
            
            
            bool isConn = true;
            try {
            
            FileTransferClient tcp_transfer = new FileTransferClient();
            if(!tcp_transfer.IsConnectFileServer())
            {
                isConn = false;
            }
            }catch(Exception e)
            {
                isConn = false;
            }
            return isConn;
        }

        /// <summary>
        /// Closes the SETTINGS popup and any open layer before opening the layer for type. Pages
        /// are 1 optionPlus, 2 session banner, 3 keycode, 4 upload banner, 5 statistics, 7 login
        /// patron, 9 word and 10 desktop alerts, each with 2 as the last argument. Types 6 and 8
        /// open admin pages through OPENLAYERWITH, and any other value only closes.
        /// </summary>
        public void OpenConfigLayer(int type)
        {
            this.window.MainPage.ClosePopup("SETTINGS");
            this.window.MainPage.Invoke("HtmlUI.CLOSELAYER");
           
            switch (type)
            {
                case 1:
                    {
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYER", "config/optionPlus", null, 2);
                        break;
                    }
                case 3:
                    {
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYER", "config/keycode", null, 2);
                        break;
                    }
                case 2:
                    {
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYER", "config/session.component.banner", null, 2);
                        break;
                    }
                case 4:
                    {
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYER", "config/upload.component.banner", null, 2);
                        break;
                    }
                case 5:
                    {
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYER", "manager/statistics", null, 2);
                        break;
                    }
                case 6:
                    {
                        // These admin pages pass title, URL, toolbar and window placement as one
                        // JSON object instead of a page path.
                        var pagems = new
                        {
                            title = "IP访问黑名单",
                            url = "http://admin.service.example/API/manager.SessionBlacklist.aspx",
                            toolbar = "less",
                            window = "center",
                            toolbarClass = "simple"
                        };
                        var jsonString = JsonConvert.SerializeObject(pagems);
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYERWITH", jsonString);
                        break;
                    }
                case 7:
                    {
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYER", "config/login.component.patron", null, 2);
                        break;
                    }
                case 8:
                    {
                        var pagems = new
                        {
                            title = "客服功能-数据管理",
                            url = "http://admin.service.example/API/manager.UploadFileList.aspx",
                            toolbar = "less",
                            window = "center",
                            toolbarClass = "simple"
                        };
                        var jsonString = JsonConvert.SerializeObject(pagems);
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYERWITH", jsonString);
                        break;
                    }
                case 9:
                    {
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYER", "config/word", null, 2);
                        break;
                    }
                case 10:
                    {
                        this.window.MainPage.Invoke("HtmlUI.OPENLAYER", "config/desktopalerts", null, 2);
                        break;
                    }
            }
        }
        public void LayerOptionsToPlus()
        {
            // Triggers the TOOLS_PLUS toolbar button through the menubar page's
            // CONTAINER.@DETAILBAR frames, so the options layer opens as if clicked.
            this.window.MenubarPage.Invoke("CONTAINER.@DETAILBAR.frames['*'].CHROME.TOOLBARITEM.triggerButtonClick('TOOLS_PLUS');");
        }

        /// <summary>
        /// Key and IV are set on the shared Cryptography state before the worker thread starts, and
        /// AESDecrypt on that thread uses whatever values are set when it runs. The plaintext
        /// reaches the callback on the UI thread through BeginInvoke.
        /// </summary>
        public void shareDeciphering(string callback, string tip, string decipherIV, string decipherKey)
        {
            Cryptography.SetKey(decipherKey);
            Cryptography.SetIV(decipherIV);
            Thread t = new Thread(delegate ()
            {
                string cryData = Cryptography.AESDecrypt(tip);
                this.BeginInvoke(new Action(() => { this.window.MainPage.Invoke(callback, cryData); }));
            });
            t.Start();
        }

        /**
         * @description 压缩方法
         * @date 2019-03-14
         * @params callback-回调函数,tip:压缩内容
         */
        public void shareCompress(string callback,string tip)
        {
            // Compresses tip with ZipHelperCommon on a new thread and passes the result to the
            // callback through BeginInvoke, so the page call does not block.
            Thread t = new Thread(delegate ()
            {
                string cryData = ZipHelperCommon.CompressString(tip);
                this.BeginInvoke(new Action(() => { this.window.MainPage.Invoke(callback, cryData); }));
            });
            t.Start();
        }

        /**
       * @description 解压方法
       * @date 2019-03-14
       * @params callback-回调函数,tip:压缩内容
       */
        public void shareDeCompress(string callback, string tip)
        {
            // Mirrors shareCompress with DecompressString, handing the expanded text to the same
            // kind of callback.
            Thread t = new Thread(delegate ()
            {
                string cryData = ZipHelperCommon.DecompressString(tip);
                this.BeginInvoke(new Action(() => { this.window.MainPage.Invoke(callback, cryData); }));
            });
            t.Start();
        }

        /**
         * @description 加密方法
         * @date 2019-03-14
         * @params tip 要加密内容
         *         decipherIV
         *         decipherKey
         */
        public void shareCreateEncipheringValues(string callback, string tip, string decipherIV, string decipherKey)
        {
                // Mirrors shareDeciphering: key and IV are set on the shared Cryptography state
                // first, then AESEncrypt runs on its own thread and the ciphertext goes to the
                // callback.
                Cryptography.SetKey(decipherKey);
                Cryptography.SetIV(decipherIV);
            Thread t = new Thread(delegate ()
            {
                string cryData = Cryptography.AESEncrypt(tip);
                this.BeginInvoke(new Action(() => { this.window.MainPage.Invoke(callback, cryData); }));
            });
            t.Start();
        }

        public string shareGetCookieValue(string name, string domain)
       {
            return Config.GetCookieValue(name, domain);
       }

        /// <summary>
        /// 获取MAC地址
        /// </summary>
        /// <returns></returns>
        public string GetLocalMachineMac()
        {
            return ConfigurationManager.LocalMachineMac;
        }

        /// <summary>
        /// 获取本地另存路径
        /// </summary>
        /// <returns></returns>
        public string GetLocalCacheSaveAsAbsolutePath()
        {
            return ConfigurationManager.Instance.GetLocalCachePath();
        }

        /// <summary>
        /// 保存本地另存路径
        /// </summary>
        /// <returns></returns>
        public void SetLocalCacheSaveAsAbsolutePath(string path)
        {
            // Shows a 1000 ms bubble tip in the @APP frame, then stores path through the CachePath
            // property.
            TipMessage.BubbleTip(Chromium.GetFrame("@APP"), "操作指引", "设置已生效", "已完成设置本地另存路径", 1000);
            ConfigurationManager.Instance.CachePath = path;
        }

        public void ClearLocalCacheSaveAsAbsolutePath()
        {
            // Shows a longer 9000 ms tip and then empties the stored path through the cachePath
            // member.
            TipMessage.BubbleTip(Chromium.GetFrame("@APP"), "操作指引", "设置已生效", "已清理本地另存路径，您下次右击另存图片时需要选择存储位置", 9000);
            ConfigurationManager.Instance.cachePath = "";
        }

        /**
        * @description 进入新建工单界面
        * @date 2019-6-28
        * @param  
        */
        public void OPen_CreateWorkOrder()
        {
            // The work-order dialog runs modally on its own STA thread, so the main form keeps
            // processing messages while it is open.
            Thread newthread = new Thread(delegate ()
            {
            WorkOrderNewForm Form = new WorkOrderNewForm();
            Form.ShowDialog();
            });
            newthread.SetApartmentState(ApartmentState.STA);
            newthread.Start();
        }

        /**
        * @description 进入待办工单界面
        * @date 2019-6-28
        * @param  
        */
        public void OPen_ToDoOrder()
        {
            // Same pattern as OPen_CreateWorkOrder: the to-do list opens as a modal dialog on its
            // own STA thread.
            Thread newthread = new Thread(delegate ()
            {
                WorkOrderHome ret = new WorkOrderHome();
                ret.ShowDialog();
            });
            newthread.SetApartmentState(ApartmentState.STA);
            newthread.Start();
        }

        /*
         *@description 查询是否授权工单配置核查工单配置数据
         *@param：
         *@date 2019-7-17
         */
        public bool QueryUserIsValid()
        {
            return WorkOrderNewForm.WorkOrderConfigCheck();
        }


        public void updateFiveRandomSession(string id)
        {
            FiveRandomSelectSession.RealseFiveRandomSession(21, "update", id);
        }

        /**
         * @description 显示通知显示接口 
         * @param value 通知内容
         * @date 2019-8-29
         */
        public void  ShowWindowsTip(string value)
        {
            // The tip stays for 3000 ms.
            SystemTip.ShowMessageTip(value,3000);
        }

        /**
         *@description 从本地获取要发送的截屏信息
         *@param  IsCommon  是否为公共图片库  IsChange   是否替换原来图片库的图片
         *@date 2019-8-29
         */
        public  Image  GetLocalPrintScreen(bool IsCommon, bool IsChange)
        {
            return PrintScreen.GetLocalPrintScreen(IsCommon, IsChange);
        }
       /**
        * @description 删除文件
        *@param
        *@date 2019-8-29
        */
        public void ReleaseDeleteFile(string path)
        {
            try
            {
                // Resolves path under the account's Yulu_CAI folder as CopyPhoto does, with data
                // also accepted as a known extension. The file is deleted only if the result stays
                // inside that folder, and exceptions go to the console.
                string mealsdir = WCClient.Utility.GetSepcialData("LocalImageCacheDir") + "\\" + Config.AccountID + "\\Yulu_CAI" + path;
                if (mealsdir != null)
                {
                    string type = mealsdir.Substring(mealsdir.LastIndexOf(".") + 1);
                    if (type != "jpg" && type != "png" && type != "gif" && type != "jpeg" && type != "bmp"
                        && type != "mp3" && type != "mp4"
                        && type != "data")
                    {
                        string mealsdir1 = mealsdir.Replace("凶", ".");
                        string type1 = mealsdir1.Substring(mealsdir1.LastIndexOf(".") + 1);
                        if (type1 != "jpg" && type1 != "png" && type1 != "gif" && type1 != "jpeg" && type1 != "bmp"
                        && type1 != "mp3" && type1 != "mp4" && type != "data")
                        {
                            mealsdir1 = mealsdir.Replace("XXX", ".");
                            type1 = mealsdir1.Substring(mealsdir1.LastIndexOf(".") + 1);
                        }
                        mealsdir = mealsdir1;
                    }
                    string deleteBaseDir = WCClient.Utility.GetSepcialData("LocalImageCacheDir") + "\\" + Config.AccountID + "\\Yulu_CAI";
                    if (!IsPathInsideFolder(deleteBaseDir, mealsdir))
                    {
                        return;
                    }
                    File.Delete(mealsdir);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /**
         *@description 删除文件夹
         *@params
         *@date 2019-8-29
         */
        public bool ReleaseDeleteFileDict(string ldir)
        {
            try
            {
              return  false;
            }
            catch (Exception e)
            {

                Console.WriteLine(e.ToString());
                return false;
            }
        }

        public void OpenDirectories(string ldir)
        {
            // Recovers a dotted extension for non-image names as CopyPhoto does. The path is then
            // switched to backslashes and O: is rewritten as O:1 before the file is looked up.
            string type = ldir.Substring(ldir.LastIndexOf(".") + 1);
            if(type!="jpg" && type != "png" && type != "gif" && type != "jpeg" && type != "bmp")
            {
                string mealsdir = ldir.Replace("凶", ".");
                string type1 = mealsdir.Substring(mealsdir.LastIndexOf(".") + 1);
                if (type1 != "jpg" && type1 != "png" && type1 != "gif" && type1 != "jpeg" && type1 != "bmp")
                {
                    mealsdir = ldir.Replace("XXX", ".");
                    type1 = mealsdir.Substring(mealsdir.LastIndexOf(".") + 1);
                }
                ldir = mealsdir;
            }
            ldir = ldir.Replace("/","\\");
            ldir = ldir.Replace("O:", "O:1");
            try
            {
                if (System.IO.File.Exists(ldir))
                {
                    // For an existing file, each process whose main window title contains 文件资源管理器
                    // has its window set topmost (-1), then back to not topmost (-2). Flags 3 keep
                    // its size and position. Processes whose title cannot be read are skipped by
                    // the inner catch.
                    foreach (Process proc in Process.GetProcesses())
                    {
                        try
                        {
                            if (proc.MainWindowTitle.Contains("文件资源管理器"))
                            {
                                SetWindowPos(proc.MainWindowHandle, (System.IntPtr)(-1), 0, 0, 0, 0, 3);
                                SetWindowPos(proc.MainWindowHandle, (System.IntPtr)(-2), 0, 0, 0, 0, 3);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.ToString());
                        }
                    }
                    // explorer /e,/select opens a window with the file selected. Double quotes are
                    // stripped from the path before it is wrapped in quotes.
                    System.Diagnostics.Process.Start("explorer", "/e,/select,\"" + ldir.Replace("\"", "") + "\"");
                }
                else
                {
                    // A missing file with a drive-style path still asks explorer.exe to select it
                    // through ShellExecute. Other paths are passed to ShellExecute as the file to
                    // open, prefixed with /select.
                    if (ldir.Substring(1, 1) == ":")
                    {
                        string sh = "explorer.exe";
                        string arguments = " /select, \"" + ldir.Replace("\"", "") + "\" ";

                        ShellExecute(IntPtr.Zero, "Open", sh, arguments, null, 1);

                    }
                    else
                    {
                        string arguments = " /select, " + ldir + " ";

                        ShellExecute(IntPtr.Zero, "Open", arguments, null, null, 1);
                    }
                }
            }

            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }






        /**
         * @description 操作数据库(下载)
         */
         public void XClientChromeWindow()
        {
           
            // Mirrors the selected session's latest chat record into the database at
            // Presets\lc.mdb beside the executing assembly. The visitor row in VisitorInfo is
            // keyed by vnccj, the visitor id. Each visitor's messages live in a table named TBL_
            // plus that id, such as TBL_1024 for visitor 1024.
            String path ="";
           
            try
            {
                path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                int i = path.LastIndexOf("\\");
                String tep_1 = path.Substring(0, i + 1);
                path = tep_1 + @"Presets\lc.mdb";
                // Without the database file, or with no selected session, nothing is written and
                // no error is raised.
                if (File.Exists(path))
                {
                    SqlHelper.ConnectionString = "Data Source=" + path;

                    if (session != null)
                    {
                        // The visitor id is converted with Convert.ToInt64, so a non-numeric id
                        // throws into the outer catch before any query runs.
                        string sqlIsExit = "Select * from VisitorInfo where vnccj = " + Convert.ToInt64(session.visitorid);

                        var isExit = SqlHelper.ADOConnection.Execute(sqlIsExit); //判断是否存在当前访客的信息
                        // An existing visitor row leads to updates only. Otherwise the row is
                        // inserted first in the else branch.
                        if (isExit.Next)
                        {
                            var curRecentRecord = GetRecentRecord();
                            string sql = "";
                            string sqlIsExitChat = "";
                            string sqlIsExitChat_1 = "";

                            // Without a recent record there is nothing to mirror, so the visitor
                            // row is not even refreshed.
                            if (curRecentRecord != null)
                            {
                                sqlIsExitChat = "Select * from  " + "TBL_" + Convert.ToInt64(session.visitorid) + " where date = @date AND msg = @msg";
                                sqlIsExitChat_1 = "Select * from  " + "TBL_" + Convert.ToInt64(session.visitorid) + " where date = @date";

                                sql = "Insert into " + "TBL_" + Convert.ToInt64(session.visitorid) + " values(@id,@sessionid,@from,@fromtype,@date,@msg,@msg_html,@msgtype,@msgstate,@m_session)";

                                // A record whose userid is 0 inserts NULL into the last column
                                // instead of the m_session value.
                                if (curRecentRecord.userid == 0)
                                {
                                    sql = "Insert into " + "TBL_" + Convert.ToInt64(session.visitorid) + " values(@id,@sessionid,@from,@fromtype,@date,@msg,@msg_html,@msgtype,@msgstate,NULL)";
                                }
                                // Two counts drive the message write: rows sharing the record's
                                // date, and rows matching both the date and the message text.
                                int isExitChat_1 = SqlHelper.ADOConnection.Execute(sqlIsExitChat_1, new { date = curRecentRecord.datetime }).Count(); //判断是否存在当前消息时间戳相同的聊天信息
                                int isExitChat = SqlHelper.ADOConnection.Execute(sqlIsExitChat, new { date = curRecentRecord.datetime, msg = curRecentRecord.message }).Count(); //判断是否存在当前消息的聊天信息
                                CurrentSessionInfo curInfo = getCurrentSessionInfo();
                                // The visitor row is refreshed from the session and
                                // getCurrentSessionInfo on every call, before the message
                                // decision.
                                string sql1 = "Update VisitorInfo SET name = @name "
                                    + ",group_name = @group_name "
                                    + ",region = @region "
                                    + ",subject = @subject "
                                    + ",refer = @refer "
                                    + ",browser = @browser "
                                    + ",page_title = @page_title "
                                    + ",page_url = @page_url "
                                    + ",requestid = @requestid "
                                    + ",current_state = @current_state "
                                    + ",operator = @operator "
                                    + ",operator_dispatcher = @operator_dispatcher "
                                    + ",latestchat_time = @latestchat_time "
                                    + ",create_time = @create_time "
                                    + ",AccountContactId = @AccountContactId "
                                    + ",vmobile = @vmobile "
                                    + ",vemail = @vemail "

                                    +" WHERE vnccj = " + Convert.ToInt64(session.visitorid);

                                var paramsUpdate = new
                                {


                                    name = session.visitorname,
                                    group_name = curInfo.group_name,
                                    region = curInfo.region,
                                    subject = session.subject,
                                    refer = session.refer,
                                    browser = session.aired,
                                    page_title = session.page.title,
                                    page_url = session.page.url,
                                    requestid = curInfo.requestid,
                                    current_state = curInfo.current_state,
                                    @operator = curInfo.operator_name,
                                    operator_dispatcher = curInfo.operator_dispatcher,
                                    latestchat_time = curInfo.latestchat_time,
                                    create_time = session.createTime,
                                    AccountContactId = session.AccountContactId,
                                    vmobile = session.vmobile,
                                    vemail = session.vemail,

                                };
                                SqlHelper.ADOConnection.Execute(sql1, paramsUpdate);
                                // No exact match but exactly one row at that date means that row
                                // is rewritten. The text gets the prefix 撤销 for mstate 1 or 编辑 for
                                // mstate 2, or stays unchanged for 0. Data is emptied and msgstate
                                // reset to 0. Any other mstate writes an empty message.
                                if (isExitChat == 0&& isExitChat_1==1)
                                {
                                    string cMsg = "";
                                    if(curRecentRecord.mstate == 0)
                                    {
                                        cMsg = "" + curRecentRecord.message;
                                    }else if(curRecentRecord.mstate == 1)
                                    {
                                        cMsg = "撤销" + curRecentRecord.message;
                                    }else if(curRecentRecord.mstate == 2)
                                    {
                                        cMsg = "编辑" + curRecentRecord.message;
                                    }

                                    string sqlStr = "Update TBL_" + Convert.ToInt64(session.visitorid) + " SET msg = @msg "
                                    + " , content = @content "
                                    + " , data = @data"
                                    + " , msgstate = @msgstate "

                                    + " WHERE date = @date";

                                    // data:image is rewritten with a full-width colon in the msg
                                    // column only, while content keeps the text unchanged.
                                    var replaceMsgContent = cMsg.Replace("data:image", "data：image");

                                    var paramsMsgContent = new
                                    {
                                        msg = replaceMsgContent,
                                        content = cMsg,
                                        data = "",
                                        msgstate = "0",
                                        date = curRecentRecord.datetime,
                                    };
                                    SqlHelper.ADOConnection.Execute(sqlStr, paramsMsgContent);
                                }
                                else if (isExitChat == 0)
                                {
                                    var replaceMessage = curRecentRecord.message.Replace("data:image", "data：image");
                                    // The stored HTML drops every <br/> tag.
                                    var replaceHtml = curRecentRecord.html.Replace("<br/>", "");
                                    var paramsChat = new
                                    {
                                        id = 0,
                                        sessionid = session.visitorid,
                                        from = curRecentRecord.from,
                                        fromtype = curRecentRecord.fromtype,
                                        date = curRecentRecord.datetime,
                                        msg = replaceMessage,
                                        msg_html = replaceHtml,
                                        msgtype = curRecentRecord.msgtype,
                                        msgstate = curRecentRecord.mstate,
                                        m_session = "c_MsgId",
                                        u_session = curRecentRecord.userid
                                    };
                                    SqlHelper.ADOConnection.Execute(sql, paramsChat);
                                }
                                else if (isExitChat == 1)
                                {
                                    string sqlStr = "Update TBL_" + Convert.ToInt64(session.visitorid) + " SET msg = @msg, msg_html = @msg_html, msgstate = @msgstate WHERE msg = @oldmsg";
                                    var replaceMsg = curRecentRecord.message.Replace("data:image", "data：image");
                                    var replaceHtmlMsg = curRecentRecord.html.Replace("<br/>", "");
                                    var paramsMsg = new
                                    {
                                        msg = replaceMsg,
                                        msg_html = replaceHtmlMsg,
                                        msgstate = curRecentRecord.mstate,
                                        oldmsg = curRecentRecord.message
                                    };
                                    SqlHelper.ADOConnection.Execute(sqlStr, paramsMsg);
                                }
                            }
                        }
                        else
                        {
                            // A new visitor gets its VisitorInfo row inserted, only when a recent
                            // record exists, before the counts are taken. The row is then updated
                            // with the same values, and the message decision matches the branch
                            // above.
                            string insertVinfo = "Insert into VisitorInfo values(@vnccj,@name ,@group_name,@region,@subject,@refer,@browser,@page_title,@page_url,@create_time,@requestid,@current_state,@operator,@operator_dispatcher,@latestchat_time,@AccountContactId,@vmobile,@vemail)";

                            var curRecentRecord = GetRecentRecord();
                            string sql = "";
                            string sqlIsExitChat = "";
                            string sqlIsExitChat_1 = "";

                            if (curRecentRecord != null)
                            {
                                sqlIsExitChat = "Select * from  " + "TBL_" + Convert.ToInt64(session.visitorid) + " where date = @date AND msg = @msg";
                                sqlIsExitChat_1 = "Select * from  " + "TBL_" + Convert.ToInt64(session.visitorid) + " where date = @date";

                                sql = "Insert into " + "TBL_" + Convert.ToInt64(session.visitorid) + " values(@id,@sessionid,@from,@fromtype,@date,@msg,@msg_html,@msgtype,@msgstate,@m_session)";

                                if (curRecentRecord.userid == 0)
                                {
                                    sql = "Insert into " + "TBL_" + Convert.ToInt64(session.visitorid) + " values(@id,@sessionid,@from,@fromtype,@date,@msg,@msg_html,@msgtype,@msgstate,NULL)";
                                }

                                CurrentSessionInfo curInfo = getCurrentSessionInfo();
                                var params1 = new
                                {
                                    vnccj = Convert.ToInt64(session.visitorid),
                                    name = session.visitorname,
                                    group_name = curInfo.group_name,
                                    region = curInfo.region,
                                    subject = session.subject,
                                    refer = session.refer,
                                    browser = session.aired,
                                    page_title = session.page.title,
                                    page_url = session.page.url,
                                    requestid = curInfo.requestid,
                                    current_state = curInfo.current_state,
                                    @operator = curInfo.operator_name,
                                    operator_dispatcher = curInfo.operator_dispatcher,
                                    latestchat_time = curInfo.latestchat_time,
                                    create_time = session.createTime,
                                    AccountContactId = session.AccountContactId,
                                    vmobile = session.vmobile,
                                    vemail = session.vemail
                                };
                                SqlHelper.ADOConnection.Execute(insertVinfo, params1);
                                int isExitChat = SqlHelper.ADOConnection.Execute(sqlIsExitChat, new { date = curRecentRecord.datetime, msg = curRecentRecord.message }).Count(); //判断是否存在当前消息的聊天信息
                                int isExitChat_1 = SqlHelper.ADOConnection.Execute(sqlIsExitChat_1, new { date = curRecentRecord.datetime }).Count(); //判断是否存在当前消息时间戳相同的聊天信息

                                string sql1 = "Update VisitorInfo SET name = @name "
                                    + ",group_name = @group_name "
                                    + ",region = @region "
                                    + ",subject = @subject "
                                    + ",refer = @refer "
                                    + ",browser = @browser "
                                    + ",page_title = @page_title "
                                    + ",page_url = @page_url "
                                    + ",requestid = @requestid "
                                    + ",current_state = @current_state "
                                    + ",operator = @operator "
                                    + ",operator_dispatcher = @operator_dispatcher "
                                    + ",latestchat_time = @latestchat_time "
                                    + ",create_time = @create_time "
                                    + ",AccountContactId = @AccountContactId "
                                    + ",vmobile = @vmobile "
                                    + ",vemail = @vemail "

                                    + " WHERE vnccj = " + Convert.ToInt64(session.visitorid);

                                var paramsUpdate = new
                                {


                                    name = session.visitorname,
                                    group_name = curInfo.group_name,
                                    region = curInfo.region,
                                    subject = session.subject,
                                    refer = session.refer,
                                    browser = session.aired,
                                    page_title = session.page.title,
                                    page_url = session.page.url,
                                    requestid = curInfo.requestid,
                                    current_state = curInfo.current_state,
                                    @operator = curInfo.operator_name,
                                    operator_dispatcher = curInfo.operator_dispatcher,
                                    latestchat_time = curInfo.latestchat_time,
                                    create_time = session.createTime,
                                    AccountContactId = session.AccountContactId,
                                    vmobile = session.vmobile,
                                    vemail = session.vemail,

                                };
                                SqlHelper.ADOConnection.Execute(sql1, paramsUpdate);
                                if (isExitChat == 0 && isExitChat_1 == 1)
                                {
                                    string cMsg = "";
                                    if (curRecentRecord.mstate == 0)
                                    {
                                        cMsg = "" + curRecentRecord.message;
                                    }
                                    else if (curRecentRecord.mstate == 1)
                                    {
                                        cMsg = "撤销" + curRecentRecord.message;
                                    }
                                    else if (curRecentRecord.mstate == 2)
                                    {
                                        cMsg = "编辑" + curRecentRecord.message;
                                    }
                                    string sqlStr = "Update TBL_" + Convert.ToInt64(session.visitorid) + " SET msg = @msg "
                                    + " , content = @content "
                                    + " , data = @data"
                                    + " , msgstate = @msgstate "

                                    + " WHERE date = @date";

                                    var replaceMsgContent =  cMsg.Replace("data:image", "data：image");

                                    var paramsMsgContent = new
                                    {
                                        msg = replaceMsgContent,
                                        content = cMsg,
                                        data = "",
                                        msgstate = "0",
                                        date = curRecentRecord.datetime,
                                    };
                                    SqlHelper.ADOConnection.Execute(sqlStr, paramsMsgContent);
                                }
                                else if (isExitChat == 0)
                                {
                                   
                                    var replaceMessage = curRecentRecord.message.Replace("data:image", "data：image");
                                    var replaceHtml = curRecentRecord.html.Replace("<br/>", "");
                                    var paramsChat = new
                                    {
                                        id = 0,
                                        sessionid = session.visitorid,
                                        from = curRecentRecord.from,
                                        fromtype = curRecentRecord.fromtype,
                                        date = curRecentRecord.datetime,
                                        msg = replaceMessage,
                                        msg_html = replaceHtml,
                                        msgtype = curRecentRecord.msgtype,
                                        msgstate = curRecentRecord.mstate,
                                        m_session = "c_MsgId",
                                        u_session = curRecentRecord.userid
                                    };
                                    SqlHelper.ADOConnection.Execute(sql, paramsChat);
                                }
                                else if (isExitChat == 1)
                                {
                                    string sqlStr = "Update TBL_" + Convert.ToInt64(session.visitorid) + " SET msg = @msg, msg_html = @msg_html, msgstate = @msgstate WHERE msg = @oldmsg";
                                    var replaceMsg = curRecentRecord.message.Replace("data:image", "data：image");
                                    var replaceHtmlMsg = curRecentRecord.html.Replace("<br/>", "");
                                    var paramsMsg = new
                                    {
                                        msg = replaceMsg,
                                        msg_html = replaceHtmlMsg,
                                        msgstate = curRecentRecord.mstate,
                                        oldmsg = curRecentRecord.message
                                    };
                                    SqlHelper.ADOConnection.Execute(sqlStr, paramsMsg);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.Write(e.ToString());
            }
           

        }

        /// <summary>
        /// Does the same mirroring as XClientChromeWindow, but the VisitorInfo key and TBL_ table
        /// come from sid, while the row contents still come from the selected session. A session
        /// must therefore still be selected for anything to be written.
        /// </summary>
        public void XClientChromeWindowS(long sid)
        {
            String path = "";
            string c = "";
            string header = "";
            try
            {

                path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                int i = path.LastIndexOf("\\");
                String tep_1 = path.Substring(0, i + 1);
                path = tep_1 + @"Presets\lc.mdb";
                if (File.Exists(path))
                {
                    SqlHelper.ConnectionString = "Data Source=" + path;

                    if (session != null)
                    {
                        // sid is already a long, so it is concatenated directly without the
                        // conversion the parameterless version needs.
                        string sqlIsExit = "Select * from VisitorInfo where vnccj = " + sid;

                        var isExit = SqlHelper.ADOConnection.Execute(sqlIsExit); //判断是否存在当前访客的信息
                        if (isExit.Next)
                        {
                            var curRecentRecord = GetRecentRecord();
                            string sql = "";
                            string sqlIsExitChat = "";
                            string sqlIsExitChat_1 = "";


                            if (curRecentRecord != null)
                            {
                                sqlIsExitChat = "Select * from  " + "TBL_" + sid + " where date = @date AND msg = @msg";
                                sqlIsExitChat_1 = "Select * from  " + "TBL_" + sid + " where date = @date";

                                sql = "Insert into " + "TBL_" + sid + " values(@id,@sessionid,@from,@fromtype,@date,@msg,@msg_html,@msgtype,@msgstate,@m_session)";

                                if (curRecentRecord.userid == 0)
                                {
                                    sql = "Insert into " + "TBL_" + sid + " values(@id,@sessionid,@from,@fromtype,@date,@msg,@msg_html,@msgtype,@msgstate,NULL)";
                                }
                                int isExitChat_1 = SqlHelper.ADOConnection.Execute(sqlIsExitChat_1, new { date = curRecentRecord.datetime }).Count(); //判断是否存在当前消息时间戳相同的聊天信息
                                int isExitChat = SqlHelper.ADOConnection.Execute(sqlIsExitChat, new { date = curRecentRecord.datetime, msg = curRecentRecord.message }).Count(); //判断是否存在当前消息的聊天信息
                                CurrentSessionInfo curInfo = getCurrentSessionInfo();
                                string sql1 = "Update VisitorInfo SET name = @name "
                                    + ",group_name = @group_name "
                                    + ",region = @region "
                                    + ",subject = @subject "
                                    + ",refer = @refer "
                                    + ",browser = @browser "
                                    + ",page_title = @page_title "
                                    + ",page_url = @page_url "
                                    + ",requestid = @requestid "
                                    + ",current_state = @current_state "
                                    + ",operator = @operator "
                                    + ",operator_dispatcher = @operator_dispatcher "
                                    + ",latestchat_time = @latestchat_time "
                                    + ",create_time = @create_time "
                                    + ",AccountContactId = @AccountContactId "
                                    + ",vmobile = @vmobile "
                                    + ",vemail = @vemail "

                                    + " WHERE vnccj = " + sid;

                                var paramsUpdate = new
                                {


                                    name = session.visitorname,
                                    group_name = curInfo.group_name,
                                    region = curInfo.region,
                                    subject = session.subject,
                                    refer = session.refer,
                                    browser = session.aired,
                                    page_title = session.page.title,
                                    page_url = session.page.url,
                                    requestid = curInfo.requestid,
                                    current_state = curInfo.current_state,
                                    @operator = curInfo.operator_name,
                                    operator_dispatcher = curInfo.operator_dispatcher,
                                    latestchat_time = curInfo.latestchat_time,
                                    create_time = session.createTime,
                                    AccountContactId = session.AccountContactId,
                                    vmobile = session.vmobile,
                                    vemail = session.vemail,

                                };
                                SqlHelper.ADOConnection.Execute(sql1, paramsUpdate);
                                if (isExitChat == 0 && isExitChat_1 == 1)
                                {
                                    string cMsg = "";


                                    if (curRecentRecord.mstate == 0)
                                    {
                                        cMsg = "" + curRecentRecord.message;
                                    }
                                    else if (curRecentRecord.mstate == 1)
                                    {
                                        cMsg = "撤销" + curRecentRecord.message;
                                    }
                                    else if (curRecentRecord.mstate == 2)
                                    {
                                        cMsg = "编辑" + curRecentRecord.message;
                                    }
                                    string sqlStr = "Update TBL_" + sid + " SET msg = @msg "
                                    + " , content = @content "
                                    + " , data = @data"
                                    + " , msgstate = @msgstate "

                                    + " WHERE date = @date";

                                    var replaceMsgContent = cMsg.Replace("data:image", "data：image");

                                    var paramsMsgContent = new
                                    {
                                        msg = replaceMsgContent,
                                        content = cMsg,
                                        data = "",
                                        msgstate = "0",
                                        date = curRecentRecord.datetime,
                                    };
                                    SqlHelper.ADOConnection.Execute(sqlStr, paramsMsgContent);
                                }
                                else if (isExitChat == 0)
                                {
                                    var replaceMessage = curRecentRecord.message.Replace("data:image", "data：image");
                                    var replaceHtml = curRecentRecord.html.Replace("<br/>", "");
                                    // The sessionid column receives sid rather than the session's
                                    // visitor id, so rows land under the visitor named by the
                                    // caller.
                                    var paramsChat = new
                                    {
                                        id = 0,
                                        sessionid = sid,
                                        from = curRecentRecord.from,
                                        fromtype = curRecentRecord.fromtype,
                                        date = curRecentRecord.datetime,
                                        msg = replaceMessage,
                                        msg_html = replaceHtml,
                                        msgtype = curRecentRecord.msgtype,
                                        msgstate = curRecentRecord.mstate,
                                        m_session = "c_MsgId",
                                        u_session = curRecentRecord.userid
                                    };
                                    SqlHelper.ADOConnection.Execute(sql, paramsChat);
                                }
                                else if (isExitChat == 1)
                                {
                                    string sqlStr = "Update TBL_" + sid + " SET msg = @msg, msg_html = @msg_html, msgstate = @msgstate WHERE msg = @oldmsg";
                                    var replaceMsg = curRecentRecord.message.Replace("data:image", "data：image");
                                    var replaceHtmlMsg = curRecentRecord.html.Replace("<br/>", "");
                                    var paramsMsg = new
                                    {
                                        msg = replaceMsg,
                                        msg_html = replaceHtmlMsg,
                                        msgstate = curRecentRecord.mstate,
                                        oldmsg = curRecentRecord.message
                                    };
                                    SqlHelper.ADOConnection.Execute(sqlStr, paramsMsg);
                                }
                            }
                        }
                        else
                        {
                            string insertVinfo = "Insert into VisitorInfo values(@vnccj,@name ,@group_name,@region,@subject,@refer,@browser,@page_title,@page_url,@create_time,@requestid,@current_state,@operator,@operator_dispatcher,@latestchat_time,@AccountContactId,@vmobile,@vemail)";

                            var curRecentRecord = GetRecentRecord();
                            string sql = "";
                            string sqlIsExitChat = "";
                            string sqlIsExitChat_1 = "";

                            if (curRecentRecord != null)
                            {
                                sqlIsExitChat = "Select * from  " + "TBL_" + sid + " where date = @date AND msg = @msg";

                                sqlIsExitChat_1 = "Select * from  " + "TBL_" + sid + " where date = @date";

                                sql = "Insert into " + "TBL_" + sid + " values(@id,@sessionid,@from,@fromtype,@date,@msg,@msg_html,@msgtype,@msgstate,@m_session)";

                                if (curRecentRecord.userid == 0)
                                {
                                    sql = "Insert into " + "TBL_" + sid + " values(@id,@sessionid,@from,@fromtype,@date,@msg,@msg_html,@msgtype,@msgstate,NULL)";
                                }

                                CurrentSessionInfo curInfo = getCurrentSessionInfo();
                                var params1 = new
                                {
                                    vnccj = sid,
                                    name = session.visitorname,
                                    group_name = curInfo.group_name,
                                    region = curInfo.region,
                                    subject = session.subject,
                                    refer = session.refer,
                                    browser = session.aired,
                                    page_title = session.page.title,
                                    page_url = session.page.url,
                                    requestid = curInfo.requestid,
                                    current_state = curInfo.current_state,
                                    @operator = curInfo.operator_name,
                                    operator_dispatcher = curInfo.operator_dispatcher,
                                    latestchat_time = curInfo.latestchat_time,
                                    create_time = session.createTime,
                                    AccountContactId = session.AccountContactId,
                                    vmobile = session.vmobile,
                                    vemail = session.vemail
                                };
                                SqlHelper.ADOConnection.Execute(insertVinfo, params1);
                                int isExitChat = SqlHelper.ADOConnection.Execute(sqlIsExitChat, new { date = curRecentRecord.datetime, msg = curRecentRecord.message }).Count(); //判断是否存在当前消息的聊天信息

                                int isExitChat_1 = SqlHelper.ADOConnection.Execute(sqlIsExitChat_1, new { date = curRecentRecord.datetime }).Count(); //判断是否存在当前消息时间戳相同的聊天信息

                                string sql1 = "Update VisitorInfo SET name = @name "
                                    + ",group_name = @group_name "
                                    + ",region = @region "
                                    + ",subject = @subject "
                                    + ",refer = @refer "
                                    + ",browser = @browser "
                                    + ",page_title = @page_title "
                                    + ",page_url = @page_url "
                                    + ",requestid = @requestid "
                                    + ",current_state = @current_state "
                                    + ",operator = @operator "
                                    + ",operator_dispatcher = @operator_dispatcher "
                                    + ",latestchat_time = @latestchat_time "
                                    + ",create_time = @create_time "
                                    + ",AccountContactId = @AccountContactId "
                                    + ",vmobile = @vmobile "
                                    + ",vemail = @vemail "

                                    + " WHERE vnccj = " + sid;

                                var paramsUpdate = new
                                {


                                    name = session.visitorname,
                                    group_name = curInfo.group_name,
                                    region = curInfo.region,
                                    subject = session.subject,
                                    refer = session.refer,
                                    browser = session.aired,
                                    page_title = session.page.title,
                                    page_url = session.page.url,
                                    requestid = curInfo.requestid,
                                    current_state = curInfo.current_state,
                                    @operator = curInfo.operator_name,
                                    operator_dispatcher = curInfo.operator_dispatcher,
                                    latestchat_time = curInfo.latestchat_time,
                                    create_time = session.createTime,
                                    AccountContactId = session.AccountContactId,
                                    vmobile = session.vmobile,
                                    vemail = session.vemail,

                                };
                                SqlHelper.ADOConnection.Execute(sql1, paramsUpdate);
                                if (isExitChat == 0 && isExitChat_1 == 1)
                                {
                                    string cMsg = "";


                                    if (curRecentRecord.mstate == 0)
                                    {
                                        cMsg = "" + curRecentRecord.message;
                                    }
                                    else if (curRecentRecord.mstate == 1)
                                    {
                                        cMsg = "撤销" + curRecentRecord.message;
                                    }
                                    else if (curRecentRecord.mstate == 2)
                                    {
                                        cMsg = "编辑" + curRecentRecord.message;
                                    }
                                    string sqlStr = "Update TBL_" + sid + " SET msg = @msg "
                                    + " , content = @content "
                                    + " , data = @data"
                                    + " , msgstate = @msgstate "

                                    + " WHERE date = @date";

                                    var replaceMsgContent = cMsg.Replace("data:image", "data：image");

                                    var paramsMsgContent = new
                                    {
                                        msg = replaceMsgContent,
                                        content = cMsg,
                                        data = "",
                                        msgstate = "0",
                                        date = curRecentRecord.datetime,
                                    };
                                    SqlHelper.ADOConnection.Execute(sqlStr, paramsMsgContent);
                                }
                                else if (isExitChat == 0)
                                {
                                    var replaceMessage = curRecentRecord.message.Replace("data:image", "data：image");
                                    var replaceHtml = curRecentRecord.html.Replace("<br/>", "");
                                    var paramsChat = new
                                    {
                                        id = 0,
                                        sessionid = sid,
                                        from = curRecentRecord.from,
                                        fromtype = curRecentRecord.fromtype,
                                        date = curRecentRecord.datetime,
                                        msg = replaceMessage,
                                        msg_html = replaceHtml,
                                        msgtype = curRecentRecord.msgtype,
                                        msgstate = curRecentRecord.mstate,
                                        m_session = "c_MsgId",
                                        u_session = curRecentRecord.userid
                                    };
                                    SqlHelper.ADOConnection.Execute(sql, paramsChat);
                                }
                                else if (isExitChat == 1)
                                {
                                    string sqlStr = "Update TBL_" + sid + " SET msg = @msg, msg_html = @msg_html, msgstate = @msgstate WHERE msg = @oldmsg";
                                    var replaceMsg = curRecentRecord.message.Replace("data:image", "data：image");
                                    var replaceHtmlMsg = curRecentRecord.html.Replace("<br/>", "");
                                    var paramsMsg = new
                                    {
                                        msg = replaceMsg,
                                        msg_html = replaceHtmlMsg,
                                        msgstate = curRecentRecord.mstate,
                                        oldmsg = curRecentRecord.message
                                    };
                                    SqlHelper.ADOConnection.Execute(sqlStr, paramsMsg);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are passed to Logger.TransactionException only while a session is
                // selected.
                if (session != null)
                {
                    c = WCClient.Code.Logger.TransactionException(this, e);
                }
                else
                {
                    Console.Write(c);
                }
            }


        }

        public String GetCafProductInfo()
        {
           var ret = DesktopaLerts.GetProductInfoValue();

            return ret;
        }

        public string GetNetPlatformAPIUrlDomain()
        {
            return WCClient.Utility.GetNetPlatformAPIUrlDomain();
        }

       /// <summary>
       /// Thin pass-throughs to UploadProto so page script can test the connection and exchange
       /// messages.
       /// </summary>
       public bool CefSharpIsConnection()
       {
          return UploadProto.CefSharpIsconnection();
       }
       public bool CefSharpSendMessage(String msg)
        {
            return UploadProto.SendMessage(msg);
        }
        public String CefSharpRecvMessage()
        {
          return  UploadProto.RecvMessage();
        }

        /// <summary>
        /// Does nothing before window exists. Otherwise it queues LOGON.doSignSocketLogon on the UI
        /// thread.
        /// </summary>
        public void JsToLogonSocket()
        {
            if(window != null)
            {
                this.BeginInvoke(new Action(() => { window.MainPage.Invoke("LOGON.doSignSocketLogon"); }));
            }
        }

        private bool _BindListener(object model, EventInfo evt, Delegate callback)
        {
            return EventInjector.Bind(model, evt, callback);
        }
        private bool _UnbindListener(object model, EventInfo evt, Delegate callback)
        {
            return EventInjector.Unbind(model, evt, callback);
        }

        /// <summary>
        /// Looks up the object registered under objGuid in ObjectModel and finds its public event
        /// evtname by reflection. It then attaches a handler that posts {target, sender, event} to
        /// Formium.doModelEventMsg on the UI thread. An unknown guid or event name returns false.
        /// </summary>
        public bool BindListener(string objGuid, string target, string evtname)
        {
            var model = ObjectModel.TryGetValue(objGuid, out object result);
            if (!model) return false;
            var event_handle = result.GetType().GetEvent(evtname);
            if (event_handle == null) return false;
            return _BindListener(result, event_handle, new EventHandler((s, e) =>
            {
                // JsonConvert output is a valid object literal, so it is spliced straight into the
                // script call without further escaping.
                var jsonobj = JsonConvert.SerializeObject(new { target = target, sender = objGuid, @event = evtname });
                this.BeginInvoke((MethodInvoker)delegate {
                    this.ExecuteScript("Formium.doModelEventMsg(" + jsonobj + ");");
                });
            }));
        }
        /// <summary>
        /// Performs the same lookups as BindListener and passes a newly built handler of the same
        /// shape to EventInjector.Unbind.
        /// </summary>
        public bool UnbindListener(string objGuid, string target, string evtname)
        {
            var model = ObjectModel.TryGetValue(objGuid, out object result);
            if (!model) return false;
            var event_handle = result.GetType().GetEvent(evtname);
            if (event_handle == null) return false;
            return _UnbindListener(result, event_handle, new EventHandler((s, e) =>
            {
                var jsonobj = JsonConvert.SerializeObject(new { target = target, sender = objGuid, @event = evtname });
                this.BeginInvoke((MethodInvoker)delegate {
                    this.ExecuteScript("Formium.doModelEventMsg(" + jsonobj + ");");
                });
            }));
        }
        /// <summary>
        /// Returns the named property's value as JSON, with enums written as their names by
        /// StringEnumConverter. An unknown guid, a missing property or a null value all return the
        /// same error object.
        /// </summary>
        public string GetBindListenerProperties(string objGuid, string propertyname)
        {
            var success = ObjectModel.TryGetValue(objGuid, out object result);
            if (success)
            {
                var property = result.GetType().GetProperty(propertyname);
                var retval = property != null ? property.GetValue(result, null) : null;
                if (retval != null)
                {
                    var jsonobj = JsonConvert.SerializeObject(retval, new Newtonsoft.Json.Converters.StringEnumConverter());
                    return jsonobj;
                }
            }

            var _jsonobj = JsonConvert.SerializeObject(new { error = true, message = "The instance is not successfully." });
            return _jsonobj;

        }
    }
}
