/*
 * Carries only a group name and returns it from ToString for display.
 */
namespace WCClient.Code.WeiXin.Models
{
    public class SearchListGroupItem
    {
        public string GroupName = string.Empty;

        public SearchListGroupItem()
        {
            this.GroupName = string.Empty;
        }

        public SearchListGroupItem(string gname)
        {
            // gname is not checked, so a null name makes ToString return null.
            this.GroupName = gname;
        }

        public override string ToString()
        {
            return this.GroupName;
        }
    }
}
