/*
 * Exposes three functions to page JavaScript in the interactive form's Chromium browser, and the
 * constructor binds each one to a V8 handler that forwards to the form. get_config_data
 * URL-decodes its first argument and passes it to ApplyOpen, and load_module_callback passes its
 * first argument's string value to LoadModule. load_module_inter_token starts a background token
 * request. It then switches back to the UI thread to push either a c_module JSON payload of
 * configuration and permissions to window.ReceiveMessage, or a c_args message through
 * Send_Module_Message. Each handler wraps its work in a try block that logs any exception.
 */
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public class JsInterHomeObject : JSObject
    {
        /// <summary>
        /// The form that every handler calls into; its IPAccount property holds the token account
        /// that is written by the token request and read when the payload is built.
        /// </summary>
        private frmInteractive interactiveForm;

        /// <summary>
        /// 构造
        /// </summary>
        internal JsInterHomeObject(frmInteractive frm)
        {
            this.interactiveForm = frm;
            // These strings are the names page script uses to call the handlers, so renaming one
            // breaks the calls from the JavaScript side.
            this.AddFunction("load_module_callback").Execute += new CfrV8HandlerExecuteEventHandler(LoadModuleCallback);
            //内部加载C#
            this.AddFunction("load_module_inter_token").Execute += new CfrV8HandlerExecuteEventHandler(LoadModuleInterToken);
            //加载令牌
            this.AddFunction("get_config_data").Execute += new CfrV8HandlerExecuteEventHandler(GetConfigData);
        }

        #region 获取基础参数
        /// <summary>
        /// 获取基础参数
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void GetConfigData(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                var data = string.Empty;
                // With no arguments, an empty string is still passed to ApplyOpen rather than
                // skipping the call.
                if (b.Arguments != null && b.Arguments.Length > 0)
                {
                    data = HttpUtility.UrlDecode(b.Arguments[0].ToString());
                }
                this.interactiveForm.ApplyOpen(data);
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetConfigData Fail." + ex.ToString());
            }
        }
        #endregion

        #region 加载内部令牌
        /// <summary>
        /// 加载内部令牌
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void LoadModuleInterToken(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                // Delegate BeginInvoke runs LoadInterToken on a thread-pool thread, so the HTTP
                // request does not block the browser callback.
                new Action(LoadInterToken).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("LoadModuleInterToken Fail." + ex.ToString());
            }
        }
        #endregion

        #region 加载模块
        /// <summary>
        /// 加载模块
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        private void LoadModuleCallback(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                // Unlike GetConfigData, a call with no arguments is ignored and LoadModule is not
                // invoked.
                if (b.Arguments == null || b.Arguments.Length == 0)
                {
                    return;
                }
                var data = b.Arguments[0].StringValue;
                this.interactiveForm.LoadModule(data);
            }
            catch (Exception ex)
            {
                LogHelper.Log("load_module_callback_1 fail." + ex.ToString());
            }
        }
        #endregion

        #region 内部方法

        #region 加载内部令牌
        /// <summary>
        /// 加载内部令牌
        /// </summary>
        private void LoadInterToken()
        {
            var success = false;
            // When no platform host is configured, the token request is skipped and success is
            // set, so the configuration payload is still sent.
            if (!string.IsNullOrEmpty(Config.IPlatformHost))
            {
                //获取基础接口的令牌
                var ret = interactiveForm.Inter_Token_HttpRequest("c_token", "认证模块", null, "");
                // An empty response leaves success false, so the c_args branch runs below; a
                // response that does not parse to a JSON object returns with no message sent at
                // all.
                if (!string.IsNullOrEmpty(ret))
                {
                    var Model = JsonConvert.DeserializeObject(ret) as JObject;
                    if (Model == null)
                    {
                        return;
                    }
                    // A false IsError marks success and stores the Data object as IPAccount, which
                    // is later serialized into IPlatformAccessToken.
                    if (!CheckData.Check_Bool(Model["IsError"]))
                    {
                        success = true;
                        //处理令牌
                        interactiveForm.IPAccount = JsonConvert.DeserializeObject<IPAccountItem>(Model["Data"].ToString());
                    }
                    else if (Model["Code"].ToString() == "TokenExpired")
                    {
                        //清除C#处理内部平台AccessToken的缓存
                        SettingCacheManager.ResetIPlatformAccessToken();
                        // On TokenExpired the cached token is reset first, then the c_args message
                        // is posted to the UI thread and the payload is never sent. Any other
                        // error code leaves success false and reaches the same message below.
                        interactiveForm.BeginInvoke(new Action(SendTokenMessage));
                        return;
                    }
                }
            }
            else
            {
                success = true;
            }
            // Form.BeginInvoke throws when the form has no handle, so the method stops here
            // instead of posting.
            if (!interactiveForm.IsHandleCreated || interactiveForm.IsDisposed)
            {
                return;
            }
            // Script is executed through the form's UI thread, so both outcomes are posted with
            // BeginInvoke.
            interactiveForm.BeginInvoke(new Action(() =>
            {
                if (success)
                {
                    var json = new JObject();
                    json.Add("AppTitle", AppSettingsHost.IconProvider.AppTitle);
                    json.Add("AccountID", Config.AccountID);
                    json.Add("OperatorID", Config.OperatorID);
                    json.Add("OperatorName", Config.OperatorName);
                    json.Add("GroupID", Config.GroupID);
                    json.Add("ServerURL", Config.ServerURL);
                    json.Add("UploadURL", Config.UploadURL);
                    json.Add("FaceURL", Config.FaceURL);
                    json.Add("AvatarURL", Config.AvatarURL);
                    json.Add("MPHost", Config.MPHost);
                    json.Add("WeChatHost", Config.WeChatHost);
                    json.Add("Avatar", Config.Avatar);
                    //获取角色信息
                    var Role = OperatorCacheManager.GetCacheModel<RoleItem>("RoleItem_" + Config.RoleID, "");
                    // If no role is cached under "RoleItem_" plus the role ID, Role is sent as an
                    // empty string rather than null.
                    json.Add("Role", Role == null ? "" : PermissionHelper.GetOperatorPermissionString(Role.permission));
                    json.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                    json.Add("IPlatformModule", PermissionHelper.GetAccountModuleString(Config.IPlatformModule));
                    json.Add("IPlatformHost", Config.IPlatformHost);
                    // This is null when no token was fetched, for example when IPlatformHost is
                    // empty.
                    json.Add("IPlatformAccessToken", interactiveForm.IPAccount == null ? null : JObject.FromObject(interactiveForm.IPAccount));
                    // The serialized JSON is inlined as the second argument, with "c_module" as
                    // the message type and an empty third argument.
                    interactiveForm.Chromium.ExecuteJavascript((string.Format("window.ReceiveMessage(\"{0}\", {1}, \"{2}\")", "c_module", JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.None), "")));
                }
                else
                {
                    interactiveForm.Chromium.ExecuteJavascript("Send_Module_Message('c_args', '" + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + "')");
                }
            }));
        }

        /// <summary>
        /// 加载内部令牌
        /// </summary>
        private void SendTokenMessage()
        {
            // Sends the same c_args message as the failure branch in LoadInterToken, posted on
            // token expiry.
            interactiveForm.Chromium.ExecuteJavascript("Send_Module_Message('c_args', '" + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + "')");
        }
        #endregion

        #endregion
    }
}
