// The position kind HistoryData.SourceStatistics (GetSourceStatistics) names as WCClient.Code.Enums.PositionType; no file defines it, its only member is the one it reads (number not given anywhere).
namespace WCClient.Code.Enums
{
    public enum PositionType
    {
        派单
    }
}
