/*
 * Sends reply-rule requests through frmSetting's token HTTP call and shows the outcome in the
 * embedded Chromium page. ajp.emz posts to the reply-template URL and ajr.ene posts to the
 * reply-edit URL. Each parses the response into a JObject and, while the form still has a live
 * handle, queues a result method on the form through BeginInvoke, or a method of the outer object
 * when parsing gave no object. ReplySaveResult.Show and ReplyEditResult.Apply test the
 * JsonKeyName_data entry. On true they run one script; otherwise they run another and pass the
 * JsonKeyName_m entry to the page's ShowInfo function.
 */
using System;
using WCClient.Code;
using System.Windows.Forms;
using WCClient.HttpHelper;
using WCClient.Code.Models;
using WCClient.Code.Common;
using Newtonsoft.Json;

namespace RlAkjhmoCIOfOUlQlN3
{
    partial class LA7bAumYIfvGmTXSet1 : Chromium.WebBrowser.JSObject
    {
        private sealed partial class ajp
        {
            /// <summary>
            /// Blocks on the HTTP call, then hands the parsed result on through BeginInvoke; an
            /// empty response string ends the call with nothing queued.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void emz()
            {
                try
                {
                    string result = ((WCClient.Forms.frmSetting)emy.X3OJsK8Xiux).WeChat_Token_WbHttpRequest(WeChat_URLInfo.URL_WeChat_GetReplyTemp(), data, "");
                    if (string.Compare("", result) == 0)
                        return;
                    ReplySaveResult reply = new ReplySaveResult();
                    reply.request = this;
                    // The as cast gives null when the JSON is not an object, such as an array, and
                    // that leads to the callback below; text that fails to parse throws and is
                    // logged.
                    reply.jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(result) as Newtonsoft.Json.Linq.JObject;
                    // BeginInvoke needs a created handle on a form that is not disposed, so a form
                    // closed during the request gets no update.
                    if (!((System.Windows.Forms.Control)emy.X3OJsK8Xiux).IsHandleCreated || ((System.Windows.Forms.Control)emy.X3OJsK8Xiux).IsDisposed)
                        return;
                    if ((object)reply.jobj == null)
                    {
                        ((System.Windows.Forms.Control)emy.X3OJsK8Xiux).BeginInvoke(new Action(emy.FCeJsonj0Ku));
                        return;
                    }
                    ((System.Windows.Forms.Control)emy.X3OJsK8Xiux).BeginInvoke(new Action(reply.Show));
                }
                catch (Exception e)
                {
                    // Any failure, parse errors included, is only logged under a fixed tag, and
                    // the page is not told.
                    LogHelper.Log("uKxH5r6j22OSlN0ozdon:" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Carries the parsed response and its request across the BeginInvoke hop, so Show can
        /// reach the form through request.emy.
        /// </summary>
        private sealed class ReplySaveResult
        {
            public Newtonsoft.Json.Linq.JObject jobj;
            public ajp request;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void Show()
            {
                // A true check ends with a single script, and ShowInfo is not called.
                if (CheckData.Check_Bool(jobj[WeChat_URLInfo.JsonKeyName_data]))
                {
                    ((Net.HtmlUI.WinFormium)request.emy.X3OJsK8Xiux).Chromium.ExecuteJavascript("" + VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.Wt6CUMSOhR() + "");
                    return;
                }
                ((Net.HtmlUI.WinFormium)request.emy.X3OJsK8Xiux).Chromium.ExecuteJavascript("" + VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.iaQCBsJD0y() + "");
                Chromium.CfxFrame frame = ((Net.HtmlUI.WinFormium)request.emy.X3OJsK8Xiux).Chromium.Browser.GetFrame(CommandInvocationFrame.MainFrameName);
                // Formatting.None writes the entry as one-line JSON that becomes the call's
                // argument, so an object {"a":1} yields ShowInfo({"a":1}).
                frame.ExecuteJavaScript("ShowInfo(" + (jobj[WeChat_URLInfo.JsonKeyName_m]).ToString(Formatting.None) + ")");
            }
        }

        /// <summary>
        /// Same request pattern as ajp.emz, aimed at the reply-edit URL, with the form reached
        /// through enc.
        /// </summary>
        private sealed class ajr
        {
            public Newtonsoft.Json.Linq.JObject data;
            public LA7bAumYIfvGmTXSet1 enc;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void ene()
            {
                try
                {
                    string result = ((WCClient.Forms.frmSetting)enc.X3OJsK8Xiux).WeChat_Token_WbHttpRequest(WeChat_URLInfo.URL_WeChat_GetReplyEdit(), data, "");
                    if (string.Compare("", result) == 0)
                        return;
                    ReplyEditResult reply = new ReplyEditResult();
                    reply.request = this;
                    reply.jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(result) as Newtonsoft.Json.Linq.JObject;
                    if (!((System.Windows.Forms.Control)enc.X3OJsK8Xiux).IsHandleCreated || ((System.Windows.Forms.Control)enc.X3OJsK8Xiux).IsDisposed)
                        return;
                    if ((object)reply.jobj == null)
                    {
                        ((System.Windows.Forms.Control)enc.X3OJsK8Xiux).BeginInvoke(new Action(enc.YHeJsCx5wej));
                        return;
                    }
                    ((System.Windows.Forms.Control)enc.X3OJsK8Xiux).BeginInvoke(new Action(reply.Apply));
                }
                catch (Exception e)
                {
                    // Failures are logged under their own tag, so they can be told apart from the
                    // template request's.
                    LogHelper.Log("CVmehUytuiKAAH5PGYM3:" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Holds the edit response until Apply runs on the form's thread.
        /// </summary>
        private sealed class ReplyEditResult
        {
            public Newtonsoft.Json.Linq.JObject jobj;
            public ajr request;

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void Apply()
            {
                if (CheckData.Check_Bool(jobj[WeChat_URLInfo.JsonKeyName_data]))
                {
                    ((Net.HtmlUI.WinFormium)request.enc.X3OJsK8Xiux).Chromium.ExecuteJavascript("" + VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.Wt6CUMSOhR() + "");
                    return;
                }
                ReplyRuleItem replyrule = Newtonsoft.Json.JsonConvert.DeserializeObject<ReplyRuleItem>((jobj[WeChat_URLInfo.JsonKeyName_m]).ToString());
                // Only a rule whose replytype is 2 is written back into yuDJs9y10ai; a rule of any
                // other type is still passed to the page below.
                if (replyrule != null && replyrule.replytype == 2)
                {
                    // Linear search by id that replaces the first match and stops, so later
                    // duplicates stay as they were and an unknown id leaves the list unchanged.
                    for (int n = 0; n < request.enc.yuDJs9y10ai.Count; n++)
                    {
                        if (request.enc.yuDJs9y10ai[n].id == replyrule.id)
                        {
                            request.enc.yuDJs9y10ai[n] = replyrule;
                            break;
                        }
                    }
                }
                ((Net.HtmlUI.WinFormium)request.enc.X3OJsK8Xiux).Chromium.ExecuteJavascript("" + VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.lUw2AE5ohy() + "");
                Chromium.CfxFrame frame = ((Net.HtmlUI.WinFormium)request.enc.X3OJsK8Xiux).Chromium.Browser.GetFrame(CommandInvocationFrame.MainFrameName);
                // The page receives the raw JsonKeyName_m entry, not the deserialized rule.
                frame.ExecuteJavaScript("ShowInfo(" + (jobj[WeChat_URLInfo.JsonKeyName_m]).ToString(Formatting.None) + ")");
            }
        }

        private sealed partial class ajt
        {
            /// <summary>
            /// Fields of another request holder with the same shape, with enh linking it to the
            /// outer object.
            /// </summary>
            public Newtonsoft.Json.Linq.JObject data;
            public LA7bAumYIfvGmTXSet1 enh;
        }
    }
}
