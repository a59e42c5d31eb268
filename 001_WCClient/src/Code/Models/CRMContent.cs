/*
 * Groups the customer list and the customer tag list for customer-related data.
 */
using System.Collections.Generic;


namespace WCClient.Code.Models
{
    /// <summary>
    /// 专门放客户相关信息
    /// </summary>
    public class CRMContent
    {
        public List<CustomItem> CustomList;

        public List<CustomTagItem> CustomTagList;

        /// <summary>
        /// Both lists start empty rather than null, so callers can add straight away.
        /// </summary>
        public CRMContent()
        {
            CustomList = new List<CustomItem>();
            CustomTagList = new List<CustomTagItem>();
        }



    }


}
