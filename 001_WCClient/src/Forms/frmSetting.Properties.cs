/*
 * Public methods that return fixed answers: customer support true, upgrade 1, and video-area
 * sending true.
 */
using System.Web;
using System.Web.Configuration;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Resources;
using System.Drawing.Imaging;
using System.Timers;
using ThoughtWorks.QRCode.Codec;
using System.Windows.Forms;
using System.Security.Cryptography;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;

namespace WCClient.Forms
{
    partial class frmSetting
    {
        #region Custom Code

        public bool SupportCustomer()
        {
            return true;
        }

        public int SupportUpgrade()
        {
            return 1;
        }

        /// <summary>
        /// The data argument is not read, and every call reports true.
        /// </summary>
        public bool SendVideoArea(string data)
        {
            return true;
        }

        #endregion
    }
}
