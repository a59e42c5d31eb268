using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Chromium.Remote;
using Chromium.Remote.Event;
namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatQiyeObject : JSObject
    {
		/// <summary>
		/// NoInlining keeps each handler as its own frame, so the logged stack traces name it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction1Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				// Guards both a null argument list and an empty one before the first element is
				// indexed. GetArguments is called again for each use, and later the result is cast
				// to object[], so it must be an object array.
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				// The state object carries both the owner and the parsed data, so Run can reach
				// them after this handler has returned.
				var state = new Function1State();
				state.owner = this;
				// Only the first argument is used, and any extra arguments are ignored. Its
				// ToString() text must parse as a JSON object. Malformed text or a non-object
				// value throws and is logged below. The JSON literal null deserializes to null and
				// is handled by the next check.
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				// Functions 1, 2, 4, 7, 9, 10 and 11 all check the same key. A missing, null or
				// empty value returns quietly, with no log and no work started.
				if (IsEmpty(ToText(GetValue(state.data, DecodeString(9088)))))
					return;
				// Run executes in the background. An exception thrown there is not caught by this
				// try block.
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				// Each handler logs with its own prefix, so a log line shows which function
				// failed. The full exception text, including the stack trace, follows the prefix.
				WriteLog(Concat(DecodeString(136648), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction2Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function2State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				if (IsEmpty(ToText(GetValue(state.data, DecodeString(9088)))))
					return;
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(135956), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction3Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function3State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				// This handler, like functions 5 and 8, requires no field in the JSON. Any
				// non-null object is dispatched, including an empty {}.
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(136714), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction4Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function4State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				if (IsEmpty(ToText(GetValue(state.data, DecodeString(9088)))))
					return;
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(136774), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction5Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function5State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(136848), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction6Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				// The parsed result is cast to string, so a non-string result throws
				// InvalidCastException, which the catch below logs. Unlike the others, this
				// handler does its work on the calling thread and does not go through StartAction.
				string text = (string)ParseArgument(((object[])GetArguments(args))[0].ToString());
				if (IsEmpty(text))
					return;
				// Reached only with non-empty text. An empty result returns silently, with no log
				// entry.
				HandleText(text);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(136916), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction7Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function7State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				if (IsEmpty(ToText(GetValue(state.data, DecodeString(9088)))))
					return;
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(136982), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction8Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function8State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(137056), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction9Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function9State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				if (IsEmpty(ToText(GetValue(state.data, DecodeString(9088)))))
					return;
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(137126), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction10Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function10State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				if (IsEmpty(ToText(GetValue(state.data, DecodeString(9088)))))
					return;
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(137206), exception.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnFunction11Execute(object sender, CfrV8HandlerExecuteEventArgs args)
		{
			try
			{
				if (GetArguments(args) == null || ((Array)GetArguments(args)).Length == 0)
					return;
				var state = new Function11State();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(((object[])GetArguments(args))[0].ToString());
				if (state.data == null)
					return;
				if (IsEmpty(ToText(GetValue(state.data, DecodeString(9088)))))
					return;
				StartAction(new Action(state.Run), null, null);
			}
			catch (Exception exception)
			{
				WriteLog(Concat(DecodeString(137266), exception.ToString()));
			}
		}
    }
}
