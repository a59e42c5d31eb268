using System.CodeDom;
using System.Drawing.Drawing2D;
using System.IO.Compression;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Concurrent;
using System.Security.Policy;
using System.Security.Principal;
using System.Management;
using Chromium.WebBrowser;
using Chromium.Remote;
using Net.HtmlUI;
using Newtonsoft.Json;
using Chromium.Remote.Event;
using Chromium;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {


    }
}
