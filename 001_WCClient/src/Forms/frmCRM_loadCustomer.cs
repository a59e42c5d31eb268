/*
 * Downloads dictionary and customer data in batches and stores them locally, then refreshes the
 * customer list with group-tag counts on the UI thread. It runs on the background thread started
 * by BeginSearch.
 */
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmCRM
    {
        /// <summary>
        /// 同步字典和客户数据
        /// </summary>
        private void LoadDictionaryInfo()
        {
            try
            {
                // Allows up to six batches of 800. A short batch means nothing is left, so 1700
                // new items take three rounds: 800, 800, then 100.
                int retryCount = 6;
                int maxCount = 800;
                bool dictionaryChanged = false;
                while (retryCount > 0)
                {
                    retryCount--;
                    List<DictionaryItem> dictionaryList = SynchCommonData.DownLoadDictionaryData(maxCount);
                    if (dictionaryList == null || dictionaryList.Count <= 0)
                    {
                        break;
                    }
                    dictionaryChanged = true;
                    new DictionaryData().UpdateLocalDictionary(dictionaryList);
                    if (dictionaryList.Count < maxCount)
                    {
                        break;
                    }
                }
                // The settings cache is reloaded only if at least one batch was stored, so later
                // cache reads see the new entries.
                if (dictionaryChanged)
                {
                    SettingCacheManager.ReloadCahce<DictionaryItem>();
                }

                retryCount = 6;
                maxCount = 2000;
                while (retryCount > 0)
                {
                    retryCount--;
                    CRMContent crmContent = SynchCommonData.DownLoadCrmData(maxCount);
                    if (crmContent == null)
                    {
                        break;
                    }
                    new CRMData().UpdateLocalData(crmContent.CustomTagList, crmContent.CustomList);

                    // Another round is needed while either list filled a whole batch of 2000. If
                    // both lists come back short, or the content is null, the loop ends.
                    bool hasMore = (crmContent.CustomTagList != null && crmContent.CustomTagList.Count >= maxCount)
                        || (crmContent.CustomList != null && crmContent.CustomList.Count >= maxCount);
                    if (!hasMore)
                    {
                        break;
                    }
                }

                // Returns to the UI thread because RefreshDataListWithGroupTags runs script in the
                // browser; this is skipped if the form has closed.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(this.OnDataSynchronized));
                }
            }
            catch (Exception err)
            {
                LogHelper.Log("加载客户信息出现错误：" + err.ToString());
            }
        }

        private void OnDataSynchronized()
        {
            this.RefreshDataListWithGroupTags();
        }
    }
}
