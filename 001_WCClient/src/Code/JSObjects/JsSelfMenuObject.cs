/*
 * Exposes three native functions to the settings page's script: one loads the stored UserWechat
 * and SelfMenuData values and passes them to the page, and two send edited settings from the page
 * back to the form to be saved. Each handler runs its settings call through an asynchronous
 * delegate BeginInvoke and then returns to the form's UI thread with the form's BeginInvoke before
 * running script. That UI step is skipped once the form has no handle or is disposed. Both save
 * handlers report their outcome through ShowSaveResult.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Windows.Forms;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsSelfMenuObject : JSObject
    {
        /// <summary>
        /// Holds the parameter list from the last successful parse in Jscript_InitData; it stays
        /// null until then and is replaced on every load.
        /// </summary>
        private List<SettingParam> shareParams;
        internal JsSelfMenuObject(frmSetting frm)
        {
            // The form is used by every handler for settings calls, for returning to the UI thread
            // and for running script in the page.
            this.m_frm = frm;
            //添加访问js对象的本地方法
            this.AddFunction("Jscript_InitData").Execute += Jscript_InitData;
            // Despite its registered name, this handler saves a single settings object passed from
            // the page, so page script must call it by this name.
            this.AddFunction("Jscript_GetFriendIDList").Execute += Jscript_GetFriendIDList;
            this.AddFunction("Jscript_SaveMenuList").Execute += Jscript_SaveMenuList;
        }
        /// <summary>
        /// 初始化页面数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Jscript_InitData(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            // The load runs off the calling thread, so the handler returns at once; the result
            // reaches the page later through InitData or showError.
            new Action(delegate()
            {
                try
                {
                    List<SettingParam> paramList = new List<SettingParam>();
                    paramList.Add(new SettingParam { paramname = "UserWechat", lng = EnumLng.none.ToString() });//微信号
                    paramList.Add(new SettingParam { paramname = "SelfMenuData", lng = EnumLng.none.ToString() });
                    // A result of "-1" counts as a failed call; any other string is parsed as a
                    // JSON object whose fail flag and paramData array decide success.
                    string result = this.m_frm.GetSettings(paramList, 1);

                    var success = false;
                    JObject datas = null;
                    if (string.Compare("-1", result) != 0)
                    {
                        var data = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(data["fail"]))
                        {
                            //获取分享的配置路径参数
                            this.shareParams = JsonConvert.DeserializeObject<List<SettingParam>>(data["paramData"].ToString());
                            if (this.shareParams != null)
                            {
                                // Only a non-null list counts as success; the requested names and
                                // the returned values are combined into the object handed to the
                                // page's InitData.
                                datas = this.m_frm.ParamsToJObject(paramList, this.shareParams);
                                success = true;
                            }
                        }
                    }

                    // The form may close while the query runs, and BeginInvoke on a disposed or
                    // handle-less form throws, so the page update is dropped instead.
                    if (this.m_frm.IsHandleCreated && !this.m_frm.IsDisposed)
                    {
                        this.m_frm.BeginInvoke(new Action(delegate()
                        {
                            if (success)
                            {
                                ((Chromium.CfxBrowser)(this.m_frm.Chromium.Browser)).GetFrame("").ExecuteJavaScript("InitData(" + JsonConvert.SerializeObject(datas, Formatting.None) + ");");//调用js初始化数据
                                return;
                            }
                            // Reached for "-1", a set fail flag or a null paramData list.
                            this.m_frm.Chromium.ExecuteJavascript("showError('" + LangHelper.LoadFailText() + "');");
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions, such as reading "fail" when the result is not a JSON object, are
                    // only logged; the page then gets neither InitData nor showError.
                    LogHelper.Log("执行Jscript_InitData异常:" + ex.ToString());
                }
            }).BeginInvoke(null, null);
        }
        /// <summary>
        /// 保存单项设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Jscript_GetFriendIDList(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The first script argument must be JSON object text; malformed text or a missing
                // argument throws into the outer catch, and a null result returns without telling
                // the page.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null)
                {
                    return;
                }
                new Action(delegate()
                {
                    try
                    {
                        List<object> paramList = new List<object>();
                        paramList.Add(data);
                        // The single object is wrapped in a list so it goes through the same
                        // UpdateSettings call as the batch save.
                        string result = this.m_frm.UpdateSettings(paramList, 1);
                        bool success = false;
                        string message = string.Empty;
                        if (string.Compare("-1", result) != 0)
                        {
                            var resultData = JsonConvert.DeserializeObject(result) as JObject;
                            bool isFail = CheckData.Check_Bool(resultData["fail"]);//false表示成功
                            if(isFail == false)
                            {
                                success = true;
                            }
                            else
                            {
                                message = CheckData.Check_String(resultData["message"]);
                            }
                        }
                        if (this.m_frm.IsHandleCreated && !this.m_frm.IsDisposed)
                        {
                            this.m_frm.BeginInvoke(new Action(delegate()
                            {
                                // Only the success flag reaches the page; a failure shows the
                                // generic fail text.
                                ShowSaveResult(success);
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("执行Jscript_GetFriendIDList异常:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("执行Jscript_GetFriendIDList异常:" + ex.ToString());
            }
        }
        /// <summary>
        /// 保存设置列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Jscript_SaveMenuList(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                JArray array = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
                // A null or empty array returns before any save, so the page gets no feedback.
                if (array == null || array.Count == 0)
                {
                    return;
                }
                new Action(delegate()
                {
                    try
                    {
                        List<object> paramList = new List<object>();
                        // Each array element becomes one entry; for example, three menu items give
                        // three entries sent in one UpdateSettings call.
                        foreach (JToken item in array)
                        {
                            paramList.Add(item);
                        }
                        string result = this.m_frm.UpdateSettings(paramList, 1);
                        bool success = false;
                        string message = string.Empty;
                        if (string.Compare("-1", result) != 0)
                        {
                            var resultData = JsonConvert.DeserializeObject(result) as JObject;
                            if (!CheckData.Check_Bool(resultData["fail"]))
                            {
                                success = true;
                            }
                            else
                            {
                                message = CheckData.Check_String(resultData["message"]);
                            }
                        }
                        // Same guard as in the other handlers, written as an early return.
                        if (!this.m_frm.IsHandleCreated || this.m_frm.IsDisposed)
                        {
                            return;
                        }
                        this.m_frm.BeginInvoke(new Action(delegate()
                        {
                            ShowSaveResult(success);
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("执行Jscript_SaveMenuList异常:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("执行Jscript_SaveMenuList异常:" + ex.ToString());
            }
        }
        /// <summary>
        /// 在页面上提示保存结果
        /// </summary>
        /// <param name="success"></param>
        private void ShowSaveResult(bool success)
        {
            if (success)
            {
                this.m_frm.Chromium.ExecuteJavascript("showMessage('" + LangHelper.SaveSuccessText() + "');");
                // The action is logged only after a successful save, once the success message has
                // been shown.
                SynchCommonData.ReportActionLog(EnumActionModule.szzx, EnumActionKind.szzx_zzcd, EnumActionSub.update, "更新自定义菜单", "");
                return;
            }
            string failText = LangHelper.SaveFailText();
            this.m_frm.Chromium.ExecuteJavascript("showError('" + failText + "');");
        }
    }
}
