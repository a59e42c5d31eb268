/*
 * Sends a voice or SMS request to the configured host and reports the outcome to the embedded
 * browser as JavaScript. PlayVoiceState.SendSms reads fields from the incoming JSON, posts them
 * through the setting form, and fills a CallbackState with the success flag, the parsed reply and
 * the callback function name. It then queues CallbackState.SendMessage on the form, which either
 * calls that function with selected reply fields or runs an error script with a message picked by
 * the reply code. ChatCallbackState.Execute follows the same success-or-error-script pattern for
 * its own result.
 */
using System;
using System.Collections.Generic;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : JSObject
    {
        /// <summary>
        /// Every string literal in this file comes from this call; it passes the id straight to the
        /// shared resource table.
        /// </summary>
        private static string LookupString(int id)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        private sealed partial class ChatCallbackState
        {
            internal void Execute()
            {
                // On success it runs two scripts, one built around a value from AppSession and one
                // in a named frame, and skips the error path.
                if (success)
                {
                    Context.Owner.settingForm.Chromium.ExecuteJavascript(LookupString(135962) + AppSession.AppDataProvider.boYvVvoWSy() + LookupString(7358));
                    Context.Owner.settingForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(424448));
                    return;
                }

                // A null jData leaves code null, which matches none of the comparisons below, so
                // the default message is used.
                string code = jData == null ? null : CheckData.Check_String(jData[LookupString(25832)]);
                string message = AppSession.AppDataProvider.MEfvWk1I7m();
                // The checks are separate ifs rather than else-ifs, so if several matched, the
                // last one would set the message.
                if (string.Compare(code, LookupString(423502)) == 0)
                {
                    message = AppSession.AppDataProvider.Q4yveHa1G6();
                }
                if (string.Compare(code, LookupString(137098)) == 0)
                {
                    message = AppSession.AppDataProvider.PimvErJbMx();
                }
                if (string.Compare(code, LookupString(22664)) == 0)
                {
                    message = AppSession.AppDataProvider.Oy2vowKvkk();
                }
                Context.Owner.settingForm.Chromium.ExecuteJavascript(LookupString(40680) + message + LookupString(7358));
            }
        }

        /// <summary>
        /// Holds the request JSON and the owning object that SendSms needs.
        /// </summary>
        private sealed class PlayVoiceState
        {
            public JObject data;
            public JsWeChatMessageObject Owner;

            internal void SendSms()
            {
                try
                {
                    CallbackState state = new CallbackState();
                    state.Owner = this;

                    // An empty SMSHost turns the request off; the callback still runs and reports
                    // that case through the error path.
                    state.smsopen = true;
                    if (WCClient.Code.Config.SMSHost.Length == 0)
                    {
                        state.smsopen = false;
                    }

                    string param1 = CheckData.Check_String(data[LookupString(95352)]);
                    string param2 = CheckData.Check_String(data[LookupString(107008)]);
                    string param3 = CheckData.Check_String(data[LookupString(10974)]);
                    state.method = CheckData.Check_String(data[LookupString(139544)]);

                    Dictionary<string, string> postData = new Dictionary<string, string>();
                    postData[LookupString(107008)] = param2;
                    postData[LookupString(95352)] = param1;
                    postData[LookupString(10974)] = param3;

                    // Fields start as failure, so any branch that skips the request or gets an
                    // unparsed reply reports an error.
                    state.success = false;
                    state.jData = null;

                    if (state.smsopen)
                    {
                        string ret = Owner.settingForm.ClientSmsHttpRequest(LookupString(117736), LookupString(424514), postData, "");
                        // A reply equal to this fixed string is not parsed, so jData stays null
                        // and success stays false.
                        if (string.Compare(LookupString(25788), ret) != 0)
                        {
                            state.jData = JsonConvert.DeserializeObject(ret) as JObject;
                            // Success means the flag read from the reply is false; a reply where
                            // it is true leaves success false with jData kept for the error code.
                            if (!CheckData.Check_Bool(state.jData[LookupString(25814)]))
                            {
                                state.success = true;
                            }
                        }
                    }

                    // BeginInvoke throws on a form with no handle or one already disposed, so the
                    // callback is dropped in that case. When it runs, it runs on the form's
                    // thread.
                    if (Owner.settingForm.IsHandleCreated && !Owner.settingForm.IsDisposed)
                    {
                        Owner.settingForm.BeginInvoke(new Action(state.SendMessage));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception before BeginInvoke is only logged, and no callback reaches the
                    // page.
                    LogHelper.Log(LookupString(127376) + ex.ToString());
                }
            }
        }

        private sealed partial class CallbackState
        {
            public bool success;
            public bool smsopen;
            public JObject jData;
            public string method;
            public PlayVoiceState Owner;

            internal void SendMessage()
            {
                // success is set only when smsopen is true, so this mainly guards against a reply
                // that was never requested.
                if (success && smsopen)
                {
                    JObject reObj = new JObject();

                    reObj.Add(LookupString(10728), jData[LookupString(25868)] == null ? null : JToken.FromObject(jData[LookupString(25868)]));
                    reObj.Add(LookupString(424548), jData[LookupString(148152)] == null ? null : JToken.FromObject(jData[LookupString(148152)]));
                    // This value is copied from the request data as it stands.
                    reObj.Add(LookupString(424562), Owner.data[LookupString(424562)]);

                    String json = JsonConvert.SerializeObject(reObj, Formatting.None, Consts.DateTimeConverter);
                    // The function name comes from the request's own method field, so the page
                    // chooses which function receives the JSON.
                    Owner.Owner.settingForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(method + LookupString(424572) + json + LookupString(500));
                    return;
                }

                string code = string.Empty;
                string message = AppSession.AppDataProvider.MEfvWk1I7m();
                // With the host disabled, code stays empty and jData is not read.
                if (!smsopen)
                {
                    message = (string)GetHostValue();
                }
                else if (jData != null)
                {
                    code = CheckData.Check_String(jData[LookupString(25832)]);
                    if (string.Compare(code, LookupString(423502)) == 0)
                    {
                        message = (string)GetSecondaryValue();
                    }
                    if (string.Compare(code, LookupString(137098)) == 0)
                    {
                        message = (string)GetHostValue();
                    }
                    if (string.Compare(code, LookupString(22664)) == 0)
                    {
                        message = (string)GetTertiaryValue();
                    }
                }
                Owner.Owner.settingForm.Chromium.ExecuteJavascript(LookupString(40680) + message + LookupString(7358));
            }
        }
    }
}
