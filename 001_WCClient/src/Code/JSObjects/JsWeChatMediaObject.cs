/*
 * Holds part of a Chromium JSObject subclass's state: two JSON arrays and a pending flag.
 */
using Newtonsoft.Json.Linq;

using System.Security.Cryptography;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : Chromium.WebBrowser.JSObject
    {

        /// <summary>
        /// Starts null rather than empty, so any reader must check for null before use.
        /// </summary>
        private JArray mediaItems = null;
        private JArray mediaUrls = null;
        private bool isPending = false;
        
    }
}
