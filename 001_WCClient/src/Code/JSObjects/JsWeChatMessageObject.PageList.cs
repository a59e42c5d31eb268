/*
 * Loads chat-message data over HTTP and pushes the results into the embedded Chromium page by
 * running JavaScript. PageListLoader reads paging fields from its data object, sends the request
 * through the owner's settingForm, parses the reply and fills a PageRenderer. PageRenderer then
 * runs on the form's thread through BeginInvoke and writes either a page object or a failure
 * script into the browser. ChatContext2 follows the same request, parse and BeginInvoke sequence
 * with a single parameter, and hands its outcome to MessageResult. InteropHelpers holds thin
 * wrappers that cast object arguments to the browser, frame and JSON types before calling them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;

using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
	/// <summary>
	/// Description of JsWeChatMessageObject.
	/// </summary>
	public partial class JsWeChatMessageObject : JSObject
	{
		private sealed partial class InteropHelpers
		{
			/// <summary>
			/// Each helper casts its object arguments to the expected types, so a wrong argument
			/// type throws InvalidCastException.
			/// </summary>
			internal static object GetChromiumFromWinFormium(object winFormium)
			{
				return ((WinFormium)winFormium).Chromium;
			}
			
			internal static object GetCfxBrowserFromCore(object browserCore)
			{
				return ((BrowserCore)browserCore).Browser;
			}
			
			internal static object GetNamedFrame(object browser, object frameName)
			{
				return ((CfxBrowser)browser).GetFrame((string)frameName);
			}
			
			internal static object SerializeToJson(object value, Formatting formatting, object converters)
			{
				return JsonConvert.SerializeObject(value, formatting, (JsonConverter[])converters);
			}
			
			internal static object ConcatThreeStrings(object first, object second, object third)
			{
				return string.Concat((string)first, (string)second, (string)third);
			}
			
			internal static void ExecuteFrameScript(object frame, object script)
			{
				((CfxFrame)frame).ExecuteJavaScript((string)script);
			}
			
			internal static object GetSharedContext()
			{
				return AppSession.AppDataProvider.MEfvWk1I7m();
			}
			
			internal static bool ExecuteBrowserScript(object browserCore, object script)
			{
				return ((BrowserCore)browserCore).ExecuteJavascript((string)script);
			}
		}
		
		/// <summary>
		/// Data and Owner must both be set before LoadPages runs, because the method reads both
		/// without null checks.
		/// </summary>
		private sealed class PageListLoader
		{
			public JObject data;
			public JsWeChatMessageObject Owner;
			
			/// <summary>
			/// 自动查聊天信息
			/// </summary>
			internal void LoadPages()
			{
				try
				{
					PageRenderer renderer=new PageRenderer();
					renderer.Parent=this;
					
					renderer.currPage=CheckData.Check_Int(data["currPage"]);
					renderer.pageSize=CheckData.Check_Int(data["pageSize"]);
					
					string user=CheckData.Check_String(data["user"]);
					
					Dictionary<string,string> param=new Dictionary<string,string>();
					// The request sends the parsed integers converted back to strings rather than
					// the raw tokens.
					param["currPage"]=CheckData.Check_String(renderer.currPage);
					param["pageSize"]=CheckData.Check_String(renderer.pageSize);
					param["user"]=user;
					
					string result=Owner.settingForm.ClientHttpRequest(StringTable.ResourceLookup.GDW0hjWIw4Y(422210),
						StringTable.ResourceLookup.GDW0hjWIw4Y(126312),param);
					
					renderer.success=false;
					renderer.jData=null;
					
					// A reply equal to this lookup string skips parsing, which leaves success
					// false and jData null.
					if(string.Compare(StringTable.ResourceLookup.GDW0hjWIw4Y(25788),result)!=0)
					{
						// The "as" cast yields null for a reply that is not a JSON object, so the
						// index on the next line throws and the catch below logs it.
						renderer.jData=JsonConvert.DeserializeObject(result) as JObject;
						
						// Success is set only when this flag converts to false.
						if(CheckData.Check_Bool(renderer.jData[StringTable.ResourceLookup.GDW0hjWIw4Y(25814)])==false)
						{
							renderer.success=true;
						}
					}
					
					// BeginInvoke needs a live window handle, so a form without a handle or
					// already disposed drops the result without touching the browser.
					if(Owner.settingForm.IsHandleCreated==false)
					{
						return;
					}
					if(Owner.settingForm.IsDisposed==true)
					{
						return;
					}
					
					Owner.settingForm.BeginInvoke(new Action(renderer.SendPageToBrowser));
				}
				catch(Exception ex)
				{
					LogHelper.Log("getMessageList:"+ex.ToString());
				}
			}
		}
		
		private sealed class PageRenderer
		{
			public bool success;
			public JObject jData;
			public int currPage;
			public int pageSize;
			public PageListLoader Parent;
			
			/// <summary>
			/// This runs through the form's BeginInvoke, so the browser calls happen on the thread
			/// that owns the form.
			/// </summary>
			internal void SendPageToBrowser()
			{
				if(success==true)
				{
					JObject page=new JObject();
					
					// A missing list is sent as an explicit null, so the page object always
					// carries the key.
					page.Add("list",jData["list"]==null ? null : JToken.FromObject(jData["list"]));
					page.Add("currPage",currPage);
					page.Add("pageSize",pageSize);
					// The page count rounds the total up: a total of 45 with a pageSize of 10
					// gives 4.5, which becomes 5.
					page.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(13026),
						(int)Math.Ceiling(CheckData.Check_Double(jData[StringTable.ResourceLookup.GDW0hjWIw4Y(148152)])/pageSize));
					page.Add(StringTable.ResourceLookup.GDW0hjWIw4Y(13048),
						CheckData.Check_Int(jData[StringTable.ResourceLookup.GDW0hjWIw4Y(148152)]));
					
					string strCode=JsonConvert.SerializeObject(page,Formatting.None,Consts.DateTimeConverter);
					
					// The serialized page is wrapped between two lookup strings and run only in
					// the frame named MainFrame.
					Parent.Owner.settingForm.Chromium.Browser.GetFrame("MainFrame").ExecuteJavaScript(
						StringTable.ResourceLookup.GDW0hjWIw4Y(422452)+strCode+StringTable.ResourceLookup.GDW0hjWIw4Y(500));
				}
				else
				{
					// The failure path runs a script on the Chromium object itself, built around
					// the value returned by MEfvWk1I7m.
					Parent.Owner.settingForm.Chromium.ExecuteJavascript(StringTable.ResourceLookup.GDW0hjWIw4Y(40680)
						+AppSession.AppDataProvider.MEfvWk1I7m()+StringTable.ResourceLookup.GDW0hjWIw4Y(7358));
				}
			}
		}
		
		private sealed class ChatContext2
		{
			public JObject data;
			public JsWeChatMessageObject Owner;
			
			internal void PostMessageRequest()
			{
				try
				{
					MessageResult messageResult=new MessageResult();
					messageResult.Context=this;
					
					Dictionary<string,string> param=new Dictionary<string,string>();
					// The same lookup key is used to read the incoming data and to name the
					// outgoing parameter, so the value passes through unchanged.
					param[StringTable.ResourceLookup.GDW0hjWIw4Y(422312)]=
						CheckData.Check_String(data[StringTable.ResourceLookup.GDW0hjWIw4Y(422312)]);
					
					string result=Owner.settingForm.ClientHttpRequest(StringTable.ResourceLookup.GDW0hjWIw4Y(422210),
						StringTable.ResourceLookup.GDW0hjWIw4Y(126264),param);
					
					messageResult.success=false;
					JObject jData=null;
					
					if(string.Compare(StringTable.ResourceLookup.GDW0hjWIw4Y(25788),result)!=0)
					{
						jData=JsonConvert.DeserializeObject(result) as JObject;
						
						if(CheckData.Check_Bool(jData[StringTable.ResourceLookup.GDW0hjWIw4Y(25814)])==false)
						{
							messageResult.success=true;
						}
					}
					
					if(Owner.settingForm.IsHandleCreated==false)
					{
						return;
					}
					if(Owner.settingForm.IsDisposed==true)
					{
						return;
					}
					
					// MessageResult gets only the success flag, because the parsed jData stays
					// local to this method.
					Owner.settingForm.BeginInvoke(new Action(messageResult.ExecuteScript));
				}
				catch(Exception ex)
				{
					LogHelper.Log(StringTable.ResourceLookup.GDW0hjWIw4Y(126554)+ex.ToString());
				}
			}
		}
		
		private sealed partial class MessageResult
		{
			public bool success;
			public ChatContext2 Context;
		}
	}
}
