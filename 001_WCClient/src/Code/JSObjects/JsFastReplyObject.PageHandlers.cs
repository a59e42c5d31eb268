/*
 * Handles calls made from page JavaScript into the fast-reply feature and writes values back into
 * the page. Each On...Execute handler reads the first V8 argument as a JSON string and parses it
 * into a JObject. It then checks that the keys it needs are present, stores the data on a new
 * context object whose Owner is this instance, and starts that context's work method through
 * Action.BeginInvoke, so the V8 callback returns before the work runs. The ExecuteScript methods
 * build a script from two string-table pieces around an application value and run it in the
 * settings form's browser. The static methods below them are thin wrappers that cast object
 * arguments and make a single library or model call.
 */
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsFastReplyObject : JSObject
    {
        /// <summary>
        /// Runs only when both keys from resources 95352 and 24230 are present and the id read from
        /// key 30548 converts to a nonzero long. A zero id ends the call without logging. With an
        /// empty argument array, reading Arguments[0] throws inside the try, and the exception is
        /// logged with the 143100 prefix.
        /// </summary>
        private void OnFastReplyExecute(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                // Each call builds its own context, so calls arriving close together do not share
                // data or id fields while their work runs on other threads.
                FastReplyContext context = new FastReplyContext();
                context.Owner = this;
                context.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (context.data != null
                    && context.data[(string)GetStringResource(95352)] != null
                    && context.data[(string)GetStringResource(24230)] != null)
                {
                    context.id = CheckData.Check_Long(context.data[(string)GetStringResource(30548)]);
                    if (context.id != 0L)
                    {
                        // SendReply runs on a thread-pool thread, so an exception it throws does
                        // not reach the catch below.
                        new Action(context.SendReply).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetStringResource(143100) + e.ToString());
            }
        }
        /// <summary>
        /// Requires only key 30548. Unlike OnFastReplyExecute, the converted ReplyId is passed on
        /// even when it is zero.
        /// </summary>
        private void OnReplyIntExecute(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                ReplyIdContext context = new ReplyIdContext();
                context.Owner = this;
                context.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (context.data != null && context.data[(string)GetStringResource(30548)] != null)
                {
                    context.ReplyId = CheckData.Check_Int(context.data[(string)GetStringResource(30548)]);
                    new Action(context.FetchAndDispatch).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetStringResource(143160) + e.ToString());
            }
        }
        /// <summary>
        /// No key is checked here. Any JSON text that parses to a non-null object starts
        /// RunFastReply with the whole object.
        /// </summary>
        private void OnReplyDataExecute(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                ReplyDataContext context = new ReplyDataContext();
                context.Owner = this;
                context.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (context.data != null)
                {
                    new Action(context.RunFastReply).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetStringResource(143224) + e.ToString());
            }
        }
        /// <summary>
        /// Checks the argument count before reading Arguments[0], so a call with no arguments does
        /// nothing and logs nothing. The other handlers reach the catch in that case instead.
        /// </summary>
        private void OnReplyArrayExecute(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length > 0)
                {
                    ReplyArrayContext context = new ReplyArrayContext();
                    context.Owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (context.data != null && context.data[(string)GetStringResource(30548)] != null)
                    {
                        context.ReplyId = CheckData.Check_Int(context.data[(string)GetStringResource(30548)]);
                        new Action(context.RunAckRequest).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetStringResource(143282) + e.ToString());
            }
        }
        /// <summary>
        /// Needs three keys: 143344 plus the same two that OnFastReplyExecute requires. No id is
        /// extracted, and RunReplyRequest receives the whole object.
        /// </summary>
        private void OnReplyCheckExecute(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                ReplyCheckContext context = new ReplyCheckContext();
                context.Owner = this;
                context.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (context.data != null
                    && context.data[(string)GetStringResource(143344)] != null
                    && context.data[(string)GetStringResource(95352)] != null
                    && context.data[(string)GetStringResource(24230)] != null)
                {
                    new Action(context.RunReplyRequest).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetStringResource(143360) + e.ToString());
            }
        }
        /// <summary>
        /// Only key 158 must be present before RunTypeReplyRequest is started.
        /// </summary>
        private void OnReplyFilterExecute(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                ReplyFilterContext context = new ReplyFilterContext();
                context.Owner = this;
                context.data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (context.data != null && context.data[(string)GetStringResource(158)] != null)
                {
                    new Action(context.RunTypeReplyRequest).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetStringResource(143418) + e.ToString());
            }
        }
        /// <summary>
        /// This handler has no try block, so an exception from reading the argument reaches the
        /// caller instead of the log. index defaults to 1 and is replaced by the first argument's
        /// IntValue when one is given.
        /// </summary>
        private void OnReplyIndexExecute(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            ReplyIndexContext context = new ReplyIndexContext();
            context.Owner = this;
            context.index = 1;
            if (args.Arguments != null && args.Arguments.Length > 0)
            {
                context.index = args.Arguments[0].IntValue;
            }
            new Action(context.FetchReply).BeginInvoke(null, null);
        }
        /// <summary>
        /// Wraps the value between resources 40680 and 7358. For a middle value "v", the script is
        /// the first piece, then "v", then the second piece. It runs in the browser taken from
        /// settingForm.
        /// </summary>
        private void ExecuteScriptOne()
        {
            ExecuteJavascript(GetChromiumBrowser(settingForm), ConcatThreeStrings(GetStringResource(40680), GetAppVersion(), GetStringResource(7358)));
        }
        private void ExecuteScriptTwo()
        {
            ExecuteJavascript(GetChromiumBrowser(settingForm), ConcatThreeStrings(GetStringResource(40680), GetAppVersion(), GetStringResource(7358)));
        }
        private void ExecuteScriptThree()
        {
            // Same wrapping as ExecuteScriptOne, but with the GetAppHost value in the middle.
            ExecuteJavascript(GetChromiumBrowser(settingForm), ConcatThreeStrings(GetStringResource(40680), GetAppHost(), GetStringResource(7358)));
        }
        private void ExecuteScriptFour()
        {
            ExecuteJavascript(GetChromiumBrowser(settingForm), ConcatThreeStrings(GetStringResource(40680), GetAppVersion(), GetStringResource(7358)));
        }
        private void ExecuteScriptFive()
        {
            ExecuteJavascript(GetChromiumBrowser(settingForm), ConcatThreeStrings(GetStringResource(40680), GetAppVersion(), GetStringResource(7358)));
        }
        private void ExecuteScriptSix()
        {
            // Same wrapping again, with the GetAppLocale value in the middle.
            ExecuteJavascript(GetChromiumBrowser(settingForm), ConcatThreeStrings(GetStringResource(40680), GetAppLocale(), GetStringResource(7358)));
        }

        /// <summary>
        /// NoInlining keeps each helper as its own call frame. All of these helpers cast object
        /// parameters, so an argument of the wrong type throws InvalidCastException, and a null
        /// target throws NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetReplyTypeCount(object list)
        {
            return ((List<ReplyTypeItem>)list).Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetReplyTypeId(object item)
        {
            return ((ReplyTypeItem)item).id;
        }

        /// <summary>
        /// Later items shift down one place. An index below zero or at or above Count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveReplyTypeAt(object list, int index)
        {
            ((List<ReplyTypeItem>)list).RemoveAt(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse()
        {
            return false;
        }

        /// <summary>
        /// A null name is stored as null, because casting null to string succeeds. Any non-string
        /// value throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetReplyTypeName(object item, object name)
        {
            ((ReplyTypeItem)item).name = (string)name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetReplyId(object item)
        {
            return ((ReplyItem)item).id;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetReplyTitle(object item, object title)
        {
            ((ReplyItem)item).title = (string)title;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetReplyContent(object item, object content)
        {
            ((ReplyItem)item).content = (string)content;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetReplyCount(object list)
        {
            return ((List<ReplyItem>)list).Count;
        }

        /// <summary>
        /// Same range rule as RemoveReplyTypeAt, applied to a List&lt;ReplyItem&gt;.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RemoveReplyAt(object list, int index)
        {
            ((List<ReplyItem>)list).RemoveAt(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RunStartupHook()
        {
            InitHost.InitRunner.Initialize();
        }

        /// <summary>
        /// Every JSON key, log prefix and script piece in this file comes from this lookup by
        /// integer id. The result is typed object, so callers cast it to string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetStringResource(int id)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        /// <summary>
        /// The returned object is a JSFunction, which is the type AddExecuteHandler expects as its
        /// first argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AddJsFunction(object jsObject, object name)
        {
            return ((JSObject)jsObject).AddFunction((string)name);
        }

        /// <summary>
        /// Uses +=, so attaching the same handler twice makes it run twice on each JavaScript call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddExecuteHandler(object function, object handler)
        {
            ((JSFunction)function).Execute += (CfrV8HandlerExecuteEventHandler)handler;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEventArguments(object args)
        {
            return ((CfrV8HandlerExecuteEventArgs)args).Arguments;
        }

        /// <summary>
        /// Indexing a JObject with a missing key returns null, which is the condition the handlers
        /// test before using a key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetJsonValue(object json, object key)
        {
            return ((JObject)json)[(string)key];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long ToCheckedLong(object value)
        {
            return CheckData.Check_Long(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ToCheckedInt(object value)
        {
            return CheckData.Check_Int(value);
        }

        /// <summary>
        /// Passes the callback and state through unchanged. The handlers above use the same call
        /// with both set to null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object BeginInvokeAction(object action, object callback, object state)
        {
            return ((Action)action).BeginInvoke((AsyncCallback)callback, state);
        }

        /// <summary>
        /// Under C# concatenation a null operand adds nothing, so ConcatStrings(null, "b") gives
        /// "b".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            return (string)first + (string)second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogMessage(object message)
        {
            LogHelper.Log((string)message);
        }

        /// <summary>
        /// The ExecuteScript methods pass settingForm here, so it must be a WinFormium for the cast
        /// to succeed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetChromiumBrowser(object form)
        {
            return ((WinFormium)form).Chromium;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAppContext()
        {
            return AppContextProvider.RuntimeHelper.dtPGHPoNdW();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            // With "a", null and "c", the result is "ac", because a null middle part is skipped.
            return (string)first + (string)second + (string)third;
        }

        /// <summary>
        /// Returns the bool from BrowserCore.ExecuteJavascript. The ExecuteScript methods discard
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ExecuteJavascript(object browser, object script)
        {
            return ((BrowserCore)browser).ExecuteJavascript((string)script);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDialogHelper()
        {
            return DialogProvider.AccountService.ujgwhHdRMF();
        }

        /// <summary>
        /// FileDialog.Filter throws ArgumentException when the filter string is not in the
        /// pipe-separated description|pattern form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFileDialogFilter(object dialog, object filter)
        {
            ((FileDialog)dialog).Filter = (string)filter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSettingValue()
        {
            return AppContextProvider.RuntimeHelper.TfNGbX0D87();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFileDialogFileName(object dialog, object fileName)
        {
            ((FileDialog)dialog).FileName = (string)fileName;
        }

        /// <summary>
        /// Blocks until the user closes the dialog. The selected path is then read with
        /// GetFileDialogFileName, which is meaningful after an OK result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowCommonDialog(object dialog)
        {
            return ((CommonDialog)dialog).ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFileDialogFileName(object dialog)
        {
            return ((FileDialog)dialog).FileName;
        }

        /// <summary>
        /// Returns the V8 value's IntValue, the same property OnReplyIndexExecute reads directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetCfrV8IntValue(object value)
        {
            return ((CfrV8Value)value).IntValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAppVersion()
        {
            return AppContextProvider.RuntimeHelper.WjAGxU0bEu();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAppHost()
        {
            return AppContextProvider.RuntimeHelper.IhaqjWUayE();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAppLocale()
        {
            return AppContextProvider.RuntimeHelper.Ur7GXqiOax();
        }

        private sealed partial class PendingReplyState
        {
            /// <summary>
            /// kind, two id and sequence pairs, and the owning instance, linked back through Owner
            /// in the same way the context objects above are.
            /// </summary>
            public int kind;
            public long FirstId;
            public int FirstSeq;
            public long SecondId;
            public int SecondSeq;
            public JsFastReplyObject Owner;
        }
    }
}
