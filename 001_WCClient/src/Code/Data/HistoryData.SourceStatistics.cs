/*
 * Builds one StatisticsItem that summarises source statistics between two days. It runs a chain of
 * scalar aggregate queries over a single SQLite connection, against t_SourceStatistics by sTime
 * and t_HistoryEp by createDate. Each query uses the same whole-day range and the same caller
 * condition. Reads run under the shared dataLock read lock, which the finally block releases.
 * Later rates divide by counts fetched earlier, so the query order matters, and any failure logs
 * the error and yields null.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using WCClient.Code.Models;
using System;
using WCClient.Code.Enums;
using WCClient.Code.Common;
using System.Runtime.CompilerServices;

// ReSharper disable once CheckNamespace
namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        #region 来源统计
        /// <summary>
        /// 来源统计
        /// </summary>
        /// <param name="begin">开始日期</param>
        /// <param name="end">结束日期</param>
        /// <param name="where">匹配条件 不需编写where关键字</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatisticsItem GetSourceStatistics(DateTime begin, DateTime end, string where)
        {
            // ret stays null when the connection string is empty or opening the connection fails,
            // so null is what the caller receives in those cases.
            StatisticsItem ret = null;
            // When the connection string is empty, the method logs and returns null before the
            // lock or a connection is touched.
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Error(@"数据文件不存在");
                return ret;
            }
            try
            {
                // The lock is taken inside the try, so the finally releases it even on the early
                // null return when no zones are found.
                dataLock.EnterReadLock();
                using (var conn = new SQLiteConnection(this._ConnectionString))
                {
                    using (var cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        // The helper wraps this one command, so every query below reuses the same
                        // open connection.
                        var helper = new SQLiteHelper(cmd);
                        try
                        {
                            ret = new StatisticsItem();
                            // Both parameters are bound into every query below from this one
                            // dictionary.
                            var dic = new Dictionary<string, object>();
                            dic.Add("@sTime", begin);
                            dic.Add("@eTime", end);
                            // date() drops the time part on both sides, so whole days are compared
                            // inclusively. An end value late in a day still includes that day, and
                            // begin equal to end covers exactly one day.
                            string sql = "select count(distinct zone)  from t_SourceStatistics where date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime)  ";
                            // The caller's condition is appended verbatim after " and ", which is
                            // why it must not contain the where keyword. The same concatenation
                            // follows every query.
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            ret.TopZone = helper.ExecuteScalar<int>(sql, dic);
                            // Zero distinct zones counts as no data for the range, so null is
                            // returned instead of an item full of zeros.
                            if (ret.TopZone == 0)
                            {
                                return null;
                            }
                            sql = "select sum(times) from t_SourceStatistics  where date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            ret.AllEP = helper.ExecuteScalar<int>(sql, dic);
                            sql = "select sum(totalTime) from t_SourceStatistics  where date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            // The raw scalar goes through ToCheckedInt rather than the typed
                            // ExecuteScalar, because sum yields NULL when no rows match.
                            ret.TotalOnlineTime = ToCheckedInt(helper.ExecuteScalar(sql, dic));
                            // This check keeps the division below from dividing by zero. For
                            // example, TotalOnlineTime 90 over AllEP 4 gives 22.5, which is passed
                            // to RoundUpValue.
                            if (ret.AllEP > 0)
                            {
                                ret.DayLastOnlineTime = RoundUpValue((double)ret.TotalOnlineTime / (double)ret.AllEP);
                            }
                            // The 派单 enum value is inlined into the SQL text as an integer literal
                            // instead of being bound as a parameter.
                            sql = "select count(1) from t_SourceStatistics where positionType=" + ((int)PositionType.派单).ToString() + " and date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            ret.DispatchCount = helper.ExecuteScalar<int>(sql, dic);
                            sql = "select sum(times) from t_SourceStatistics where isUsed=1 and date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            ret.UsedEP = helper.ExecuteScalar<int>(sql, dic);
                            if (ret.AllEP > 0)
                            {
                                // Formats the rate with two decimals, so UsedEP 3 out of AllEP 8
                                // gives "37.50%". The rate stays unset when AllEP is 0.
                                ret.ClickRate = ((double)ret.UsedEP / (double)ret.AllEP * 100).ToString("f2") + "%";
                            }
                            if (ret.AllEP > 0)
                            {
                                ret.DispatchPercent = ((double)ret.DispatchCount / (double)ret.AllEP * 100).ToString("f2") + "%";
                            }

                            // These sums read t_HistoryEp and filter by createDate, with the same
                            // caller condition appended.
                            sql = "select sum(total) as total from t_HistoryEp where date(createDate)>= date(@sTime) and date(createDate)<=date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            var luckyCount = ToCheckedInt(helper.ExecuteScalar(sql, dic));
                            sql = "select sum(total) as total from t_HistoryEp where (isNew=0 or isNew is null) and date(createDate)>= date(@sTime) and date(createDate)<=date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            var oldplayerCount = ToCheckedInt(helper.ExecuteScalar(sql, dic));
                            // The sum over all rows is added to the sum over rows where isNew is 0
                            // or null, so those rows are counted twice. For example, 10 and 4 give
                            // 14.
                            ret.LuckyCount = luckyCount + oldplayerCount;

                            sql = "select count(1) from t_SourceStatistics where date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            ret.ListenCount = helper.ExecuteScalar<int>(sql, dic);
                            // Requiring UsedEP above zero keeps the rate below from dividing by
                            // zero. When this block is skipped, the three flagged EP fields and
                            // NewOrAttendRate keep their defaults.
                            if (ret.ListenCount > 0 && ret.UsedEP > 0)
                            {
                                sql = "select sum(times) from t_SourceStatistics where isAttended=1 and date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime) ";
                                sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                                ret.OnlyAttendEP = helper.ExecuteScalar<int>(sql, dic);
                                sql = "select sum(times) from t_SourceStatistics where isPaomo=1 and date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime) ";
                                sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                                ret.OnlyPaomoEP = helper.ExecuteScalar<int>(sql, dic);
                                sql = "select sum(times) from t_SourceStatistics where isWechat=1 and date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime) ";
                                sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                                ret.OnlyWechatEP = helper.ExecuteScalar<int>(sql, dic);
                                // Divides the three flagged EP sums by UsedEP, so 3+2+1 over 12
                                // gives "50.00%".
                                ret.NewOrAttendRate = ((double)(ret.OnlyAttendEP + ret.OnlyPaomoEP + ret.OnlyWechatEP) / (double)ret.UsedEP * 100).ToString("f2") + "%";
                            }

                            sql = "select sum(ding) as ding from t_HistoryEp where date(createDate)>= date(@sTime) and date(createDate)<=date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            // AvgMinute receives the summed ding column as it is, and no division
                            // by a count happens here.
                            ret.AvgMinute = helper.ExecuteScalar<int>(sql, dic);

                            #region 总游戏重新登录 
                            // Only rows with a lordplayer value count toward relogins, and the
                            // same holds for the game total below.
                            sql = @"select sum(reLogin) as reLogin  
from t_HistoryEp 
where lordplayer is not null  and date(createDate)>= date(@sTime) and date(createDate)<=date(@eTime) ";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            ret.ReLogin = helper.ExecuteScalar<int>(sql, dic);
                            #endregion
                            #region 总游戏登录
                            sql = @" select sum(total) as total 
from t_HistoryEp 
where lordplayer is not null and date(createDate)>= date(@sTime) and date(createDate)<=date(@eTime)";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            ret.TotalGame = helper.ExecuteScalar<int>(sql, dic);
                            #endregion

                            sql = "select count(distinct positionType) from t_SourceStatistics where date(sTime) >=date(@sTime) and date(sTime) <= date(@eTime)";
                            sql += (string.IsNullOrEmpty(where) ? "" : string.Concat(" and ", where, ""));
                            // Counts the distinct position types seen in the range under the same
                            // filter.
                            ret.TopPositionType = helper.ExecuteScalar<int>(sql, dic);
                        }
                        catch (Exception ex)
                        {
                            // A failure anywhere in the query chain discards the partly filled
                            // item, so callers get null rather than mixed values.
                            ret = null;
                            LogHelper.Error(@"来源统计动态计算失败" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception exx)
            {
                // This handler catches failures outside the query chain, such as opening the
                // connection, and ret stays null.
                LogHelper.Error(@"来源统计动态计算失败" + exx.ToString());
            }
            finally
            {
                // Runs on every path once the lock has been entered, including returns from inside
                // the using blocks.
                dataLock.ExitReadLock();
            }
            return ret;
        }
        #endregion
    }
}
