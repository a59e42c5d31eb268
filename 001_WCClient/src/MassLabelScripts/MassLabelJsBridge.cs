/*
 * Exposes two JavaScript functions to the page shown in the mass-label form's embedded Chromium
 * browser. One reads a JSON argument from the page, stores one of its fields on the form as the
 * tag list, and closes the form with OK. The other, when the form has an AppID, starts a
 * background request that sends the cached MP access token and the AppID through the form's
 * request method. The response either resets the cached token and runs a page script, or is passed
 * to the UI thread, where it is parsed and one field is handed back to the page. Function names,
 * JSON keys and script fragments come from a numbered resource lookup.
 */
using System;
using Chromium.Remote.Event;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Common;
using Chromium;
using WCClient.Forms;

namespace WCClient.MassLabelScripts
{
    /// <summary>
    /// JS原生对象：供群发标签窗口的页面调用
    /// </summary>
    class MassLabelJsBridge : Chromium.WebBrowser.JSObject
    {
        #region MyRegion

        /// <summary>
        /// Held as object and cast back to frmMassLabel in each handler; the constructor only
        /// accepts that form type.
        /// </summary>
        object frm;

        public MassLabelJsBridge(WCClient.Forms.frmMassLabel frm)
        {
            this.frm = frm;

            // Each handler runs when the page calls the function whose name is looked up from the
            // resource table.
            AddFunction((string)GetResourceString(124772)).Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(GetAppID);
            AddFunction((string)GetResourceString(124802)).Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(reset_Token);
        }
        #endregion

        #region WeChat_Token_HttpRequest

        /// <summary>
        /// 保存页面传回的标签并关闭窗口
        /// </summary>
        /// <param name="e">CfrV8HandlerExecuteEventArgs e</param>
        private void reset_Token(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call without arguments is ignored; only the first argument is read, as JSON
                // text.
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                JObject requestHeaders = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                // JSON text "null" deserializes to null, so the form stays open.
                if (requestHeaders == null)
                {
                    return;
                }

                frmMassLabel myfrm = (frmMassLabel)this.frm;
                myfrm.TagList = CheckData.Check_String(requestHeaders[(string)GetResourceString(124830)]);
                // Setting DialogResult before Close lets the ShowDialog caller see OK and read
                // TagList.
                myfrm.DialogResult = System.Windows.Forms.DialogResult.OK;
                myfrm.Close();
            }
            catch (Exception err)
            {
                // Malformed JSON and other failures are only logged, and the window stays open.
                LogHelper.Log((string)GetResourceString(124848) + err.ToString());
            }
        }

        /// <summary>
        /// 按AppID在后台请求令牌
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetAppID(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                frmMassLabel myfrm = (frmMassLabel)this.frm;
                // A null or empty AppID means no request is made.
                if (myfrm.AppID == "" || myfrm.AppID == null)
                {
                    return;
                }

                Action function = new Action(RequestToken);
                // Runs RequestToken on a thread-pool thread, so the browser callback returns
                // without waiting for the HTTP request.
                function.BeginInvoke(null, null);
            }
            catch (Exception err)
            {
                LogHelper.Log((string)GetResourceString(124914) + err.ToString());
            }
        }

        private void RequestToken()
        {
            TokenRequestState state = new TokenRequestState();
            state.Owner = this;

            frmMassLabel myfrm = (frmMassLabel)this.frm;
            string appId = myfrm.AppID;
            JObject requestHeaders = new JObject();

            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            // Without a token nothing is sent and the page receives no script call.
            if (token == null)
            {
                return;
            }

            requestHeaders.Add((string)GetResourceString(10740), (JToken)CheckData.Check_String(token.token));
            requestHeaders.Add((string)GetResourceString(8346), (JToken)appId);

            state.Response = myfrm.WeChat_Token_HttpRequest((string)GetResourceString(124982), requestHeaders, "");

            // On this exact response the cached token is reset and the page gets a script built
            // from two fragments around a runtime value, instead of parsing the response.
            if (string.Compare((string)GetResourceString(25842), state.Response) == 0)
            {
                SettingCacheManager.ResetMPAccessToken();
                myfrm.Chromium.ExecuteJavascript((string)GetResourceString(125020) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + (string)GetResourceString(7358));
                return;
            }

            // Moves parsing and ExecuteJavascript onto the UI thread; this is skipped if the form
            // was closed or disposed while the request ran.
            if (myfrm.IsHandleCreated && !myfrm.IsDisposed)
            {
                myfrm.BeginInvoke(new Action(state.ProcessTokenResponse));
            }
        }

        internal static object GetResourceString(int i)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(i);
        }
        #endregion

        /// <summary>
        /// Carries the background response and the owning bridge to the UI-thread callback.
        /// </summary>
        private sealed class TokenRequestState
        {
            public string Response;
            public MassLabelJsBridge Owner;

            internal void ProcessTokenResponse()
            {
                // A response that is not a JSON object is logged or ignored.
                JObject resultJson;
                try
                {
                    resultJson = JsonConvert.DeserializeObject(Response) as JObject;
                }
                catch (Exception err)
                {
                    LogHelper.Log(err.ToString());
                    return;
                }
                // JSON that is not an object, such as an array, gives null through the "as" cast.
                if (resultJson == null)
                {
                    return;
                }
                // If the flag is true the page gets nothing. Otherwise the field is serialized
                // back to JSON and placed between two fragments: {"a":1} goes in as the literal
                // {"a":1}, and a missing field goes in as null.
                if (CheckData.Check_Bool(resultJson[(string)GetResourceString(25814)]))
                {
                    return;
                }

                ((frmMassLabel)Owner.frm).Chromium.ExecuteJavascript((string)GetResourceString(422082) + JsonConvert.SerializeObject(resultJson[(string)GetResourceString(25868)]) + (string)GetResourceString(500));
            }
        }
    }
}
