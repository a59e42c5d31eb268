/*
 * Sends data from the form to a named frame of the embedded browser by serializing it to JSON and
 * running it there as the argument of a JavaScript call.
 */
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        void ExecuteData(object jdata)
        {
            var frame = this.Chromium.Browser.GetFrame("f91e04fa801b20b2033caf19870");
            // Formatting.None keeps the JSON on one line, embedded as the call's single argument.
            frame.ExecuteJavaScript(string.Concat("JS_FUNCTION_PLACEHOLDER( ", JsonConvert.SerializeObject(jdata, Formatting.None), " );"));
        }
    }
}
