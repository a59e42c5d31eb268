/*
 * Holds closure classes that run settings-form web requests for an embedded Chromium page and pass
 * the outcome back to the form. In ajn.emu and ajo.emw, the payload in data is posted through the
 * form's WeChat_Token_WbHttpRequest and the reply is parsed as a JSON object. A flag in the reply
 * then picks a success or failure callback, which is queued onto the form's UI thread with
 * BeginInvoke. ajo also keeps the last unfiltered token object on the owning instance, so later
 * calls can replay it into the page via emx without a request. Exceptions in either path are
 * logged and not rethrown.
 */
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data_Access;
using WCClient.Code.DateTimeProcess;
using WCClient.Code.PathProcess;
using WCClient.Code.WeChat;
using WCClient.Code.WeChat.Message;
using WCClient.Code.WebAPI;
using WCClient.Code.WinFormCtrl;
using WCClient.Controls;
using WCClient.Controls.Chat;
using WCClient.Controls.MassMsg;
using WCClient.Controls.ModFans;
using WCClient.Forms;
using WCClient.Modules;
using WCClient.Resources;

namespace RlAkjhmoCIOfOUlQlN3
{
	internal partial class LA7bAumYIfvGmTXSet1 : JSObject
	{
		private sealed partial class ajn
		{
			/// <summary>
			/// Sends data to one endpoint and reports only pass or fail to the form. A reply equal
			/// to a fixed marker ends silently, a reply that is not a JSON object queues one
			/// callback, and otherwise the flag field chooses between the success and failure
			/// callbacks.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void emu()
			{
				try
				{
					string response = ((frmSetting)emt.X3OJsK8Xiux).WeChat_Token_WbHttpRequest((string)GetString(148732), data, "");
					bool success = false;
					JObject result = null;
					string message = string.Empty;
					// string.Compare returns 0 only for equal text, so this exits before parsing
					// when the reply is the marker; two nulls also compare equal.
					if (CompareStrings(GetString(26806), response) == 0)
					{
						return;
					}
					// Valid JSON that is an array or a single value yields a non-JObject and
					// becomes null here; text that is not JSON throws and lands in the catch
					// below.
					result = DeserializeJson(response) as JObject;
					if ((object)result == null)
					{
						BeginInvokeOn(emt.X3OJsK8Xiux, new Action(emt.V2mJsjA1hDZ));
						return;
					}
					// A true flag marks a failed call: its text is read into message and success
					// stays false.
					if (ToBool(GetJsonValue(result, GetString(26832))))
					{
						message = (string)ToText(GetJsonValue(result, GetString(26850)));
					}
					else
					{
						success = true;
					}
					// BeginInvoke needs a live window handle, so a form that is closed or has no
					// handle yet gets no result rather than an exception.
					if (!IsHandleCreated(emt.X3OJsK8Xiux) || IsDisposed(emt.X3OJsK8Xiux))
					{
						return;
					}
					if (success)
					{
						BeginInvokeOn(emt.X3OJsK8Xiux, new Action(emt.KRhJsLhrgTW));
					}
					else
					{
						BeginInvokeOn(emt.X3OJsK8Xiux, new Action(emt.QC3JsSQ07hS));
					}
				}
				catch (Exception ex)
				{
					// Any failure, including bad JSON or a failed cast of the form, is written to
					// the log with the full exception text and swallowed.
					Log(Concat(GetString(149442), ex.ToString()));
				}
			}

			/// <summary>
			/// Forwards to the same static routine that ajo's constructor calls through
			/// EnsureRuntimeInitialized.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ayBq6LGSu1TWfR8W6jdx()
			{
				f51TEHmdq7IybraixWM.rp7A0Mm4cPcI1dQTUpQ.SSvpdFSzHq3XJ();
			}

			/// <summary>
			/// Resolves a text value from a numeric key; both classes use the same keys, such as
			/// 26806, 26832 and 26850, for the reply marker and the reply fields.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetString(int a)
			{
				return pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareStrings(object a, object b)
			{
				return string.Compare((string)a, (string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object DeserializeJson(object a)
			{
				return JsonConvert.DeserializeObject((string)a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object BeginInvokeOn(object a, object b)
			{
				return ((Control)a).BeginInvoke((Delegate)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonValue(object a, object b)
			{
				return ((JObject)a)[(string)b];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ToBool(object a)
			{
				return CheckData.Check_Bool(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ToText(object a)
			{
				return CheckData.Check_String(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsHandleCreated(object a)
			{
				return ((Control)a).IsHandleCreated;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsDisposed(object a)
			{
				return ((Control)a).IsDisposed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object Concat(object a, object b)
			{
				return string.Concat((string)a, (string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void Log(object a)
			{
				LogHelper.Log((string)a);
			}
		}

		private sealed partial class ajo
		{
			/// <summary>
			/// Request payload: it is sent as is and is also read for the refresh flag, the three
			/// filter values and the value echoed into the page script.
			/// </summary>
			public JObject data;

			/// <summary>
			/// Owning instance that holds the form and the cached token fields.
			/// </summary>
			public LA7bAumYIfvGmTXSet1 emv;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ajo()
			{
				EnsureRuntimeInitialized();
				So3ExBGHevAJT6DGOLsB(this);
			}

			/// <summary>
			/// Loads token data into the page, either by replaying the cached unfiltered result or
			/// by requesting it again.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void emw()
			{
				try
				{
					// Runs a fixed script in the named frame before any request is made.
					ExecuteJavaScript(GetFrame(GetBrowser(GetChromium(emv.X3OJsK8Xiux)), GetString(18808)), GetString(410106));
					// A true refresh flag drops both cached fields, which forces the request
					// below.
					bool refresh = ToBool(GetJsonValue(data, GetString(410022)));
					if (refresh)
					{
						emv.MMWJsFkVgCs = null;
						emv.KcWJsQfAC66 = null;
					}
					// Example: with a cached token and values 0, 0 and 0L, no request is made and
					// the cache is replayed; if any value is non-zero, say the second int is 2,
					// the request runs even when a cache exists.
					bool requestNeeded = emv.KcWJsQfAC66 == null
						|| ToInt(GetJsonValue(data, GetString(409892))) != 0
						|| ToInt(GetJsonValue(data, GetString(410204))) != 0
						|| ToLong(GetJsonValue(data, GetString(409928))) != 0L;
					if (!requestNeeded)
					{
						// emx is queued on the form's thread and reads the cache when it runs.
						BeginInvokeOn(emv.X3OJsK8Xiux, new Action(emx));
						return;
					}
					string response = ((frmSetting)emv.X3OJsK8Xiux).WeChat_Token_WbHttpRequest((string)GetString(148690), data, "");
					bool success = false;
					JObject result = null;
					string message = string.Empty;
					if (CompareStrings(GetString(26806), response) == 0)
					{
						return;
					}
					result = DeserializeJson(response) as JObject;
					if ((object)result == null)
					{
						BeginInvokeOn(emv.X3OJsK8Xiux, new Action(emv.kJtJsW0EfJv));
						return;
					}
					if (ToBool(GetJsonValue(result, GetString(26832))))
					{
						// When the error text equals one stored string, the cached Weibo access
						// token is reset through SettingCacheManager before the message is kept.
						if (TextEquals(GetJsonValue(result, GetString(26850)).ToString(), GetString(26860)))
						{
							ResetWeiboAccessToken();
						}
						message = (string)ToText(GetJsonValue(result, GetString(26850)));
					}
					else
					{
						success = true;
					}
					// BeginInvoke needs a live handle, so a closed form gets nothing.
					if (!IsHandleCreated(emv.X3OJsK8Xiux) || IsDisposed(emv.X3OJsK8Xiux))
					{
						return;
					}
					if (!success)
					{
						BeginInvokeOn(emv.X3OJsK8Xiux, new Action(emv.Kd7JsfDhSCF));
						return;
					}
					JObject token = new JObject();
					// The token field holds JSON text, so it is parsed a second time; a result
					// that is not an object ends the call with nothing sent to the page.
					token = DeserializeJson(GetJsonValue(result, GetString(26886)).ToString()) as JObject;
					if ((object)token == null)
					{
						return;
					}
					// Only a result for all-zero values is cached, so a filtered result never
					// replaces the unfiltered one that emx replays.
					if (ToInt(GetJsonValue(data, GetString(409892))) == 0
						&& ToInt(GetJsonValue(data, GetString(410204))) == 0
						&& ToLong(GetJsonValue(data, GetString(409928))) == 0L)
					{
						emv.KcWJsQfAC66 = new JObject();
						emv.KcWJsQfAC66 = token;
					}
					// The script is built from five parts: a prefix, the token serialized on one
					// line with the shared DateTimeConverter, a separator, the request's value
					// under another key, and a suffix. string.Concat turns each part into text
					// with ToString.
					ExecuteJavaScript(GetFrame(GetBrowser(GetChromium(emv.X3OJsK8Xiux)), GetString(18808)), ConcatAll(new object[]
					{
						GetString(410236),
						SerializeJson(token, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }),
						GetString(391870),
						GetJsonValue(data, GetString(410010)),
						GetString(8204)
					}));
				}
				catch (Exception ex)
				{
					Log(Concat(GetString(149516), ex.ToString()));
				}
			}

			/// <summary>
			/// Sends the cached token to the page with the same five-part script as emw. It reads
			/// KcWJsQfAC66 when it runs, so a clear made before then would serialize it as null.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void emx()
			{
				ExecuteJavaScript(GetFrame(GetBrowser(GetChromium(emv.X3OJsK8Xiux)), GetString(18808)), ConcatAll(new object[]
				{
					GetString(410236),
					SerializeJson(emv.KcWJsQfAC66, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }),
					GetString(391870),
					GetJsonValue(data, GetString(410010)),
					GetString(8204)
				}));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void EnsureRuntimeInitialized()
			{
				f51TEHmdq7IybraixWM.rp7A0Mm4cPcI1dQTUpQ.SSvpdFSzHq3XJ();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetChromium(object a)
			{
				return ((WinFormium)a).Chromium;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetBrowser(object a)
			{
				return ((BrowserCore)a).Browser;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetString(int a)
			{
				return pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetFrame(object a, object b)
			{
				// CfxBrowser.GetFrame looks up the frame by name.
				return ((CfxBrowser)a).GetFrame((string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ExecuteJavaScript(object a, object b)
			{
				((CfxFrame)a).ExecuteJavaScript((string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonValue(object a, object b)
			{
				return ((JObject)a)[(string)b];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ToBool(object a)
			{
				return CheckData.Check_Bool(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int ToInt(object a)
			{
				return CheckData.Check_Int(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static long ToLong(object a)
			{
				return CheckData.Check_Long(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object BeginInvokeOn(object a, object b)
			{
				return ((Control)a).BeginInvoke((Delegate)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareStrings(object a, object b)
			{
				return string.Compare((string)a, (string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object DeserializeJson(object a)
			{
				return JsonConvert.DeserializeObject((string)a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool TextEquals(object a, object b)
			{
				// Ordinal string equality, so case matters and culture does not.
				return (string)a == (string)b;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ResetWeiboAccessToken()
			{
				return SettingCacheManager.ResetWeiboAccessToken();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ToText(object a)
			{
				return CheckData.Check_String(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsHandleCreated(object a)
			{
				return ((Control)a).IsHandleCreated;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsDisposed(object a)
			{
				return ((Control)a).IsDisposed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object SerializeJson(object a, Formatting b, object c)
			{
				return JsonConvert.SerializeObject(a, b, (JsonConverter[])c);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatAll(object a)
			{
				// string.Concat over an object array treats null elements as empty text.
				return string.Concat((object[])a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object Concat(object a, object b)
			{
				return string.Concat((string)a, (string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void Log(object a)
			{
				LogHelper.Log((string)a);
			}
		}

		private sealed partial class ajp
		{
			/// <summary>
			/// Request payload, as in ajo.
			/// </summary>
			public JObject data;

			/// <summary>
			/// Owning instance, as in ajo.
			/// </summary>
			public LA7bAumYIfvGmTXSet1 emy;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ajp()
			{
				// Runs a static set-up routine before passing this instance on, in the same order
				// as ajo's constructor.
				XepqUZGHPKdUN8utEFHn();
				VJJ0pkGH9yeqIkCy8OpG(this);
			}
		}
	}
}
