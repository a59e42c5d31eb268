// The constructors of these models call an InitializeBase(this) hook that is defined nowhere; it is
// a warm-up call of the same kind as the screenshot LogHelper's Initialize and does nothing.

namespace WCClient.Code.Models
{
    public partial class ReplyRuleItem
    {
        private static void InitializeBase(object item)
        {
        }
    }

    public partial class StatisticsTransferItem
    {
        private static void InitializeBase(object item)
        {
        }
    }

    public partial class StatisticsTrendItem
    {
        private static void InitializeBase(object item)
        {
        }
    }

    public partial class StatisticsVConverItem
    {
        private static void InitializeBase(object item)
        {
        }
    }

    public partial class StatisticsWorkloadItem
    {
        private static void InitializeBase(object item)
        {
        }
    }
}
