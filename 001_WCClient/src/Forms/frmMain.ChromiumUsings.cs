using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using System.Collections.Concurrent;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Common;
using System.Security.Cryptography;
using WCClient.Code.Models;
using WCClient.Forms;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {

    }
}
