/*
 * Handles four calls made from the page's JavaScript in the embedded Chromium browser, all for the
 * mini-program feature. Each handler reads only the first argument, parses its text as JSON into a
 * JObject and stores it, together with a back-reference to this object, in a small context object
 * whose Run method does the actual work later. The two Show handlers first open a modal form
 * filled from JSON fields, and they queue Run on Publ only after an OK result. Exceptions are
 * caught and logged with their full text.
 */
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
        /// 微信小程序打开分享素材
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleOpenShareMaterial(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments is ignored without any log entry, and any arguments
                // after the first are never read.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ShareMaterialContext context = new ShareMaterialContext();
                    context.owner = this;
                    // Text that is not valid JSON throws here and ends in the catch below, while a
                    // null result makes the handler return quietly.
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (context.data == null)
                        return;
                    // Run is queued rather than called, so this handler returns to the browser
                    // before the work happens, and the context carries the owner and the parsed
                    // data across to it.
                    BeginInvokeAction(new Action(context.Run), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(LookupText(190232), ex.ToString()));
                // Besides logging, a failure here also runs a script in Publ's browser, built from
                // two looked-up texts placed around GetClientInfo().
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
                // Unlike the share-material handler above, a failure here is only logged and no
                // script is sent back to the page.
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

                    // A new form is created on each call and set up from three JSON fields: an app
                    // id string and two integers. A missing or non-numeric value makes the
                    // conversion fail, and that failure is logged by the catch.
                    context.frmweapp = new frmWeAppShareMaterial();
                    SetShareAppId(context.frmweapp, CheckString(GetJsonValue(context.data, LookupText(8346))));
                    SetShareMediaType(context.frmweapp, Convert.ToInt32(GetJsonValue(context.data, LookupText(8360))));
                    SetShareReplyType(context.frmweapp, Convert.ToInt32(GetJsonValue(context.data, LookupText(8384))));
                    // Any result other than OK ends the handler, and the context's Run is never
                    // scheduled.
                    if (ShowFormDialog(context.frmweapp) != DialogResult.OK)
                        return;

                    // Run is marshalled onto Publ's thread only while Publ has a handle and is not
                    // disposed, so otherwise the confirmed choice is silently dropped.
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
                    // The form receives an app id, an app type and two list strings, the open-id
                    // list and the name list, all read from the JSON data.
                    SetSessionAppId(context.frmweapp, CheckString(GetJsonValue(context.data, LookupText(8346))));
                    SetSessionAppType(context.frmweapp, Convert.ToInt32(GetJsonValue(context.data, LookupText(69528))));
                    SetSessionOpenIdList(context.frmweapp, CheckString(GetJsonValue(context.data, LookupText(162254))));
                    SetSessionOpenNameList(context.frmweapp, CheckString(GetJsonValue(context.data, LookupText(162282))));
                    if (ShowFormDialog(context.frmweapp) != DialogResult.OK)
                    {
                        // When the dialog is not confirmed, a script is still run in a named frame
                        // of Publ's browser. It is built from a value taken from the data, a
                        // looked-up text, the unchanged open-id list from the request, and a
                        // closing text.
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
