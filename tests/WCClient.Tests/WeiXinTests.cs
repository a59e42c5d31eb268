using System;
using System.Collections.Generic;
using System.IO;
using WCClient.Code;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using Xunit;

namespace WCClient.Tests
{
    // The WeChat layer's message cache: CacheMsgManage over a real SQLite file made from Config/MsgCacheList.db.
    [Collection("Config")]
    public class WeiXinTests : IDisposable
    {
        private readonly string dir;

        public WeiXinTests()
        {
            Config.AccountID = 800000 + new Random().Next(99999);
            dir = Config.AccountCacheDir;
            Directory.CreateDirectory(dir);
            // CacheMsgManage copies the template from Application.StartupPath/Config, which under the test host is the
            // runner's folder: the template the build ships beside the program is put in place the same way.
            File.Copy(Config.AppStartPath + "Config" + Path.DirectorySeparatorChar + "MsgCacheList.db", dir + "MsgCacheList.db");
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch { }
        }

        private static CacheMsgItem Msg(string id, int minute)
        {
            return new CacheMsgItem
            {
                MsgId = id, CreateTime = new DateTime(2024, 1, 2, 3, minute, 0), Content = "hello " + id, Type = 1,
                Owner = "wxid_owner", OwnerNickName = "Owner", NickName = "Friend", DisplayName = "F", Kind = 0,
                OperatorID = 7, OperatorName = "op", GroupUser = "", AppMsgType = 0
            };
        }

        [Fact]
        public void SavedMessageIsReadBackFromTheCacheDatabase()
        {
            Assert.True(CacheMsgManage.SaveMsg(Msg("m1", 1)));

            int count = 0;
            List<CacheMsgItem> list = CacheMsgManage.GetCacheData(1, 10, ref count, "Owner='wxid_owner'", " order by id");
            Assert.Equal(1, count);
            Assert.Equal("m1", list[0].MsgId);
            Assert.Equal("hello m1", list[0].Content);
            Assert.Equal(7, list[0].OperatorID);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 1, 0), list[0].CreateTime);
        }

        [Fact]
        public void LastPageIsWorkedOutFromTheRecordCount()
        {
            var items = new List<CacheMsgItem>();
            for (int i = 1; i <= 5; i++) items.Add(Msg("m" + i, i));
            Assert.True(CacheMsgManage.SaveMsgs(items));

            int page = 0, count = 0;
            List<CacheMsgItem> last = CacheMsgManage.GetCacheDataLastPage(ref page, 2, ref count, null, " order by id");
            Assert.Equal(5, count);
            Assert.Equal(3, page);
            Assert.Single(last);
            Assert.Equal("m5", last[0].MsgId);
        }

        [Fact]
        public void EmptyCacheGivesPageOneWithNoRows()
        {
            int page = 0, count = -1;
            List<CacheMsgItem> last = CacheMsgManage.GetCacheDataLastPage(ref page, 10, ref count, "Owner='nobody'", null);
            Assert.Equal(0, count);
            Assert.Equal(1, page);
            Assert.Empty(last);
        }

        [Fact]
        public void DeleteRemovesByMsgIdAndEmptyInputIsRefused()
        {
            CacheMsgManage.SaveMsgs(new List<CacheMsgItem> { Msg("a", 1), Msg("b", 2) });
            Assert.False(CacheMsgManage.DeleteMsg(""));
            Assert.False(CacheMsgManage.SaveMsgs(new List<CacheMsgItem>()));
            Assert.False(CacheMsgManage.SaveMsg(null));
            Assert.True(CacheMsgManage.DeleteMsg("a"));

            List<CacheMsgItem> rest = CacheMsgManage.GetCacheDataLastPage(null, null);
            Assert.Single(rest);
            Assert.Equal("b", rest[0].MsgId);
        }
    }
}
