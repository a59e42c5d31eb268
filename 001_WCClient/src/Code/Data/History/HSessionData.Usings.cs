using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SQLite;

namespace WCClient.Code.Data.History
{
    public partial class HSessionData : BaseData
    {
    }
}
