/*
 * Connects page script in the embedded Chromium browser to the settings form. The constructor
 * registers six named functions, and each is wired to a handler that reads a JSON argument from
 * the page. Save and load handlers hand the slow work to a thread-pool delegate and call the
 * form's settings methods there. They then marshal back with the form's BeginInvoke, so the result
 * script runs on the UI thread. Editing handlers instead open a modal dialog and send its JSON
 * result to a page frame. A settings reply that is exactly "{" or carries a true "nav" flag is
 * treated as failure.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;
using WCClient.Properties;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 网页脚本用于设置自动回复机器人的接口类
    /// </summary>
    public class JsRobotObject:JSObject
    {

        /// <summary>
        /// Holds the parameter list returned by GetRobotSettings in LoadRobotParams. It stays null
        /// until a reply passes the nav check, and each such reply replaces it.
        /// </summary>
        private List<SettingParam> Plist = null;
        //主窗体--设置界面
        private frmSetting _frm;
        /// <summary>
        /// 设置自动回复机器人的构造方法
        /// </summary>
        /// <param name="frm"></param>
        internal JsRobotObject(frmSetting frm)
        {
            // Each handler is attached to the Execute event of a function object created by
            // AddFunction, and the page calls it by the given name.
            AddFunction("SaveRobotParams").Execute += new CfrV8HandlerExecuteEventHandler(JS_SaveRobotParams);//保存机器人参数接口
            AddFunction("GetRobotParams").Execute += new CfrV8HandlerExecuteEventHandler(JS_GetRobotParams);//获取机器人参数接口
            AddFunction("GetRobotCardData").Execute += new CfrV8HandlerExecuteEventHandler(JS_GetRobotCardData);//编辑指定卡片数据接口
            AddFunction("SaveRobotCardData").Execute += new CfrV8HandlerExecuteEventHandler(JS_SaveRobotCardData);//保存机器人单项参数接口
            AddFunction("GetRobotSetting").Execute += new CfrV8HandlerExecuteEventHandler(JS_GetRobotSetting);//打开机器人参数编辑窗口接口
            // This function's name is read from the resource table rather than written as a
            // literal, but it is wired the same way as the others.
            AddFunction(GetResourceString(175732)).Execute += new CfrV8HandlerExecuteEventHandler(JS_EditRobotSetting);//打开机器人参数编辑窗口接口
            this._frm = frm;
        }
        /// <summary>
        /// 保存机器人参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JS_SaveRobotParams(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Only the first argument is read, and it must be a JSON array. A missing argument
                // or invalid JSON throws, and the outer catch logs it.
                JArray paramlist = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                if (paramlist != null)
                {
                    // The array is captured by the closure, and the save runs on a thread-pool
                    // thread so the browser callback returns at once.
                    new Action(() =>
                    {
                        try
                        {
                            List<object> list = new List<object>();
                            // The foreach casts each element to JObject, so an element that is not
                            // an object throws InvalidCastException, which the inner catch logs.
                            foreach (JObject jo in paramlist)
                            {
                                list.Add(jo);
                            }

                            // The second argument 1L is passed unchanged here and in every other
                            // settings call in this class.
                            string result = this._frm.UpdateSettings(list, 1L);
                            bool bsuccess = false;
                            JObject jo2 = null;
                            string msg = string.Empty;
                            // Example: a reply of exactly "{" skips parsing and leaves bsuccess
                            // false. A reply whose nav value reads false through Check_Bool sets
                            // bsuccess to true.
                            if (string.Compare("{", result) != 0)
                            {
                                jo2 = JsonConvert.DeserializeObject(result) as JObject;
                                if (!CheckData.Check_Bool(jo2["nav"]))
                                {
                                    bsuccess = true;
                                }
                                else
                                {
                                    msg = CheckData.Check_String(jo2["wxserver"]);
                                }
                            }

                            // Control.BeginInvoke needs a window handle, so the result is posted
                            // only while the form has one and is not disposed. Otherwise it is
                            // dropped without a message.
                            if (this._frm.IsHandleCreated && !this._frm.IsDisposed)
                            {
                                this._frm.BeginInvoke(new Action(() =>
                                {
                                    ShowSaveResult(bsuccess);
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("JS_SaveRobotParams方法执行失败，详情:" + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS_SaveRobotParams方法执行失败，详情:" + ex.ToString());
            }
        }
        /// <summary>
        /// 获取机器人参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JS_GetRobotParams(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // Loading runs on a thread-pool thread, and LoadRobotParams reports back to the page
            // itself.
            new Action(LoadRobotParams).BeginInvoke(null, null);
        }
        /// <summary>
        /// 读取机器人参数并回传给网页
        /// </summary>
        private void LoadRobotParams()
        {
            try
            {
                // Twenty-six resource ids name the parameters to fetch, and the request list keeps
                // this order.
                int[] paramNameIds = new int[]
                {
                    36380, 36402, 176478, 176504, 36434, 176532, 176554, 176582, 176612,
                    176644, 176678, 176716, 176754, 176794, 176834, 176874, 91418, 176910,
                    176952, 176994, 177032, 177066, 177116, 177158, 177184, 177214
                };
                List<SettingParam> list = new List<SettingParam>();
                foreach (int id in paramNameIds)
                {
                    SettingParam param = new SettingParam();
                    param.paramname = GetResourceString(id);
                    // Every requested parameter is sent with lng set to EnumLng.none.
                    param.lng = EnumLng.none.ToString();
                    list.Add(param);
                }
                string result = this._frm.GetRobotSettings(list, 1L);
                bool bsuccess = false;
                JObject jo = null;
                JObject data = null;
                if (string.Compare("{", result) != 0)
                {
                    jo = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(jo["nav"]))
                    {
                        // The parameter list sits two levels down in the reply, under keys taken
                        // from the resource table.
                        JToken body = jo[GetResourceString(25868)];
                        this.Plist = JsonConvert.DeserializeObject<List<SettingParam>>(body[GetResourceString(121404)].ToString());
                        if (this.Plist != null)
                        {
                            // ParamsToJObject combines the requested names with the returned list.
                            // One further field is then copied straight from the reply body under
                            // the same key.
                            data = this._frm.ParamsToJObject(list, this.Plist);
                            data.Add(GetResourceString(177240), body[GetResourceString(177240)]);
                            bsuccess = true;
                        }
                    }
                }
                if (this._frm.IsHandleCreated && !this._frm.IsDisposed)
                {
                    this._frm.BeginInvoke(new Action(() =>
                    {
                        if (bsuccess)
                        {
                            ExecuteFrameScript(GetResourceString(451290), data);
                        }
                        else
                        {
                            // A "{" reply, a true nav flag or a null Plist all end here with the
                            // message from Ur7GXqiOax instead of the data.
                            ExecuteBrowserScript(AppContextProvider.RuntimeHelper.Ur7GXqiOax());
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS_GetRobotParams方法执行失败，详情:" + ex.ToString());
            }
        }
        /// <summary>
        /// 编辑指定卡片数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JS_GetRobotCardData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // With no argument, or an argument that parses to null, the call ends without any
                // reply to the page.
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }
                JObject jparam = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (jparam == null)
                {
                    return;
                }
                // ShowDialog blocks the calling thread until the card dialog closes, with the
                // settings form as its owner.
                frmRobotCard frm = new frmRobotCard();
                frm.JData = jparam;
                // Data goes back only on OK with a non-null JResult. Any other close leaves the
                // page unchanged.
                if (frm.ShowDialog(this._frm) == System.Windows.Forms.DialogResult.OK && frm.JResult != null)
                {
                    ExecuteFrameScript(GetResourceString(176254), frm.JResult);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS_GetRobotCardData方法执行失败，详情:" + ex.ToString());
            }
        }
        /// <summary>
        /// 保存机器人单项参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JS_SaveRobotCardData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data != null)
                {
                    new Action(() =>
                    {
                        try
                        {
                            List<object> list = new List<object>();
                            // The incoming object carries one setting as a name/value pair, and
                            // both keys come from the resource table.
                            string nameKey = GetResourceString(31812);
                            string valueKey = GetResourceString(31834);
                            // Validation applies only when a name is present and the value is
                            // non-empty. Otherwise the object is saved without checks.
                            if (data[nameKey] != null && !string.IsNullOrEmpty(data[valueKey].ToString()))
                            {
                                // The name is compared with two ids that LoadRobotParams also
                                // requests. A match runs a check of the key or URL, and a failed
                                // check posts a message and returns before anything is saved.
                                if (string.Compare(data[nameKey].ToString(), GetResourceString(176994)) == 0
                                    && !RequestCommon.TestTuringRobotApiKey(data[valueKey].ToString()))
                                {
                                    this._frm.BeginInvoke(new Action(ShowRobotKeyInvalid));
                                    return;
                                }
                                if (string.Compare(data[nameKey].ToString(), GetResourceString(177158)) == 0
                                    && !RequestCommon.TestRobotApiURL(data[valueKey].ToString()))
                                {
                                    this._frm.BeginInvoke(new Action(ShowRobotUrlInvalid));
                                    return;
                                }
                            }
                            // The whole incoming object, not just its value, becomes the single
                            // element of the update list.
                            list.Add(data);
                            string result = this._frm.UpdateSettings(list, 1L);
                            JObject jo = null;
                            string msg = string.Empty;
                            bool bsuccess = false;
                            if (string.Compare("{", result) != 0)
                            {
                                jo = JsonConvert.DeserializeObject(result) as JObject;
                                if (!CheckData.Check_Bool(jo["nav"]))
                                {
                                    bsuccess = true;
                                }
                                else
                                {
                                    msg = CheckData.Check_String(jo["wxserver"]);
                                }
                            }
                            if (this._frm.IsHandleCreated && !this._frm.IsDisposed)
                            {
                                this._frm.BeginInvoke(new Action(() =>
                                {
                                    ShowSaveResult(bsuccess);
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("JS_SaveRobotCardData方法执行失败，详情:" + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS_SaveRobotCardData方法执行失败，详情:" + ex.ToString());
            }
        }
        /// <summary>
        /// 打开机器人参数编辑窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JS_GetRobotSetting(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The title comes from IPIGYUmhdF, while the page URL and reply script come from
                // the resource table. The width and height differ from those used in
                // JS_EditRobotSetting.
                ShowEditForm(e, AppContextProvider.RuntimeHelper.IPIGYUmhdF(), GetResourceString(175798), 480, 565, GetResourceString(175948));
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS_GetRobotSetting方法执行失败，详情:" + ex.ToString());
            }
        }
        /// <summary>
        /// 打开机器人参数编辑窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JS_EditRobotSetting(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                ShowEditForm(e, AppContextProvider.RuntimeHelper.dHgGNtV9aY(), GetResourceString(176066), 400, 585, GetResourceString(176196));
            }
            catch (Exception ex)
            {
                LogHelper.Log("JS_GetRobotSetting方法执行失败，详情:" + ex.ToString());
            }
        }
        /// <summary>
        /// 以网页传入的数据打开编辑窗口，确认后把结果回传给网页
        /// </summary>
        private void ShowEditForm(CfrV8HandlerExecuteEventArgs e, string title, string url, int width, int height, string script)
        {
            // Missing arguments, or an argument that deserializes to null, return without opening
            // a window.
            if (e.Arguments == null || e.Arguments.Length == 0)
            {
                return;
            }
            JObject jsource = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            if (jsource == null)
            {
                return;
            }
            // The four constructor arguments are passed through from the caller, so each handler
            // chooses its own page and window size.
            frmEditForm frm = new frmEditForm(title, url, width, height);
            frm.JSource = jsource;
            if (frm.ShowDialog(this._frm) == System.Windows.Forms.DialogResult.OK)
            {
                JObject jresult = frm.JResult;
                // Count > 0 requires at least one property, so an empty object is treated the same
                // as Cancel.
                if (jresult != null && jresult.Count > 0)
                {
                    ExecuteFrameScript(script, jresult);
                }
            }
        }
        /// <summary>
        /// 显示保存结果
        /// </summary>
        private void ShowSaveResult(bool bsuccess)
        {
            if (bsuccess)
            {
                // On success the script is assembled and run directly on the browser with its own
                // prefix. Failure goes through ExecuteBrowserScript, whose prefix differs but
                // whose closing fragment is the same.
                this._frm.Chromium.ExecuteJavascript(GetResourceString(135962) + AppContextProvider.RuntimeHelper.ASsGqCsYWT() + GetResourceString(7358));
            }
            else
            {
                ExecuteBrowserScript(AppContextProvider.RuntimeHelper.vXSGGJoHLZ());
            }
        }
        /// <summary>
        /// 机器人密钥校验未通过的提示
        /// </summary>
        private void ShowRobotKeyInvalid()
        {
            // JS_SaveRobotCardData posts this through the form's BeginInvoke from its background
            // thread, so it runs on the UI thread.
            ExecuteBrowserScript(AppContextProvider.RuntimeHelper.UeMJt0D448());
        }
        /// <summary>
        /// 机器人接口地址校验未通过的提示
        /// </summary>
        private void ShowRobotUrlInvalid()
        {
            // This is posted the same way as ShowRobotKeyInvalid, and the save that triggered it
            // is abandoned.
            ExecuteBrowserScript(AppContextProvider.RuntimeHelper.LmqJcMq0l2());
        }
        /// <summary>
        /// 在浏览器中执行提示脚本
        /// </summary>
        private void ExecuteBrowserScript(string text)
        {
            // Wraps the text between a fixed prefix and suffix and runs it on the browser control,
            // not in a frame chosen by name.
            this._frm.Chromium.ExecuteJavascript(GetResourceString(40680) + text + GetResourceString(7358));
        }
        /// <summary>
        /// 在页面框架中执行带数据的脚本
        /// </summary>
        private void ExecuteFrameScript(string script, JObject data)
        {
            // The frame is picked by a name from the resource table. The data is serialized with
            // Formatting.None, so {"a": 1} becomes {"a":1}, and it is placed between the given
            // script and a closing fragment.
            this._frm.Chromium.Browser.GetFrame(GetResourceString(18260)).ExecuteJavaScript(script + JsonConvert.SerializeObject(data, Formatting.None) + GetResourceString(500));
        }
        /// <summary>
        /// 读取资源字符串
        /// </summary>
        private static string GetResourceString(int id)
        {
            // Every numeric resource id used in this class resolves through this one static call.
            return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }
    }
}
