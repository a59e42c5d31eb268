using System.Data;
using WCClient.Code.Models;

namespace WCClient.Code.DS
{
    /// <summary>Customers looked up by the chat windows.</summary>
    public class DSCRMCache : DataSet
    {
        public CRMDataTable CRM { get; private set; }

        public DSCRMCache() : base("DSCRMCache")
        {
            Tables.Add(CRM = new CRMDataTable());
        }

        public class CRMDataTable : CacheTable
        {
            public CRMDataTable() : base("CRM", "customid", typeof(CustomItem)) { }
            public DataRow FindBycustomid(string customid) { return FindByKey(customid); }
        }
    }
}
