using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Forms;

namespace BrowserBridge
{
    /// <summary>
    /// Written from the callers (frmSetting's registration and the handlers and states of the other
    /// BrowserBridge2 files): the constructor, the fields and the helpers that no first-commit piece holds.
    /// </summary>
    internal partial class BrowserBridge2 : Chromium.WebBrowser.JSObject
    {
        private frmSetting browserHost;
        private JObject lastConfig, lastRequest, lastResult;

        /// <summary>
        /// Binds the handlers whose request name is known: as in the settings page's other JS objects,
        /// the function takes the name of the request it sends. The handlers whose request step is not
        /// in the first commit (save, sync, refresh, toggle, notify, file select) are not bound, nor the
        /// one whose page answer (RequestState.SendResultToPage) is not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BrowserBridge2(frmSetting form)
        {
            InitializeModule();
            browserHost = form;
            BindFunctionExecute(AddJsFunction(this, LookupString(140194)), new CfrV8HandlerExecuteEventHandler(HandleApplyRequest));
            BindFunctionExecute(AddJsFunction(this, LookupString(140220)), new CfrV8HandlerExecuteEventHandler(HandleParseRequest));
            BindFunctionExecute(AddJsFunction(this, LookupString(140246)), new CfrV8HandlerExecuteEventHandler(HandleReadRequest));
            BindFunctionExecute(AddJsFunction(this, LookupString(140280)), new CfrV8HandlerExecuteEventHandler(HandleLoadRequest));
        }

        // The request steps below are called by handlers in BrowserBridge2.cs but stand in no
        // first-commit file; they hold only the members those handlers set, and do nothing.
        private sealed class RetryTokenContext
        {
            public JObject data;
            public BrowserBridge2 Owner;
            internal void ProcessRetry() { }
        }

        private sealed class RefreshCallContext
        {
            public JObject data;
            public BrowserBridge2 Owner;
            internal void RunTokenRequest() { }
        }

        private sealed class ToggleCallContext
        {
            public JObject data;
            public BrowserBridge2 Owner;
            internal void RunWeChatRequest() { }
        }

        private sealed class NotifyCallContext
        {
            public JObject data;
            public BrowserBridge2 Bridge;
            internal void RunTokenRequest() { }
        }

        private sealed class RequestState
        {
            public BrowserBridge2 Owner;
            public bool success;
            public JObject jData;
            internal void SendResultToPage() { }
        }

        private sealed partial class DataRequestState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void EnsureInitialized() => Bootstrap.StartupInitializer.Initialize();

            internal void ProcessToken() { }
        }

        private sealed partial class FileSelectContext
        {
            public JObject data;
            public BrowserBridge2 Bridge;
            public OpenFileDialog FileDialog;
            public string type;
            public string filename;

            internal void RunUploadFlow() { }
        }

        private sealed partial class FileUploadState
        {
            public BrowserBridge2 Owner;
        }

        private sealed partial class JsonLoadState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void PrepareRuntime() => Bootstrap.StartupInitializer.Initialize();

            /// <summary>The base constructor call the decompiled constructor routes through a helper.</summary>
            internal static void CallBaseConstructor(object a) { }
        }

        private sealed partial class PayloadState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static long AsLong(object a) => WCClient.Code.Common.CheckData.Check_Long(a);

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AsBool(object a) => WCClient.Code.Common.CheckData.Check_Bool(a);

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int CompareStrings(object a, object b) => string.Compare((string)a, (string)b);

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlHandleCreated(object a) => ((Control)a).IsHandleCreated;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SerializeJson(object a, Formatting b, object c) => JsonConvert.SerializeObject(a, b, (JsonConverter[])c);

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatObjectArray(object a) => string.Concat((object[])a);

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatTexts(object a, object b) => string.Concat((string)a, (string)b);
        }
    }
}
