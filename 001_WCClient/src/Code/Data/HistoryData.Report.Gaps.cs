using System;
using System.Data.SQLite;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    /// <summary>
    /// Helpers HistoryData.OverviewStatistic (GetOverviewStatistic, brought in for the report window) calls and no copy declares,
    /// written from its lines. Its texts and SQL are hidden strings: LookupText answers the placeholder.
    /// </summary>
    public partial class HistoryData
    {
        private static string LookupText(int id) { return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id); }
        private static bool IsEmptyText(string text) { return string.IsNullOrEmpty(text); }
        private static void LogMessage2(string text) { LogHelper.Log(text); }
        private static string ConcatStrings(string a, string b) { return a + b; }
        private static int ToCheckedInt(object value) { return CheckData.Check_Int(value); }
        private static double ToDouble(int value) { return value; }
        private static double RoundUpValue(double value) { return Math.Ceiling(value); }
        private static void AcquireReadLock(ReaderWriterLockSlim l) { l.EnterReadLock(); }
        private static void ReleaseReadLock(ReaderWriterLockSlim l) { if (l.IsReadLockHeld) l.ExitReadLock(); }
        private static void OpenConnection(SQLiteConnection c) { c.Open(); }
        private static void CloseConnection(SQLiteConnection c) { c.Close(); }
        private static object StartTransaction(SQLiteConnection c) { return c.BeginTransaction(); }
        private static void CommitTransaction(SQLiteTransaction t) { t.Commit(); }
        private static void RollbackTransaction(SQLiteTransaction t) { t.Rollback(); }

        private static int GetOverviewVisitorCount(OverviewItem o) { return o.visitorcount; }
        private static int GetOverviewInviteCount(OverviewItem o) { return o.invitecount; }
        private static void SetOverviewVisitorCount(OverviewItem o, int v) { o.visitorcount = v; }
        private static void SetOverviewVisitCount(OverviewItem o, int v) { o.visitcount = v; }
        private static void SetOverviewValidChatCount(OverviewItem o, int v) { o.validchat = v; }
        private static void SetOverviewInviteCount(OverviewItem o, int v) { o.invitecount = v; }
        private static void SetOverviewMessageCount(OverviewItem o, int v) { o.msgcount = v; }
        private static void SetOverviewInviteRate(OverviewItem o, string v) { o.inviterate = v; }
        private static void SetOverviewAverageMessageCount(OverviewItem o, double v) { o.avgmsgcount = v; }
        private static void SetOverviewAverageDuration(OverviewItem o, double v) { o.avgspan = v; }
    }
}
