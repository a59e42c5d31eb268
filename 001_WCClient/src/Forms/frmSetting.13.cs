/*
 * Handles two browser events for the settings form. Before a resource loads, URLs containing one
 * of two markers are mapped to files under a local directory and cached by URL in the browser
 * core's WebResources, and then the request continues. Popups are suppressed, and their target URL
 * is passed to OpenUrl.
 */
using System;
using System.IO;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;

namespace WCClient.Forms
{
	public partial class frmSetting : WinFormium
	{
		private void OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
		{
			try
			{
				string url = e.Request.Url;
				// URLs matching any of these three strings skip the local-file lookup but still
				// reach Continue.
				bool passThrough = url.IndexOf(GetString(38548)) > -1
					|| url.Contains(GetString(38576))
					|| url.Contains(GetString(38622));

				if (!passThrough)
				{
					BrowserCore core = GetBrowserCore();
					if (url.Contains(GetString(13424)))
					{
						// Only the first request for a URL reads the file; later requests find the
						// cached entry under the full URL.
						if (!core.WebResources.ContainsKey(url))
						{
							// Stripping the marker leaves the rest of the URL as a path under the
							// resource directory; if no file exists there, nothing is cached.
							string path = Path.Combine(GetResourceDirectory(), url.Replace(GetString(13424), ""));
							if (File.Exists(path))
							{
								WebResource resource = LoadWebResource(core, Path.Combine(GetResourceDirectory(), path));
								if (resource != null)
								{
									core.WebResources.Add(url, resource);
								}
							}
						}
					}
					else if (url.Contains(GetString(13358)))
					{
						if (!core.WebResources.ContainsKey(url))
						{
							// The same lookup as above, using the second marker and the alternate
							// directory.
							string path = Path.Combine(GetAlternateResourceDirectory(), url.Replace(GetString(13358), ""));
							if (File.Exists(path))
							{
								WebResource resource = LoadWebResource(core, Path.Combine(GetAlternateResourceDirectory(), path));
								if (resource != null)
								{
									core.WebResources.Add(url, resource);
								}
							}
						}
					}
				}

				// Runs for passed-through, cached and unmatched URLs alike.
				e.Callback.Continue(true);
			}
			catch (Exception ex)
			{
				Console.WriteLine(GetString(19332) + ex);
			}
		}

		private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
		{
			try
			{
				// Returning true stops the browser from creating its own popup window.
				e.SetReturnValue(true);
				if (!string.IsNullOrEmpty(e.TargetUrl))
				{
					OpenUrl(e.TargetUrl);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(GetString(38670) + ex);
			}
		}
	}
}
