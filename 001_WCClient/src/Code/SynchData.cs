/*
 * Polls a server in a loop on a BackgroundWorker and turns each reply into a success or error
 * event. Each pass of DoWork posts the operator, session and tick values, decompresses and parses
 * the JSON reply, and leaves a coded object array in e.Result. RunWorkerCompleted reads that
 * array, counts failures, raises OnSuccess or OnError, and calls Start(false) for the next pass
 * unless it has returned or Cancel is set. The static tick fields carry the sync position from
 * each reply into the next request. Start(true) begins a fresh run and Stop ends it.
 */
using System;
using System.ComponentModel;
using System.Threading;
using WCClient.Code.Common;
using Newtonsoft.Json;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;
using WCClient.Resources;
using System.Runtime.CompilerServices;

namespace WCClient.Code
{
    public class SynchData
    {
        /// <summary>
        /// Backing field for Instance; it stays null until the first read of Instance.
        /// </summary>
        static SynchData _instance;

        /// <summary>
        /// Creates one shared SynchData on first access and returns that same object afterwards;
        /// the constructor is also public, so other instances can still be built.
        /// </summary>
        public static SynchData Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new SynchData();
                return _instance;
            }
        }

        /// <summary>
        /// Created lazily by the first DoWork pass and reused by every later pass; its presence is
        /// what makes later passes sleep before posting.
        /// </summary>
        HttpHelper _httpHelper;

        /// <summary>
        /// Runs DoWork off the calling thread; RunWorkerCompleted is raised through the context
        /// captured when RunWorkerAsync is called.
        /// </summary>
        private BackgroundWorker _worker;

        //成功事件
        public event OnSynchDataSuccessHandler OnSuccess;
        //错误事件
        public event OnSynchDataErrorHandler OnError;

        /// <summary>
        /// 失败次数
        /// </summary>
        int _fail;

        //是否取消
        public bool Cancel;

        /// <summary>
        /// Sync cursors sent with every request and overwritten from every successful reply;
        /// ServerTicks only ever grows, while the other four take the server's values as they are.
        /// </summary>
        public static long ServerTicks, STicks, MTicks, TTicks, OTicks;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SynchData()
        {
            // Wires both worker handlers once, so every later RunWorkerAsync call goes through the
            // same DoWork and RunWorkerCompleted pair; cancellation support is on so Stop can use
            // CancelAsync.
            OnSuccess = null;
            OnError = null;
            _httpHelper = null;
            _worker = new BackgroundWorker();
            _fail = 0;
            _worker.WorkerReportsProgress = false;
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += new DoWorkEventHandler(DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            Cancel = false;
        }

        /// <summary>
        /// 开始
        /// </summary>
        public void Start(bool start)
        {
            // A call made while a pass is still running is ignored, so the loop never runs two
            // passes at once.
            if (_worker.IsBusy)
                return;

            // Without a positive account id no request is made and the worker is not started;
            // listeners get an error event instead.
            if (Config.AccountID <= 0)
            {
                LogHelper.Log("无法启动同步，因账户Id无效");
                if (OnError != null)
                {
                    SynchDataErrorEventArgs e = new SynchDataErrorEventArgs();
                    e.Error = "线程不可用";
                    OnError(this, e);
                }
                return;
            }

            // Only an explicit start clears the failure count and the cancel flag; the automatic
            // restart passes false so failures keep adding up across passes.
            if (start)
            {
                _fail = 0;
                Cancel = false;
            }
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// 停止同步线程
        /// </summary>
        public void Stop()
        {
            // The flag is set even when the worker is idle, so a pending restart check at the end
            // of RunWorkerCompleted also stops the loop.
            Cancel = true;
            if (!_worker.IsBusy)
                return;
            // Sets CancellationPending, which DoWork checks before and after its sleep and after
            // the request; a pass stopped that way completes as Cancelled and is not restarted.
            _worker.CancelAsync();
        }

        /// <summary>
        /// 同步完成
        /// </summary>
        void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result codes come from DoWork: "0" stopped by the flag, "3" failure with a message
            // in slot 1 and an optional detail in slot 2, "34" caught exception, "5" success with
            // the parsed model in slot 1.
            try
            {
                string error = string.Empty;
                if (e.Cancelled == true)
                {
                    // A cancelled pass ends the loop here with no event and no restart.
                    return;
                }
                else if (e.Error != null)
                {
                    // An exception that escaped DoWork only counts as a failure; until the count
                    // passes 100 the code falls through and restarts the loop.
                    _fail++;
                    if (_fail > 100)
                    {
                        LogHelper.Log("SynchData RunWorkerCompleted: " + e.Error.ToString());
                        if (OnError != null)
                        {
                            error = e.Error.Message;
                            SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                            err.Error = error;
                            OnError(this, err);
                        }
                        return;
                    }
                }
                else
                {
                    object[] info = (object[])e.Result;
                    // Matches both "3" and "34", so exceptions caught in DoWork go through this
                    // failure branch as well.
                    if (info[0].ToString().StartsWith("3"))//返回错误
                    {
                        // Counts one failure for every failed reply before the message checks
                        // below. Once the count passes 100 the loop stops after one error event.
                        _fail++;
                        if (_fail > 100)
                        {
                            LogHelper.Log("SynchData RunWorkerCompleted: " + info[0].ToString() + ", " + (info.Length > 1 ? info[1].ToString() : ""));
                            if (OnError != null)
                            {
                                SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                err.Error = info[1].ToString();
                                OnError(this, err);
                            }
                            return;
                        }

                        string message = CheckData.Check_String(info[1]);
                        if (info.Length > 2)
                            message = message + ", " + CheckData.Check_String(info[2]);
                        if (string.Compare(info[0].ToString(), "34") == 0)//同步异常
                        {
                            // A caught exception therefore adds 11 in total, so about ten of them
                            // in a row reach the limit of 100.
                            _fail += 10;
                            LogHelper.Log("SynchData RunWorkerCompleted: " + message);
                        }

                        string value = info[1].ToString();
                        // Each of the fixed server messages below is a fatal error: it is passed
                        // on to OnError and the method returns, so no restart takes place.
                        if (string.Compare(value, "没有这个客户") == 0)
                        {
                            if (OnError != null)
                            {
                                SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                err.Error = "没有这个客户";
                                OnError(this, err);
                            }
                            return;
                        }
                        else if (value.StartsWith("Client"))
                        {
                            if (OnError != null)
                            {
                                SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                // "ClientNotFound" is reported with the same message as the exact
                                // match above, and any other value starting with "Client" gets a
                                // generic unknown-error text.
                                if (string.Compare("ClientNotFound", value) == 0)
                                    err.Error = "没有这个客户";
                                else
                                    err.Error = "未知错误";
                                OnError(this, err);
                            }
                            return;
                        }
                        else if (string.Compare(value, "会话结束") == 0)
                        {
                            if (OnError != null)
                            {
                                SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                err.Error = "会话结束";
                                OnError(this, err);
                            }
                            return;
                        }
                        else if (string.Compare(value, "3") == 0)//连接不可用
                        {
                            // A transport error also counts here, so each one adds 2. Traced from
                            // 0: the 6th failure reaches 12 and raises NetworkError(0); the 21st
                            // reaches 42 and raises level 2; the 41st reaches 82 and raises level
                            // 3; the 51st passes 101 at the earlier check and stops the loop.
                            _fail++;
                            if (_fail > 100)
                            {
                                if (info.Length > 2)
                                    LogHelper.Log("SynchData RunWorkerCompleted: " + CheckData.Check_String(info[2]));
                                if (OnError != null)
                                {
                                    // The count is reset only when a listener exists, so a later
                                    // Start(false) would not stop again at once.
                                    _fail = 0;
                                    SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                    err.Error = "3";
                                    OnError(this, err);
                                }
                                return;
                            }
                            if (_fail > 10 && _fail < 30)
                                AppGlobal.NetworkError(0, string.Empty);
                            else if (_fail > 40 && _fail < 60)
                                AppGlobal.NetworkError(2, string.Empty);
                            else if (_fail > 80 && _fail < 100)
                                AppGlobal.NetworkError(3, string.Empty);
                        }
                        else if (string.Compare(value, "账号异常") == 0)
                        {
                            if (OnError != null)
                            {
                                SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                err.Error = "账号异常";
                                OnError(this, err);
                            }
                            return;
                        }
                        else if (string.Compare(value, "账户或密码不正确") == 0)
                        {
                            if (OnError != null)
                            {
                                SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                err.Error = "账户或密码不正确";
                                OnError(this, err);
                            }
                            return;
                        }
                        else if (string.Compare(value, "内部错误") == 0)
                        {
                            if (OnError != null)
                            {
                                SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                err.Error = "内部错误";
                                OnError(this, err);
                            }
                            return;
                        }
                        else if (string.Compare(value, "尝试重建POST文件目录") == 0)
                        {
                            if (OnError != null)
                            {
                                SynchDataErrorEventArgs err = new SynchDataErrorEventArgs();
                                err.Error = "尝试重建POST文件目录";
                                OnError(this, err);
                            }
                            return;
                        }
                    }
                    else if (string.Compare(info[0].ToString(), "5") == 0)//返回成功
                    {
                        // Success clears the failure count, so only consecutive failures move
                        // toward the warning levels and the limit.
                        _fail = 0;
                        Cancel = false;
                        if (info[1] != null && null != OnSuccess)
                        {
                            SynchDataSuccessEventArgs se = new SynchDataSuccessEventArgs();
                            se.data = info[1];
                            OnSuccess(this, se);
                        }
                    }
                    else if (string.Compare(info[0].ToString(), "0") == 0)//已取消
                    {
                        // A pass that saw the Cancel flag clears it and returns, so the next Start
                        // call does not stop immediately.
                        _fail = 0;
                        Cancel = false;
                        return;
                    }
                }

                // Every path that did not return above restarts the worker, which gives continuous
                // polling with the three-second sleep between passes.
                if (!Cancel && string.IsNullOrEmpty(error))
                    Start(false);
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchData RunWorkerCompleted: " + ex.ToString());
            }
        }

        /// <summary>
        /// 同步线程执行同步命令
        /// </summary>
        void DoWork(object sender, DoWorkEventArgs e)
        {
            // Every outcome, including exceptions, is stored as a coded array in e.Result, so
            // RunWorkerCompleted mostly sees results rather than e.Error.
            BackgroundWorker bw = sender as BackgroundWorker;
            try
            {
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                DateTime now = DateTime.Now;
                if (Cancel)
                {
                    // Reports a stop requested through the flag rather than through CancelAsync,
                    // which RunWorkerCompleted handles as code "0".
                    e.Result = new object[] { "0" };
                    return;
                }
                if (this._httpHelper == null)
                {
                    // The first pass only sets up the helper and does not sleep, so the first
                    // request goes out at once.
                    this._httpHelper = new HttpHelper();
                    this._httpHelper.PostMode = 2;
                    this._httpHelper.HandleCookies = false;
                    this._httpHelper.KeepAlive = true;
                    this._httpHelper.Timeout = 60;
                }
                else
                {
                    //休眠
                    Thread.Sleep(3000);
                    _httpHelper.AddPostKey("SID", "");
                }
                // Checked again after the sleep so that a Stop made during those three seconds
                // skips the request.
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                _httpHelper.AddPostKey("operator", "WeChat");
                _httpHelper.AddPostKey("OperatorID", Config.OperatorID.ToString());
                _httpHelper.AddPostKey("SID", Config.SID.ToString());
                _httpHelper.AddPostKey("ServerTicks", ServerTicks.ToString());
                _httpHelper.AddPostKey("STicks", STicks.ToString());
                _httpHelper.AddPostKey("MTicks", MTicks.ToString());
                _httpHelper.AddPostKey("TTicks", TTicks.ToString());
                _httpHelper.AddPostKey("OTicks", OTicks.ToString());
                _httpHelper.AddPostKey("Version", "Api_3.0_Alpha");
                // Adds the current session id only while preset-phrase input is active for a
                // selected visitor whose cached session has access way 0 or 1 and when annotate
                // mode is 0.
                if (AppGlobal.IsInputState == (int)InputState.输入预设语 && !string.IsNullOrEmpty(AppGlobal.CurrentSelected) && AppGlobal.CurrentSelectedKind == EnumSelectedKind.visitor)
                {
                    var item = SessionCacheManager.GetCacheModel<SessionItem>("session_" + AppGlobal.CurrentSelected + "_cache", AppConst.type_s);
                    if (item != null && (item.accessway == 0 || item.accessway == 1) && Config.UserSetting.AnnotateMode == 0)
                    {
                        _httpHelper.AddPostKey("CurrentSessionID", item.sessionid.ToString());
                        // Resetting the input state means the session id goes out with a single
                        // request, not with every later pass.
                        AppGlobal.IsInputState = (int)InputState.无状态;
                    }
                }
                // The current ticks in the query string make each request URL different.
                string url = string.Format("{0}/API/typepost.ashx?AccountID={1}&Version={2}&DateTime={3}",
                    Config.ServerURL, Config.AccountID, "IMobile_3.7_Release", DateTime.Now.Ticks);
                string czma = _httpHelper.GetUrl(url);
                if (_httpHelper.Error)
                {
                    // A transport error puts "3" in slot 1 as well as slot 0, and that is what
                    // RunWorkerCompleted's "3" branch matches to count network failures.
                    e.Result = new object[] { "3", "3", _httpHelper.ErrorMsg };
                    return;
                }
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                if (String.IsNullOrEmpty(czma))
                {
                    // An empty body fails with a connection-unavailable message; it does not match
                    // the "3" value, so it counts once and the loop restarts.
                    e.Result = new object[] { "3", "连接不可用" };
                    return;
                }
                // The reply is decompressed before parsing, and anything that does not parse to a
                // JSON object gives a code "3" failure.
                czma = GZipUtil.DecompressString(czma);
                var jo = JsonConvert.DeserializeObject(czma) as JObject;
                if (jo == null)
                {
                    e.Result = new object[] { "3", "序列化有问题" };
                    return;
                }

                // A true Result means the server returned a message; that Value text becomes slot
                // 1 and is checked against the known fatal messages.
                bool result = CheckData.Check_Bool(jo["Result"]);
                if (result)
                {
                    e.Result = new object[] { "3", CheckData.Check_String(jo["Value"]) };
                }
                else
                {
                    // If Value is missing, the ToString call throws and the pass is reported
                    // through the catch as code "34".
                    DummySynchData model = JsonConvert.DeserializeObject<DummySynchData>(jo["Value"].ToString());

                    // Keeps the largest server tick seen, so an older reply cannot move the cursor
                    // back.
                    if (ServerTicks < model.ticks)
                        ServerTicks = model.ticks;
                    STicks = model.sticks;
                    MTicks = model.mticks;
                    TTicks = model.tticks;
                    OTicks = model.oticks;

                    e.Result = new object[] { "5", model };
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; RunWorkerCompleted logs it and may match it against
                // the known error texts.
                e.Result = new object[] { "34", ex.Message };
            }
            finally
            {
                // Runs after every pass, including success, so no response or request is left open
                // between polls.
                if (_httpHelper != null)
                {
                    if (_httpHelper.WebResponse != null)
                        _httpHelper.WebResponse.Close();
                    if (_httpHelper.WebRequest != null)
                        _httpHelper.WebRequest.Abort();
                }
            }
        }

        /// <summary>
        /// 注销
        /// </summary>
        private void Dispose()
        {
            // Releases the worker and clears the field; after this, Start and Stop would fail on
            // the null worker.
            if (_worker != null)
            {
                this._worker.Dispose();
                this._worker = null;
            }
        }
    }
}
