using System;
using System.Windows.Forms;
using WCClient.Code;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Forms;
using Chromium.Remote;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// JavsScript微信小程序对象
    /// </summary>
    public partial class JsWeChatProgramObject : JSObject
    {
        
        #region 微信小程序WEB方法
        /// <summary>
        /// 解析微信小程序消息
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private JObject ParseWeAppMessage(string message)
        {
            bool handled = false;
            JObject jsonObj = new JObject();
            string messageType = string.Empty;
            if (CompareStrings(LookupText(25788), message) != 0)
            {
                jsonObj = DeserializeJson(message) as JObject;
                if (!CheckBool(GetJsonValue(jsonObj, LookupText(25814))))
                {
                    handled = true;
                }
                else
                {
                    messageType = (string)CheckString(GetJsonValue(jsonObj, LookupText(25832)));
                    string clientInfo = (string)GetClientInfo();
                    string type = GetJsonValue(jsonObj, LookupText(25832)).ToString();
                    object body;
                    if (AreStringsEqual(type, LookupText(22664)))
                        body = FormatText(GetAppConfig(), LookupText(9004));
                    else if (AreStringsEqual(type, LookupText(47788)))
                        body = GetCacheValue();
                    else if (AreStringsEqual(type, LookupText(104166)))
                        body = GetRequestInfo();
                    else if (AreStringsEqual(type, LookupText(112966)))
                        body = FormatText(GetUserInfo(), LookupText(112976));
                    else if (AreStringsEqual(type, LookupText(112984)))
                        body = FormatText(GetUserInfo(), LookupText(112994));
                    else if (AreStringsEqual(type, LookupText(113002)))
                        body = FormatText(GetShareContext(), LookupText(113012));
                    else if (AreStringsEqual(type, LookupText(190214)))
                        body = GetDeviceInfo();
                    else if (AreStringsEqual(type, LookupText(113024)))
                        body = FormatText(GetShareContext(), LookupText(113034));
                    else if (AreStringsEqual(type, LookupText(137414)))
                        body = FormatText(GetShareContext(), LookupText(190224));
                    else if (AreStringsEqual(type, LookupText(113046)))
                        body = GetLoginState();
                    else if (AreStringsEqual(type, LookupText(113056)))
                        body = GetAccessRecord();
                    else if (AreStringsEqual(type, LookupText(113066)))
                    {
                        ResetAccessToken();
                        body = GetPageData();
                    }
                    else
                        body = clientInfo;

                    ExecuteScript(GetChromiumBrowser(Publ), ConcatThreeStrings(LookupText(40680), body, LookupText(7358)));
                    LogMessage(ConcatStrings(LookupText(134444), messageType));
                }
            }
            AddJsonProperty(jsonObj, LookupText(7436), new JValue(handled));
            return jsonObj;
        }

        /// <summary>
        /// 微信小程序打开分享素材
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleOpenShareMaterial(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ShareMaterialContext context = new ShareMaterialContext();
                    context.owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    BeginInvokeAction(new Action(context.Run), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(LookupText(190232), ex.ToString()));
                ExecuteScript(GetChromiumBrowser(Publ), ConcatThreeStrings(LookupText(40680), GetClientInfo(), LookupText(7358)));
            }
        }

        /// <summary>
        /// 微信小程序关闭会话
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleCloseSession(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    SessionCallbackContext context = new SessionCallbackContext();
                    context.owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    BeginInvokeAction(new Action(context.Run), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(LookupText(190298), ex.ToString()));
            }
        }

        /// <summary>
        /// 微信小程序分享素材
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleShowShareMaterial(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ShareMaterialFormContext context = new ShareMaterialFormContext();
                    context.owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;

                    context.frmweapp = new frmWeAppShareMaterial();
                    SetShareAppId(context.frmweapp, CheckString(GetJsonValue(context.data, LookupText(8346))));
                    SetShareMediaType(context.frmweapp, Convert.ToInt32(GetJsonValue(context.data, LookupText(8360))));
                    SetShareReplyType(context.frmweapp, Convert.ToInt32(GetJsonValue(context.data, LookupText(8384))));
                    if (ShowFormDialog(context.frmweapp) != DialogResult.OK)
                        return;

                    if (IsControlHandleCreated(Publ) && !IsControlDisposed(Publ))
                        BeginInvokeDelegate(Publ, new Action(context.Run));
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(LookupText(164544), ex.ToString()));
            }
        }

        /// <summary>
        /// 微信小程序选择人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleShowSessionItem(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    SessionItemFormContext context = new SessionItemFormContext();
                    context.owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;

                    context.frmweapp = new frmSessionItem();
                    SetSessionAppId(context.frmweapp, CheckString(GetJsonValue(context.data, LookupText(8346))));
                    SetSessionAppType(context.frmweapp, Convert.ToInt32(GetJsonValue(context.data, LookupText(69528))));
                    SetSessionOpenIdList(context.frmweapp, CheckString(GetJsonValue(context.data, LookupText(162254))));
                    SetSessionOpenNameList(context.frmweapp, CheckString(GetJsonValue(context.data, LookupText(162282))));
                    if (ShowFormDialog(context.frmweapp) != DialogResult.OK)
                    {
                        RunFrameScript(GetFrameByName(GetBrowser(GetChromiumBrowser(Publ)), LookupText(18260)), ConcatFourStrings(CheckString(GetJsonValue(context.data, LookupText(139544))), LookupText(162344), CheckString(GetJsonValue(context.data, LookupText(162254))), LookupText(7358)));
                        return;
                    }

                    if (IsControlHandleCreated(Publ) && !IsControlDisposed(Publ))
                        BeginInvokeDelegate(Publ, new Action(context.Run));
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(LookupText(190374), ex.ToString()));
            }
        }
        #endregion
    }
}
