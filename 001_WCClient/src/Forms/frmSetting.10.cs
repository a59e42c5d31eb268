/*
 * Serves some browser requests from local files and keeps links that open a new window out of the
 * embedded browser. OnBeforeResourceLoad matches the URL against marker strings from
 * GSjIZVQp49m7XK1WDMZ, strips the marker and registers the matching file in Chromium.WebResources
 * under the full URL. OnBeforePopup hands web links to the system.
 */
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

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
				bool flag = url.IndexOf(GSjIZVQp49m7XK1WDMZ(38780)) > -1;
				// URLs containing any of these three strings get no local file and just continue.
				bool skip = flag || url.Contains(GSjIZVQp49m7XK1WDMZ(38808)) || url.Contains(GSjIZVQp49m7XK1WDMZ(38854));
				if (!skip)
				{
					bool flag2 = url.Contains(GSjIZVQp49m7XK1WDMZ(13424));
					if (flag2)
					{
						// The full URL is the key, so each URL is looked up on disk and added only
						// once.
						if (!this.Chromium.WebResources.ContainsKey(url))
						{
							// The rest of the URL is read as a path under the application folder.
							string text = Path.Combine(Application.StartupPath, url.Replace(GSjIZVQp49m7XK1WDMZ(13424), ""));
							if (File.Exists(text))
							{
								WebResource webResource;
								webResource = this.Chromium.GetLocalFile(text);
								if (webResource != null)
								{
									this.Chromium.WebResources.Add(url, webResource);
								}
							}
						}
					}
					else if (url.Contains(GSjIZVQp49m7XK1WDMZ(13358)))
					{
						if (!this.Chromium.WebResources.ContainsKey(url))
						{
							// The second marker maps the URL into the temp folder instead.
							string text2 = Path.Combine(Path.GetTempPath(), url.Replace(GSjIZVQp49m7XK1WDMZ(13358), ""));
							if (File.Exists(text2))
							{
								WebResource webResource2;
								webResource2 = this.Chromium.GetLocalFile(text2);
								if (webResource2 != null)
								{
									this.Chromium.WebResources.Add(url, webResource2);
								}
							}
						}
					}
				}
				// Continues the request in every case, whether or not a file was registered.
				e.Callback.Continue(true);
			}
			catch (Exception ex)
			{
				Console.WriteLine(GSjIZVQp49m7XK1WDMZ(19482) + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
		{
			try
			{
				// Cancels the popup inside the browser, so only absolute http or https targets
				// open, through the system's default handler.
				e.SetReturnValue(true);
				bool flag = !string.IsNullOrEmpty(e.TargetUrl);
				Uri uri;
				if (flag && Uri.TryCreate(e.TargetUrl, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
				{
					Process.Start(e.TargetUrl);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(GSjIZVQp49m7XK1WDMZ(38902) + ex.ToString());
			}
		}
	}
}
