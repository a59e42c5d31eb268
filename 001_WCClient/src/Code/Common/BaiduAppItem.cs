/*
 * Holds a Baidu application's appid, secretkey and task count as plain settable properties without
 * validation.
 */
namespace WCClient.Code.Common
{
    /// <summary>
    /// 百度应用信息
    /// </summary>
    public class BaiduAppItem
    {
        /// <summary>
        /// 应用ID
        /// </summary>
        public string appid
        {
            get;
            set;
        }
        public string secretkey
        {
            get;
            set;
        }

        /// <summary>
        /// 任务数量
        /// </summary>
        public int count
        {
            // Any int is accepted, including zero or negative.
            get;
            set;
        }
    }
}
