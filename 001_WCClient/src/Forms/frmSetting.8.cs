/*
 * Serves the embedded browser's local scripts and stylesheets and keeps popups out of it. Before
 * each request, OnBeforeResourceLoad registers a matching file from ScriptDirectory or
 * StyleDirectory in the shared WebResources map, keyed by the requested URL, and then lets the
 * request continue. OnBeforePopup cancels the popup and hands http and https targets to the
 * operating system instead.
 */
using ChromeUIs;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using DotNet3fix;
using Microsoft.JScript;
using Net.HtmlUI;
using VALSANOR.Util;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;
using ThoughtWorks.QRCode.Codec;
using WCClient;
using WCClient.app;
using WCClient.app.model;
using WCClient.Class;
using WCClient.Forms;
using WCClient.Models;
using WCClient.SQLite;
using WCClient.task;
using WCClient.Threads;
using WCClient.UI;
using WCClient.Util;
using WCClient.Utils;
using 客户端安装脚本;
using 客户端安装脚本.Util;
using 上古神器.util;
using 起点雷达接口;
using 起点雷达接口.起点雷达User;

namespace WCClient.Forms
{
		public partial class frmSetting : WinFormium
		{
				[MethodImpl(MethodImplOptions.NoInlining)]
				private void OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
				{
						try
						{
								string url = e.Request.Url;
								// URLs carrying this marker and any .png or .jpg request are never
								// added to WebResources and just continue.
								bool passThrough = url.IndexOf("?t=1000*666") > -1 || url.Contains(".png") || url.Contains(".jpg");
								if (!passThrough)
								{
										if (url.Contains(".js"))
										{
												if (!base.WebResources.ContainsKey(url))
												{
														// The file name is the URL with every ".js" removed,
														// so "app.js" is looked up as "app" under
														// ScriptDirectory.
														string path = Path.Combine(ScriptDirectory, url.Replace(".js", ""));
														if (File.Exists(path))
														{
																WebResource resource = GetWebResource(Path.Combine(ScriptDirectory, path));
																if (resource != null)
																{
																		// The ContainsKey check keeps a URL from being
																		// registered twice, so a repeated request does not
																		// make Add throw.
																		base.WebResources.Add(url, resource);
																}
														}
												}
										}
										else if (url.Contains(".css"))
										{
												if (!base.WebResources.ContainsKey(url))
												{
														string path = Path.Combine(StyleDirectory, url.Replace(".css", ""));
														if (File.Exists(path))
														{
																WebResource resource = GetWebResource(Path.Combine(StyleDirectory, path));
																if (resource != null)
																{
																		base.WebResources.Add(url, resource);
																}
														}
												}
										}
								}
								// Runs whether or not a resource was registered; an exception
								// thrown earlier skips it and is only logged.
								e.Callback.Continue(true);
						}
						catch (Exception ex)
						{
								LogDat("OnResourceLoad:" + ex.ToString());
						}
				}

				[MethodImpl(MethodImplOptions.NoInlining)]
				private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
				{
						try
						{
								// Returning true tells the browser to cancel its own popup window.
								e.SetReturnValue(true);
								Uri target;
								// Only absolute http or https URLs are opened, so other schemes
								// and relative targets are dropped.
								if (!string.IsNullOrEmpty(e.TargetUrl)
										&& Uri.TryCreate(e.TargetUrl, UriKind.Absolute, out target)
										&& (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
								{
										Process.Start(target.AbsoluteUri);
								}
						}
						catch (Exception ex)
						{
								LogDat("弹出异常:" + ex.ToString());
						}
				}
		}
}
