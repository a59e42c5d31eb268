using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using ChromiumFX;
using ChromiumFX.Libcef;
using UserAgentHelper = Net.HtmlUI.Formium.UserAgentHelper;
using Net.HtmlUI;
using System.Collections.Concurrent;
using System.Windows.Forms;
using WCClient.Code;
using Utilities.Common;
using WCClient.Code.Data;
using WCClient.HTML;
using ChromiumFX;
using WCClient.Code.IM;
using WCClient.Code.Common;
using System.Security.Cryptography;
using WCClient.Code.Models;
using WCClient.Code.Data.Common;
using WCClient.Code.Data.DTO;
using Utilities;
using Utilities.Http;
using WCClient.Forms;
using Utilities.EF;
using Newtonsoft.Json.Linq;
using WCClient.Code.Data.Cache;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {

    }
}
