/*
 * Handles the main form's embedded browser events and its choice of login dialog. Popup requests
 * for web URLs are handed to a separate call. Resource requests whose URLs match one of several
 * looked-up markers are mapped to a local file or a fallback resource, and some matches also start
 * a queued action. The form's `WebResources` map, keyed by full request URL, is shared across all
 * these requests, so each URL is resolved once. After a load ends, a JSON payload is built and
 * passed on together with this form.
 */
namespace WCClient.Forms {
  using System;
  using System.Drawing.Imaging;
  using System.Web;
  using System.Windows.Forms;
  using Chromium;
  using Chromium.Event;
  using Chromium.WebBrowser;
  using Net.HtmlUI;
  using Newtonsoft.Json.Linq;
  using WCClient.Code;
  using WCClient.Resources;
  public partial class frmMain : Net.HtmlUI.Formium {
    /// <summary>
    /// Only setting true triggers the two follow-up calls, and it does so again on every later true
    /// assignment. Setting false just stores the flag.
    /// </summary>
    private bool IsLoaded { get { return hbtZgYDXJ8; } set { hbtZgYDXJ8 = value; if (hbtZgYDXJ8) { HR5AVNJDybSkv7ci3hi(Lj1ZVPhoKI, null); B9KsJGYZtk(); } } }
    /// <summary>
    /// Resolves both sides to full paths and checks for a prefix match, ignoring case. With folder
    /// `C:\data`, the path `C:\data\..\x` resolves to `C:\x` and fails. Adding the separator stops
    /// `C:\database` from matching. A null, empty or non-string folder means the current directory.
    /// </summary>
    private static bool IsWithinFolder(object folder, string path) {
      string dir = folder as string;
      string root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
      if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
        root += System.IO.Path.DirectorySeparatorChar;
      return System.IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// True only for absolute http, https or mailto URLs. A non-string argument becomes null and
    /// fails `TryCreate`.
    /// </summary>
    private static bool IsWebSchemeUrl(object url) {
      Uri uri;
      return Uri.TryCreate(url as string, UriKind.Absolute, out uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeMailto);
    }
    private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e) {
      try {
        Q0mBhvJSDCMuYkjZZlY(e, true);
        // The URL is passed on only if it fails the `GoEGOnJZfAs2BeLnCid` check and has a web
        // scheme. Any other target goes no further than the first call.
        if (!GoEGOnJZfAs2BeLnCid(FjinYYJHPybxFyYEoOo(e)) && IsWebSchemeUrl(FjinYYJHPybxFyYEoOo(e)))
          Rq18QVJdnuXaPk6Y9Mn(FjinYYJHPybxFyYEoOo(e));
      } catch (Exception ex) {
        VMcXfiJNRjIHeNrsVKG(Tp2fvGJCnDJ5DDnKEXd(d778ouJfwF9EejPQe6L(19036), ex.ToString()));
      }
    }
    /// <summary>
    /// Each branch registers a resource under the untrimmed request URL only if that URL is not yet
    /// in the map. Any exception is logged, and no entry is added for that URL.
    /// </summary>
    private void OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e) {
      try {
        string url = (string)VS0oZTJ37A6iXmbCgpM(Yh1tERJ7CiSup95CDfa(e));
        var resources = ((BrowserCore)vkM3YtJa3lVI6tsRVQK(this)).WebResources;
        if (PPC87aJ5LjqwaI10TxN(url, d778ouJfwF9EejPQe6L(19116))) {
          if (!resources.ContainsKey(url)) {
            string path = (string)x09wXWJKQr6iqt5Jymv(url, d778ouJfwF9EejPQe6L(19116), "");
            string file = (string)kNJ036JbARTofonqn93(Fbp1JlJ4jeXpWfFOEmb(), path);
            // A file outside the folder is treated like a missing one and gets the fallback
            // resource.
            WebResource resource = IsWithinFolder(Fbp1JlJ4jeXpWfFOEmb(), file) ? (WebResource)T3x9USJmx46ia3mtfuI(vkM3YtJa3lVI6tsRVQK(this), file) : null;
            if (resource == null)
              resource = (WebResource)xGSBcGJjj6qpOom4Rsr(vkM3YtJa3lVI6tsRVQK(this), OGmiCaJUaAyb5bk0m6L(), d778ouJfwF9EejPQe6L(19194));
            resources.Add(url, resource);
          }
        } else if (PPC87aJ5LjqwaI10TxN(url, d778ouJfwF9EejPQe6L(19206))) {
          be download = new be();
          download.bzc = this;
          download.url = url;
          // A non-negative position from the helper means the URL is cut at that point before its
          // path is parsed.
          if (o7cKhKJxi7N7QAqMW8B(download.url, d778ouJfwF9EejPQe6L(19278)) > -1)
            download.url = (string)xp9RItJ0RE1y600Xpad(download.url, 0, o7cKhKJxi7N7QAqMW8B(download.url, d778ouJfwF9EejPQe6L(19278)));
          if (!resources.ContainsKey(url)) {
            bc message = new bc();
            message.byy = download;
            string path = (string)x09wXWJKQr6iqt5Jymv(message.byy.url, d778ouJfwF9EejPQe6L(19206), "");
            // The path needs at least three `/`-separated segments. For example, `a/b/c` gives
            // `uin` a, `msgid` b and `extension` c. Fewer segments throw, and the catch below logs
            // the error.
            string[] parts = (string[])OR69ZMJp1QEyYCr62Ir(path, new char[] { '/' });
            message.uin = parts[0];
            message.msgid = parts[1];
            message.extension = parts[2];
            string file = (string)kNJ036JbARTofonqn93(BP5YHQJuE8WKZPTOcA1(), Do1aeTJQcpo9QumHKT5(message.msgid, d778ouJfwF9EejPQe6L(19284), message.extension));
            bool within = IsWithinFolder(BP5YHQJuE8WKZPTOcA1(), file);
            WebResource resource = within ? (WebResource)T3x9USJmx46ia3mtfuI(vkM3YtJa3lVI6tsRVQK(this), file) : null;
            if (resource == null) {
              resource = (WebResource)xGSBcGJjj6qpOom4Rsr(vkM3YtJa3lVI6tsRVQK(this), Gvdu1rJIEWZtw4IJarT(), d778ouJfwF9EejPQe6L(19194));
              // The queued action runs only when the file path lies inside the folder but no file
              // resource was produced.
              if (within)
                ieHtc9JAsJtHLEYdMG1(new Action(message.byz), null, null);
            }
            resources.Add(url, resource);
          }
        } else if (PPC87aJ5LjqwaI10TxN(url, d778ouJfwF9EejPQe6L(19290))) {
          bh request = new bh();
          request.bzh = this;
          request.url = url;
          if (o7cKhKJxi7N7QAqMW8B(request.url, d778ouJfwF9EejPQe6L(19278)) > -1)
            request.url = (string)xp9RItJ0RE1y600Xpad(request.url, 0, o7cKhKJxi7N7QAqMW8B(request.url, d778ouJfwF9EejPQe6L(19278)));
          if (!resources.ContainsKey(url)) {
            bf avatar = new bf();
            avatar.bzd = request;
            string path = (string)x09wXWJKQr6iqt5Jymv(avatar.bzd.url, d778ouJfwF9EejPQe6L(19290), "");
            string[] parts = (string[])OR69ZMJp1QEyYCr62Ir(path, new char[] { '/' });
            avatar.uin = parts[0];
            avatar.username = parts[1];
            // This branch always registers the fallback and queues the action, without checking
            // for a local file.
            WebResource resource = (WebResource)xGSBcGJjj6qpOom4Rsr(vkM3YtJa3lVI6tsRVQK(this), HV8Gr6JnS6cludPvE7q(), d778ouJfwF9EejPQe6L(19194));
            ieHtc9JAsJtHLEYdMG1(new Action(avatar.bze), null, null);
            resources.Add(url, resource);
          }
        } else if (PPC87aJ5LjqwaI10TxN(url, d778ouJfwF9EejPQe6L(19378))) {
          bk request = new bk();
          request.bzm = this;
          request.url = url;
          if (o7cKhKJxi7N7QAqMW8B(request.url, d778ouJfwF9EejPQe6L(19278)) > -1)
            request.url = (string)xp9RItJ0RE1y600Xpad(request.url, 0, o7cKhKJxi7N7QAqMW8B(request.url, d778ouJfwF9EejPQe6L(19278)));
          if (!resources.ContainsKey(url)) {
            bi avatar = new bi();
            avatar.bzi = request;
            string path = (string)x09wXWJKQr6iqt5Jymv(avatar.bzi.url, d778ouJfwF9EejPQe6L(19378), "");
            string[] parts = (string[])OR69ZMJp1QEyYCr62Ir(path, new char[] { '/' });
            avatar.uin = parts[0];
            avatar.username = parts[1];
            // This mirrors the previous branch under a different marker, so changes usually belong
            // in both.
            WebResource resource = (WebResource)xGSBcGJjj6qpOom4Rsr(vkM3YtJa3lVI6tsRVQK(this), HV8Gr6JnS6cludPvE7q(), d778ouJfwF9EejPQe6L(19194));
            ieHtc9JAsJtHLEYdMG1(new Action(avatar.bzj), null, null);
            resources.Add(url, resource);
          }
        } else if (PPC87aJ5LjqwaI10TxN(url, d778ouJfwF9EejPQe6L(13358))) {
          if (!resources.ContainsKey(url)) {
            string path = (string)kNJ036JbARTofonqn93(g8qgwHJvf24cGlomAmH(), x09wXWJKQr6iqt5Jymv(url, d778ouJfwF9EejPQe6L(13358), ""));
            // An entry is added only if the path stays inside the folder and passes the
            // `WUtG4LJwesXcuR7h6mW` check. Otherwise the request continues with nothing
            // registered.
            if (IsWithinFolder(g8qgwHJvf24cGlomAmH(), path) && WUtG4LJwesXcuR7h6mW(path)) {
              WebResource resource = (WebResource)T3x9USJmx46ia3mtfuI(vkM3YtJa3lVI6tsRVQK(this), kNJ036JbARTofonqn93(g8qgwHJvf24cGlomAmH(), path));
              if (resource != null)
                resources.Add(url, resource);
            }
          }
        } else if (PPC87aJ5LjqwaI10TxN(url, d778ouJfwF9EejPQe6L(13424))) {
          if (!resources.ContainsKey(url)) {
            string path = (string)kNJ036JbARTofonqn93(oKUjiHJcQsMFgpqeWXG(), x09wXWJKQr6iqt5Jymv(url, d778ouJfwF9EejPQe6L(13424), ""));
            if (IsWithinFolder(oKUjiHJcQsMFgpqeWXG(), path) && WUtG4LJwesXcuR7h6mW(path)) {
              WebResource resource = (WebResource)T3x9USJmx46ia3mtfuI(vkM3YtJa3lVI6tsRVQK(this), kNJ036JbARTofonqn93(oKUjiHJcQsMFgpqeWXG(), path));
              if (resource != null)
                resources.Add(url, resource);
            }
          }
        }
      } catch (Exception ex) {
        VMcXfiJNRjIHeNrsVKG(Tp2fvGJCnDJ5DDnKEXd(d778ouJfwF9EejPQe6L(19482), ex.ToString()));
      }
      // This runs after the `try`/`catch` block, so it executes whether or not mapping succeeded.
      DLZn3PJO26sgfydVw1r(W61d7GJ6lep5MlITAdZ(e), true);
    }
    private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e) {
      JObject data = default(JObject);
      try {
        // The payload is built only when the check on the event's value passes. Otherwise nothing
        // is sent.
        if (TephnMJXORg8OlI4dJk(CIoDfVJ2QLdV0fTqorb(e))) {
          data = new JObject();
          tk4rWkJBITM3Wh7Kmvr(data, d778ouJfwF9EejPQe6L(19574), mP7yLYJFEWdHyM6B21S(gVWeuEJMKcFh2xTQlB5(hWgivRJkBunbIyyrVvD())));
          // The JSON is serialized without indentation and placed between two looked-up strings
          // before being passed on with this form.
          RyERKXReQ6mDdKB0I3t(this, Do1aeTJQcpo9QumHKT5(d778ouJfwF9EejPQe6L(19604), hBJYBfJzxV850pfa17D(data, Newtonsoft.Json.Formatting.None), d778ouJfwF9EejPQe6L(19656)));
        }
      } catch (Exception ex) {
        VMcXfiJNRjIHeNrsVKG(Tp2fvGJCnDJ5DDnKEXd(d778ouJfwF9EejPQe6L(19662), ex.ToString()));
      }
    }
    /// <summary>
    /// Stored credentials need both string values to fail the `GoEGOnJZfAs2BeLnCid` check and a
    /// non-zero `Auth_Aid`. If any part fails, the login form is used instead of the OAuth form.
    /// The method returns true only when the chosen form's result is `OK`.
    /// </summary>
    private bool CheckLogin() {
      bool hasAuth = !GoEGOnJZfAs2BeLnCid(Config.Auth_Did)
        && !GoEGOnJZfAs2BeLnCid(Config.Auth_Code)
        && Config.Auth_Aid != 0L;
      bool result;
      if (hasAuth) {
        frmOAuth oauthForm = new frmOAuth();
        result = (YAxKvURhQe6JJ5TWTg9(oauthForm, this) == DialogResult.OK);
      } else {
        frmLogin loginForm = new frmLogin();
        result = (a2t5gMRtYbTlURIqUIF(loginForm, this) == DialogResult.OK);
      }
      return result;
    }
  }
}
