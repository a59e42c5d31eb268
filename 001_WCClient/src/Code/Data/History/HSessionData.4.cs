using WCClient.Code.Models;
using FileDirHelper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Tools;
using System.Data.SQLite;

namespace WCClient.Code.Data.History
{
    public partial class HSessionData : BaseData
    {
    }
}
