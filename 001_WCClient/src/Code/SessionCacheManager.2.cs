/*
 * Reads the cached session data for one account and operator from the file that
 * RequestCommon.getCacheFileName names for the Session kind. Json.NET deserializes it either as a
 * single T or as a List<T>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Models;

namespace WCClient.Code
{
    public class SessionCacheManager
    {
        static public T GetCacheModel<T>(string accountID, string operatorID)
        {
            T retVal = default(T);

            string filename = RequestCommon.getCacheFileName(accountID, operatorID, "Session");

            if (File.Exists(filename))
            {
                string json = RequestCommon.GetFileInfo(filename);

                // An empty file gives default(T), and malformed JSON is logged and gives the same
                // result. Both methods read the same file, so callers must request the shape that
                // was stored.
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
                    }
                    catch (Exception ex)
                    {
                        Common.LogHelper.Log(ex.ToString());
                    }
                }
            }

            return retVal;
        }

        static public List<T> GetCacheList<T>(string accountID, string operatorID)
        {
            List<T> retVal = null;

            string filename = RequestCommon.getCacheFileName(accountID, operatorID, "Session");

            if (File.Exists(filename))
            {
                string json = RequestCommon.GetFileInfo(filename);

                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        retVal = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(json);
                    }
                    catch (Exception ex)
                    {
                        Common.LogHelper.Log(ex.ToString());
                    }
                }
            }

            return retVal;
        }
    }
}
