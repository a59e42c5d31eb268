using System.Windows.Forms;
using Net.HtmlUI;
using Formium = Net.HtmlUI.Formium;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using ThoughtWorks.QRCode.Codec;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using System.Web;
using Microsoft.Win32;
using WCClient.Resources;
using System.Data.SQLite;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Net.NetworkInformation;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;
using System.Management;
using WCClient.Controls;
using NPOI.SS.Util;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
    }

}
