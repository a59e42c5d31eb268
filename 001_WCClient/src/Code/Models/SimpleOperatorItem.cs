/*
 * Holds a short operator record as settable properties: ids, names, signature, group, avatar and
 * sex, with no behaviour.
 */
namespace WCClient.Code.Models
{
    public class SimpleOperatorItem
    {
        public long operatorid { get; set; }

        public string operatorname { get; set; }

        public string friendlyname { get; set; }

        public string signature { get; set; }

        public long groupid { get; set; }

        public string avatar { get; set; }

        public int sex { get; set; }
    }
}
