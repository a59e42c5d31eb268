/*
 * Holds the search and paging state shared by the loader methods and the sync thread.
 */
namespace WCClient.Forms
{
    public partial class frmCRM
    {
        private long weiXinGroupID;
        private string order;

        private long customTag = 0;
        private string searchText;
        public string sql;
        private int recordCount = 0;
        private int currentPage;
    }
}
