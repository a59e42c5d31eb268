/*
 * Handles two Chromium browser events for the settings form. Before a resource loads, the
 * requested url is checked against several string keys, and for either of two keys a WebResource
 * built from a local path is stored in the browser's WebResources under that url. Before a popup
 * opens, the event is updated and its target value may be passed on. Both handlers catch every
 * exception and pass its text to bO6WmplUp3OCZju38RT.
 */
using System;
using System.Runtime.CompilerServices;
using Chromium.WebBrowser;
using Chromium.Event;

namespace WCClient.Forms
{
  public partial class frmSetting : Net.HtmlUI.WinFormium
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
    {
      try
      {
        string url = (string)vpc285lLcH13g24uoIa(jB59LelwcAtPX60FSNn(e));
        // A result above -1 marks the url as skipped; skipped urls, and urls matching either of
        // the next two keys, get no local resource.
        bool isSkipped = UieUQIlAgsd1sAl7w2l(url, N0GCI9BSFTTLQKLvKKH(39710)) > -1;
        if (!isSkipped
            && !DNVdXAlVtFinMBVy2A3(url, N0GCI9BSFTTLQKLvKKH(39738))
            && !DNVdXAlVtFinMBVy2A3(url, N0GCI9BSFTTLQKLvKKH(39784)))
        {
          if (DNVdXAlVtFinMBVy2A3(url, N0GCI9BSFTTLQKLvKKH(14316)))
          {
            // WebResources is checked before Add, so each url gets at most one entry and later
            // loads reuse it.
            if (!((BrowserCore)zaT6VDBIxrPEFDKJvu5(this)).WebResources.ContainsKey(url))
            {
              string localPath = (string)AIf3yDlnoA7Op1rYN4R(D2TW5blsAxpc8xtwMpB(), eyxwI6lmlyu2Bx8k7Za(url, N0GCI9BSFTTLQKLvKKH(14316), ""));
              // Only a path that Y9rLSTlDdqDnZDvwMYn accepts is loaded, and a null resource is
              // never stored.
              if (Y9rLSTlDdqDnZDvwMYn(localPath))
              {
                WebResource resource = (WebResource)afXU7dlExhlAyMhy92o(zaT6VDBIxrPEFDKJvu5(this), AIf3yDlnoA7Op1rYN4R(D2TW5blsAxpc8xtwMpB(), localPath));
                if (resource != null)
                {
                  ((BrowserCore)zaT6VDBIxrPEFDKJvu5(this)).WebResources.Add(url, resource);
                }
              }
            }
          }
          else if (DNVdXAlVtFinMBVy2A3(url, N0GCI9BSFTTLQKLvKKH(14250)))
          {
            if (!((BrowserCore)zaT6VDBIxrPEFDKJvu5(this)).WebResources.ContainsKey(url))
            {
              // This repeats the steps of the first branch, but the path is built on
              // RxOhQDlPTAElSAMFlQ5() instead of D2TW5blsAxpc8xtwMpB().
              string localPath = (string)AIf3yDlnoA7Op1rYN4R(RxOhQDlPTAElSAMFlQ5(), eyxwI6lmlyu2Bx8k7Za(url, N0GCI9BSFTTLQKLvKKH(14250), ""));
              if (Y9rLSTlDdqDnZDvwMYn(localPath))
              {
                WebResource resource = (WebResource)afXU7dlExhlAyMhy92o(zaT6VDBIxrPEFDKJvu5(this), AIf3yDlnoA7Op1rYN4R(RxOhQDlPTAElSAMFlQ5(), localPath));
                if (resource != null)
                {
                  ((BrowserCore)zaT6VDBIxrPEFDKJvu5(this)).WebResources.Add(url, resource);
                }
              }
            }
          }
        }
        // This runs for every url that reaches it without an exception, whether it was skipped,
        // stored or left alone.
        QNh1CSl8VP8qTq08FYM(o5KalRlOIWnnwlD8MLy(e), true);
      }
      catch (Exception ex)
      {
        // Errors are reported here and not thrown back into the browser event.
        bO6WmplUp3OCZju38RT(jxoh6NBB9HgAddmR3f9(N0GCI9BSFTTLQKLvKKH(10854), ex.ToString()));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
    {
      try
      {
        // This runs first, so it applies even when no target is passed on.
        Vg4pQMlx1yfhYnSkiDP(e, true);
        // The target is passed on only when t5NswGl0DHaQIZ0G9xa returns false for it.
        bool hasTarget = !t5NswGl0DHaQIZ0G9xa(VhAUxUlqNnt52jkbNig(e));
        if (hasTarget)
        {
          hpDSwalj4wX603aGpTW(VhAUxUlqNnt52jkbNig(e));
        }
      }
      catch (Exception ex)
      {
        bO6WmplUp3OCZju38RT(jxoh6NBB9HgAddmR3f9(N0GCI9BSFTTLQKLvKKH(39832), ex.ToString()));
      }
    }
  }
}
