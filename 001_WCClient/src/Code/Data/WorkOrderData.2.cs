/*
 * Holds work orders in WorkOrderItems. The list is filled from the server by a signed
 * SyncWorkOrder request and kept unique by RecordID. InitWorkOrderItems replaces the list and then
 * passes each deserialized item through AddWorkOrderItem. Lookups return the first match or null,
 * and Dispose clears and nulls the list, after which adds return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class WorkOrderData
    {
        public List<WorkOrderItem> WorkOrderItems = null;

        public int InitWorkOrderItems()
        {
            // Return values: int.MaxValue for an empty reply, 0 when every RecordID was already
            // present, and 1 when at least one item was added.
            int retVal = int.MaxValue;

            WorkOrderItems = new List<WorkOrderItem>();

            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("AccountID", Config.AccountID.ToString());
            input.Add("OperatorID", Config.OperatorID.ToString());
            input.Add("Cmd", "SyncWorkOrder");
            input.Add("PageIndex", "0");
            input.Add("Timestamp", RequestCommon.getTimeStamp());
            input.Add("Sign", RequestCommon.getSign(input));

            string url = Config.ServerURL + URL_API + "ashx";
            string json = RequestCommon.HttpGetData(url, URL_API, input);

            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkOrderItem[]>(json);

            if (data != null && data.Length > 0)
            {
                retVal = 0;

                foreach (WorkOrderItem item in data)
                {
                    if (AddWorkOrderItem(item))
                    {
                        retVal = 1;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Exact, case-sensitive comparison on WeChat_NiceName_Rename; the first match wins.
        /// </summary>
        public WorkOrderItem GetWorkOrderItem(string WeChat_NiceName_Rename)
        {
            WorkOrderItem retVal = null;

            if(WorkOrderItems != null)
            {
                List<WorkOrderItem> list = (from i in WorkOrderItems
                                            where i.WeChat_NiceName_Rename == WeChat_NiceName_Rename
                                            select i).ToList();

                if (list != null && list.Count > 0)
                {
                    retVal = list[0];
                }
            }

            return retVal;
        }

        public WorkOrderItem GetWorkOrderItem(long RecordID)
        {
            WorkOrderItem retVal = null;

            if (WorkOrderItems != null)
            {
                List<WorkOrderItem> list = (from i in WorkOrderItems
                                            where i.RecordID == RecordID
                                            select i).ToList();

                if (list != null && list.Count > 0)
                {
                    retVal = list[0];
                }
            }

            return retVal;
        }

        public bool DeleteWorkOrderItem(WorkOrderItem item)
        {
            bool retVal = false;

            if (WorkOrderItems != null)
            {
                if(WorkOrderItems.Contains(item))
                {
                    retVal = WorkOrderItems.Remove(item);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Rejects an item whose RecordID is already present. Returns false while WorkOrderItems is
        /// null.
        /// </summary>
        public bool AddWorkOrderItem(WorkOrderItem item)
        {
            bool retVal = false;

            if (WorkOrderItems != null)
            {
                List<WorkOrderItem> list = (from i in WorkOrderItems
                                            where i.RecordID == item.RecordID
                                            select i).ToList();

                if (list.Count == 0)
                {
                    WorkOrderItems.Add(item);
                    retVal = true;
                }
            }

            return retVal;
        }

        public void Dispose()
        {
            if(WorkOrderItems != null)
            {
                WorkOrderItems.Clear();
                WorkOrderItems = null;
            }
        }
    }
}
