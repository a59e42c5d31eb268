/*
 * Bridges the hosted page's script calls and the desktop client in both directions. Most V8
 * handlers read the first argument as a JSON object, then queue a call on a pool thread that runs
 * a page function in RemoteFrame, passing the object back in compact form as a script literal.
 * PushClientConfig collects settings from Config, the operator cache and the form, then hands them
 * to the MPBrowser page as one quoted string. The parameterless Push methods send status, camera,
 * device or user JSON from their Get helpers to page callbacks. Each handler logs its exceptions
 * instead of letting them reach the browser host.
 */
using System;
using System.Linq;
using Chromium.WebBrowser;
using Chromium.Remote;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 微信JS消息处理
    /// </summary>
    public partial class JsInterRedObject : JSObject
    {
        /// <summary>
        /// Reads only the first argument and ignores any others. Deserializing into JObject returns
        /// null for the literal text null, which ends the handler here. Text that is not a JSON
        /// object, such as an array, throws and is logged by the catch. Compact output keeps the
        /// object on one line, so {"id": 5} becomes RedFormSingleOpen({"id":5});.
        /// </summary>
        private void HandleFirstJsRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    // BeginInvoke queues the script call on a pool thread so the handler returns
                    // at once. The try block covers only parsing and queuing, because the script
                    // call runs later and outside it.
                    new Action(() =>
                    {
                        this.RemoteFrame.ExecuteJavaScript(string.Format("RedFormSingleOpen({0});", data.ToString(Newtonsoft.Json.Formatting.None)));
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("HandleFirstJsRequest: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Uses the same parse-and-queue steps as HandleFirstJsRequest and calls the same page
        /// function, RedFormSingleOpen. Only the prefix on the log text differs.
        /// </summary>
        private void HandleSecondJsRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    new Action(() =>
                    {
                        this.RemoteFrame.ExecuteJavaScript(string.Format("RedFormSingleOpen({0});", data.ToString(Newtonsoft.Json.Formatting.None)));
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("HandleSecondJsRequest: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Uses the same steps and page function as the first two handlers. Only the log prefix
        /// tells their failures apart.
        /// </summary>
        private void HandleThirdJsRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    new Action(() =>
                    {
                        this.RemoteFrame.ExecuteJavaScript(string.Format("RedFormSingleOpen({0});", data.ToString(Newtonsoft.Json.Formatting.None)));
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("HandleThirdJsRequest: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Uses the same parsing and null check but passes the object to RedMembersSingleOpen.
        /// </summary>
        private void HandleFourthJsRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    new Action(() =>
                    {
                        this.RemoteFrame.ExecuteJavaScript(string.Format("RedMembersSingleOpen({0});", data.ToString(Newtonsoft.Json.Formatting.None)));
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("HandleFourthJsRequest: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Passes the parsed object to StaticsSingleOpen, with the same rules on an empty or null
        /// argument as the other handlers.
        /// </summary>
        private void HandleFifthJsRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    new Action(() =>
                    {
                        this.RemoteFrame.ExecuteJavaScript(string.Format("StaticsSingleOpen({0});", data.ToString(Newtonsoft.Json.Formatting.None)));
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("HandleFifthJsRequest: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Ignores the script's arguments. It queues DeferredCallback on a pool thread, so the
        /// page's call returns before that work runs, and any error inside it is outside this
        /// catch.
        /// </summary>
        private void RunDeferredCallback(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                new Action(DeferredCallback).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("RunDeferredCallback: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Forwards the parsed object to StaticsMembersSingleOpen.
        /// </summary>
        private void HandleSixthJsRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    new Action(() =>
                    {
                        this.RemoteFrame.ExecuteJavaScript(string.Format("StaticsMembersSingleOpen({0});", data.ToString(Newtonsoft.Json.Formatting.None)));
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("HandleSixthJsRequest: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Forwards the parsed object to StaticsReadSingleOpen.
        /// </summary>
        private void HandleSeventhJsRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }

                    new Action(() =>
                    {
                        this.RemoteFrame.ExecuteJavaScript(string.Format("StaticsReadSingleOpen({0});", data.ToString(Newtonsoft.Json.Formatting.None)));
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("HandleSeventhJsRequest: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Unlike the handlers above, this builds its reply on the calling thread and targets
        /// interactiveForm.MPBrowser, not RemoteFrame.
        /// </summary>
        private void PushClientConfig(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // JObject.Add throws on a repeated key, so any new key must differ from the ones
                // already added.
                var data = new Newtonsoft.Json.Linq.JObject();
                data.Add("clientVersion", GetClientVersion());
                data.Add("accountID", Config.AccountID);
                data.Add("operatorID", Config.OperatorID);
                data.Add("operatorName", Config.OperatorName);
                data.Add("groupID", Config.GroupID);
                data.Add("serverURL", Config.ServerURL);
                data.Add("machineCode", GetMachineCode());
                data.Add("loginToken", GetLoginToken());
                data.Add("clientMode", GetClientMode());
                data.Add("gameCode", Config.MPHost);
                data.Add("MPAccount", Config.WeChatHost);
                data.Add("Avatar", Config.Avatar);
                // The cache key joins "Role_" and Config.RoleID. When nothing is found, "role" is
                // sent as an empty string.
                var role = OperatorCacheManager.GetCacheModel<WCClient.Code.Models.RoleItem>(string.Concat("Role_", Config.RoleID), "");
                data.Add("role", role == null ? "" : role.From().CheckString());
                data.Add("accountPermission", Config.AccountPermission.ToString().Trim());
                data.Add("iPlatformModule", Config.IPlatformModule.ToString().Trim());
                data.Add("IPlatformHost", Config.IPlatformHost);
                var operatorList = OperatorCacheManager.GetOperators();
                // When the cache has no operator list, the key is still written, with a JSON null
                // value.
                data.Add("operatorList", operatorList == null ? null : operatorList.To());
                // "currentAccount" is added only when the form has an account, so the page sees
                // the key missing rather than null.
                if (interactiveForm.IPAccount != null)
                {
                    data.Add("currentAccount", interactiveForm.IPAccount.To());
                }

                string str = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
                // The JSON is serialized, then wrapped again as a single-quoted, escaped script
                // string. setGroupOperator therefore receives text such as '{"a":"b"}' and must
                // parse it itself.
                interactiveForm.MPBrowser.ExecuteJavascript(string.Format("setGroupOperator({0});", Newtonsoft.Json.JsonConvert.ToString(str, '\'')));
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("PushClientConfig: ", ex.ToString()));
            }
        }

        /// <summary>
        /// With no arguments nothing is selected. Otherwise the first argument is converted to a
        /// string and handed to the form's left-menu selection.
        /// </summary>
        private void ApplyStringArgument(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                string operatorID = "";
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    operatorID = e.Arguments[0].To<string>();
                    interactiveForm.LeftMenuSelected(operatorID);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Concat("ApplyStringArgument: ", ex.ToString()));
            }
        }

        /// <summary>
        /// Joins the JSON straight into the call, so GetStatusJson must return a valid script
        /// expression, for example onStatusChanged({"s":1});. None of the Push methods catch
        /// exceptions, so failures reach their callers.
        /// </summary>
        private void PushStatusUpdate()
        {
            interactiveForm.MPBrowser.ExecuteJavascript(string.Concat("onStatusChanged(", GetStatusJson(), ");"));
        }

        /// <summary>
        /// Sends the same onStatusChanged script as PushStatusUpdate.
        /// </summary>
        private void PushStatusUpdateAlt()
        {
            interactiveForm.MPBrowser.ExecuteJavascript(string.Concat("onStatusChanged(", GetStatusJson(), ");"));
        }

        /// <summary>
        /// Passes the JSON from GetCameraStateJson as a literal argument to onCameraState.
        /// </summary>
        private void PushCameraState()
        {
            interactiveForm.MPBrowser.ExecuteJavascript(string.Concat("onCameraState(", GetCameraStateJson(), ");"));
        }

        private void PushDeviceInfo()
        {
            interactiveForm.MPBrowser.ExecuteJavascript(string.Concat("onClientInfo(", GetDeviceInfoJson(), ");"));
        }

        /// <summary>
        /// Sends the same onClientInfo script as PushDeviceInfo.
        /// </summary>
        private void PushDeviceInfoAlt()
        {
            interactiveForm.MPBrowser.ExecuteJavascript(string.Concat("onClientInfo(", GetDeviceInfoJson(), ");"));
        }

        /// <summary>
        /// Uses the same onClientInfo callback as the device-info methods but sends the JSON from
        /// GetUserInfoJson.
        /// </summary>
        private void PushUserInfo()
        {
            interactiveForm.MPBrowser.ExecuteJavascript(string.Concat("onClientInfo(", GetUserInfoJson(), ");"));
        }
    }
}
