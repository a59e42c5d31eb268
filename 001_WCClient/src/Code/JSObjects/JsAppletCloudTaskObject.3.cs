/*
 * Each nested state object carries its inputs across threads. Process methods get a token, build a
 * request, call the host form's HTTP method, then queue a paired callback on the form with
 * BeginInvoke. TaskResponseState pairs with ScriptCallbackState, and TaskPayloadState pairs with
 * PageQueryContext. Each callback parses the reply with ParseTaskJson and, only when one flag in
 * it is true, injects the JSON into a named browser frame as script.
 */
using Newtonsoft.Json.Linq;
using System;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Chromium;
using Chromium.WebBrowser;
using ResourceLookup = StringTable.ResourceLookup;

namespace WCClient.Code.JSObjects
{
    public partial class JsAppletCloudTaskObject : JSObject
    {
        private sealed partial class TaskRequestState
        {
            /// <summary>
            /// Parses result and skips any script when Check_Bool returns false for the flag, so a
            /// reply without that flag leaves the page unchanged.
            /// </summary>
            internal void Execute()
            {
                JObject json = Owner.ParseTaskJson(result);
                if (CheckData.Check_Bool(json[ResourceLookup.GetString(7436)]))
                {
                    Owner.HostForm.Chromium.Browser.GetFrame(ResourceLookup.GetString(3300))
                        .ExecuteJavaScript(ResourceLookup.GetString(416082) + json + ResourceLookup.GetString(500));
                }
            }
        }

        /// <summary>
        /// Adds the token to the caller's data, posts it, and hands the reply to a
        /// ScriptCallbackState bound back to this object for its Owner.
        /// </summary>
        private sealed class TaskResponseState
        {
            public JObject data;
            public JsAppletCloudTaskObject Owner;

            internal void Process()
            {
                try
                {
                    ScriptCallbackState callback = new ScriptCallbackState();
                    callback.Parent = this;

                    // The cached lookup (false) is tried first; only a null result triggers the
                    // second call with true.
                    TokenItem token = SettingCacheManager.GetMPAccessToken(false);
                    if (token == null)
                    {
                        token = SettingCacheManager.GetMPAccessToken(true);
                    }
                    // JObject.Add throws if data already has this key; the catch below logs that,
                    // as it does a null token.
                    data.Add(ResourceLookup.GetString(10740), (JToken)token.token);

                    callback.result = Owner.HostForm.WeChatProgramClientHttpRequest(ResourceLookup.GetString(130648), data, "");

                    // BeginInvoke needs a live window handle; once the form is closed or disposed
                    // the reply is dropped silently.
                    if (Owner.HostForm.IsHandleCreated && !Owner.HostForm.IsDisposed)
                    {
                        Owner.HostForm.BeginInvoke(new Action(callback.Execute));
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log(ResourceLookup.GetString(112660) + e.ToString());
                }
            }
        }

        /// <summary>
        /// Runs on the form's thread; it reaches the form through Parent.Owner, so Parent must be
        /// set before it is queued.
        /// </summary>
        private sealed class ScriptCallbackState
        {
            public string result;
            public TaskResponseState Parent;

            internal void Execute()
            {
                JObject json = Parent.Owner.ParseTaskJson(result);
                if (CheckData.Check_Bool(json[ResourceLookup.GetString(7436)]))
                {
                    // Sends the machine id to the browser before the response JSON is injected
                    // into the frame.
                    Parent.Owner.HostForm.Chromium.ExecuteJavascript(
                        ResourceLookup.GetString(132092) + AppContextProvider.RuntimeHelper.GetMachineId() + ResourceLookup.GetString(7358));
                    Parent.Owner.HostForm.Chromium.Browser.GetFrame(ResourceLookup.GetString(3300))
                        .ExecuteJavaScript(ResourceLookup.GetString(416164) + json + ResourceLookup.GetString(500));
                }
            }
        }

        /// <summary>
        /// Turns a page request from script into an offset-based query and queues PageQueryContext
        /// with the reply.
        /// </summary>
        private sealed class TaskPayloadState
        {
            public JObject data;
            public JsAppletCloudTaskObject Owner;

            internal void Process()
            {
                PageQueryContext context = new PageQueryContext();
                context.Query = this;

                TokenItem token = SettingCacheManager.GetMPAccessToken(false);
                if (token == null)
                {
                    token = SettingCacheManager.GetMPAccessToken(true);
                }

                context.pagecount = CheckData.Check_Int(data[ResourceLookup.GetString(415738)]);
                // A missing or zero page size falls back to 20.
                context.pagecount = context.pagecount == 0 ? 20 : context.pagecount;
                context.pageindex = CheckData.Check_Int(data[ResourceLookup.GetString(415760)]);
                string queryValue = CheckData.Check_String(data[ResourceLookup.GetString(416016)]);

                JObject request = new JObject();
                // pageindex counts from 1: pageindex 3 with pagecount 20 gives offset (3-1)*20 =
                // 40.
                request.Add(ResourceLookup.GetString(415760), (JToken)((context.pageindex - 1) * context.pagecount));
                request.Add(ResourceLookup.GetString(2002), (JToken)context.pagecount);
                request.Add(ResourceLookup.GetString(10740), (JToken)token.token);
                request.Add(ResourceLookup.GetString(416016), (JToken)queryValue);

                context.Response = Owner.HostForm.WeChatProgramClientHttpRequest(ResourceLookup.GetString(416250), request, "");

                if (Owner.HostForm.IsHandleCreated && !Owner.HostForm.IsDisposed)
                {
                    Owner.HostForm.BeginInvoke(new Action(context.Execute));
                }
            }
        }

        private sealed partial class PageQueryContext
        {
            /// <summary>
            /// Filled on the worker side before BeginInvoke, then read by the queued Execute.
            /// </summary>
            public string Response;
            public int pagecount;
            public int pageindex;
            public TaskPayloadState Query;
        }
    }
}
