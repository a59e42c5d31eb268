/*
 * Holds three integer totals for visit statistics: visitors, visits and pages.
 */
namespace WCClient.Code.Models
{
    public class StatisticsVisitItem
    {
        public int visitorcount { get; set; }

        public int visitcount { get; set; }

        public int pagecount { get; set; }
    }
}
