using System.Collections.Generic;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class CRMData
    {
        /// <summary>Stores downloaded customers (the two-list form reads no tags either).</summary>
        public bool UpdateLocalData(List<CustomItem> items)
        {
            return UpdateLocalData(null, items);
        }
    }
}
