using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>
    /// The helpers (encryption, zip, Excel, images, encoding, ids, local data) through the client's own classes,
    /// then the rules they rest on.
    /// Each data test works under its own account id, so its database is a fresh file made
    /// from the shipped schema (cache/&lt;account&gt;/WCClient.db beside the assembly).
    /// </summary>
    [Collection("Config")]
    public class CoreTests
    {
        private static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "coretests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void UseFreshAccount()
        {
            Config.AccountID = 900000 + new Random().Next(99999);
            if (Directory.Exists(Config.AccountCacheDir)) Directory.Delete(Config.AccountCacheDir, true);
        }

        // Encryption and CheckData conversions
        [Fact]
        public void Encryption_DesRoundTrip()
        {
            string cipher = Encryption.Encrypt("账号 100162", "abcdefgh");
            Assert.NotEqual("账号 100162", cipher);
            Assert.Equal("账号 100162", Encryption.Decrypt(cipher, "abcdefgh"));
            Assert.Equal("", Encryption.Decrypt(cipher, "otherkey"));
            Assert.Equal("", Encryption.Decrypt("AES1", "abcdefgh"));
        }

        [Fact]
        public void CheckData_Conversions()
        {
            Assert.Equal(12, CheckData.Check_Int("12"));
            Assert.Equal(0, CheckData.Check_Int(DBNull.Value));
            Assert.Equal(0, CheckData.Check_Int("x"));
            Assert.Equal(100162L, CheckData.Check_Long("100162"));
            Assert.True(CheckData.Check_Bool("1"));
            Assert.True(CheckData.Check_Bool("true"));
            Assert.False(CheckData.Check_Bool(null));
            Assert.Equal("", CheckData.Check_String(null));
            Assert.Equal(DateTime.MinValue, CheckData.Check_DateTime("not a date"));
        }

        [Fact]
        public void CheckData_ShortCutRoundTrip()
        {
            int mod = 0, key = 0;
            Assert.True(CheckData.Check_ShortCut("Ctrl+Alt+A", ref mod, ref key));
            Assert.Equal("Ctrl+Alt+A", CheckData.HotKeyString(mod + "," + key));
            Assert.False(CheckData.Check_ShortCut("A", ref mod, ref key));
        }

        [Fact]
        public void CheckData_SearchKeyFromBaiduUrl()
        {
            Assert.Equal("qyk", CheckData.GetSearchKey("https://www.baidu.com/link?url=DoaZIp7&wd=qyk&eqid=b97"));
        }

        // ZipHelper (its file methods join paths with a backslash, so they run only with MONO_IOMAP)
        [Fact]
        public void ZipHelper_StringCompressRoundTrip()
        {
            string text = new string('x', 500) + "尾";
            string packed = ZipHelper.Compress(text);
            Assert.True(packed.Length < text.Length);
            Assert.Equal(text, ZipHelper.DeCompress(packed));
        }

        [Fact]
        public void ZipHelper_UnZipFile_ExtractsAnArchiveWithFolderEntries()
        {
            string dir = TempDir(), zip = Path.Combine(dir, "a.zip"), to = Path.Combine(dir, "out");
            using (var s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create(zip)))
            {
                s.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("sub/"));
                s.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("sub/a.txt"));
                byte[] data = Encoding.UTF8.GetBytes("hello");
                s.Write(data, 0, data.Length);
            }
            Assert.True(ZipHelper.UnZipFile(zip, to));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(to, "sub", "a.txt")));
        }

        // Excel export (NPOIHelper)
        [Fact]
        public void NPOIHelper_ExportAndReadBack()
        {
            DataTable dt = new DataTable("report");
            dt.Columns.Add("name");
            dt.Columns.Add("count", typeof(int));
            dt.Rows.Add("a", 1);
            dt.Rows.Add("b", 2);
            string file = Path.Combine(TempDir(), "r.xls");
            Assert.True(NPOIHelper.DataTableToExcel(dt, file, true));
            DataTable back = NPOIHelper.ReadToDataTable(file, 0);
            Assert.NotNull(back);
            Assert.Equal(2, back.Rows.Count);
            Assert.Equal("b", back.Rows[1][0].ToString());
        }

        // The knowledge import's read: an empty sheet row between two questions is skipped, and the question after it is still read
        [Fact]
        public void NPOIHelper_ReadSkipsAnEmptyRow()
        {
            string file = Path.Combine(TempDir(), "q.xls");
            var wb = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sh = wb.CreateSheet("提问");
            sh.CreateRow(0).CreateCell(0).SetCellValue("问题");
            sh.CreateRow(1).CreateCell(0).SetCellValue("first");
            sh.CreateRow(3).CreateCell(0).SetCellValue("second");
            using (var fs = File.Create(file)) wb.Write(fs);
            DataTable rows = NPOIHelper.ReadToDataTable(file, "提问");
            Assert.Equal(new[] { "first", "second" }, new[] { rows.Rows[0]["问题"], rows.Rows[1]["问题"] });
        }

        // A sheet whose header repeats a name: the column after the repeat still gets its own cell's value
        [Fact]
        public void NPOIHelper_ReadRepeatedHeaderKeepsValuesUnderTheirHeaders()
        {
            string file = Path.Combine(TempDir(), "d.xls");
            var wb = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sh = wb.CreateSheet("s");
            var head = sh.CreateRow(0);
            var data = sh.CreateRow(1);
            string[] names = { "name", "name", "phone" }, values = { "ann", "bob", "123" };
            for (int c = 0; c < 3; c++) { head.CreateCell(c).SetCellValue(names[c]); data.CreateCell(c).SetCellValue(values[c]); }
            using (var fs = File.Create(file)) wb.Write(fs);
            DataTable rows = NPOIHelper.ReadToDataTable(file, "s");
            Assert.Equal(new object[] { "ann", "123" }, new[] { rows.Rows[0]["name"], rows.Rows[0]["phone"] });
        }

        // A sheet with a sum formula: the import reads the formula's number like any other number
        [Fact]
        public void NPOIHelper_ReadFormulaCellGivesItsNumber()
        {
            string file = Path.Combine(TempDir(), "f.xls");
            var wb = new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sh = wb.CreateSheet("s");
            sh.CreateRow(0).CreateCell(0).SetCellValue("total");
            sh.CreateRow(1).CreateCell(0).SetCellFormula("1+2");
            NPOI.HSSF.UserModel.HSSFFormulaEvaluator.EvaluateAllFormulaCells(wb);
            using (var fs = File.Create(file)) wb.Write(fs);
            DataTable rows = NPOIHelper.ReadToDataTable(file, "s");
            Assert.Equal("3", rows.Rows[0]["total"]);
        }

        // Images
        [Fact]
        public void CImageLibrary_ThumbnailHasTargetSize()
        {
            string dir = TempDir();
            string src = Path.Combine(dir, "src.jpg");
            using (Bitmap bmp = new Bitmap(200, 100))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                bmp.Save(src, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            string dst = Path.Combine(dir, "dst.jpg");
            Assert.True(CImageLibrary.Make_ThumbnailImage_FixedWidthHeight_Cut(src, dst, 50, 50));
            Assert.Equal(new Size(50, 50), CImageLibrary.GetImageSize(dst));
        }

        // The SaveGraph thumbnail holds the picture, not an empty image of the target size
        [Fact]
        public void CImageLibrary_SaveGraphThumbnailShowsTheImage()
        {
            string dir = TempDir();
            string src = Path.Combine(dir, "src.jpg");
            using (Bitmap bmp = new Bitmap(200, 100))
            {
                using (Graphics g = Graphics.FromImage(bmp)) g.Clear(Color.Red);
                bmp.Save(src, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            string dst = Path.Combine(dir, "dst.jpg");
            Assert.True(CImageLibrary.Make_ThumbnailImage_SaveGraph(src, dst, 40, 20));
            using (Bitmap thumb = new Bitmap(dst))
            {
                Color c = thumb.GetPixel(20, 10);
                Assert.True(c.R > 200 && c.G < 60 && c.B < 60, c.ToString());
            }
        }

        [Fact]
        public void ImageRotate_QuarterTurnSwapsSides()
        {
            ImageRotate rotate = new ImageRotate();
            rotate.IncRotate(1);
            Assert.True(rotate.HasChanged());
            Assert.False(rotate.HasChanged());
            using (Bitmap bmp = new Bitmap(40, 10))
            {
                Image result = rotate.apply(bmp);
                Assert.Equal(new Size(10, 40), result.Size);
            }
        }

        // VAEncoder (ffmpeg), WinCmdHelper
        [Fact]
        public void VAEncoder_EncodesAudioToMp3()
        {
            string dir = TempDir(), wav = Path.Combine(dir, "a.wav"), mp3 = Path.Combine(dir, "a.mp3");
            using (BinaryWriter w = new BinaryWriter(File.Create(wav)))
            {
                int n = 8000;
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + n * 2); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(n * 2);
                for (int i = 0; i < n; i++) w.Write((short)(Math.Sin(i / 4.0) * 8000));
            }
            VAEncoder encoder = new VAEncoder { FFmpegPath = "ffmpeg" };
            Assert.True(encoder.EncodeVA(new VAFile(wav), QuickAudioEncodingCommands.MP3128Kbps, mp3).Success);
            Assert.True(new FileInfo(mp3).Length > 0);
            Assert.False(encoder.EncodeVA(new VAFile(Path.Combine(dir, "none.wav")), QuickAudioEncodingCommands.MP3128Kbps, Path.Combine(dir, "b.mp3")).Success);
        }

        [Fact]
        public void WinCmdHelper_FindsAndKillsAProcessByName()
        {
            string exe = Path.Combine(TempDir(), "wcsleeptest");
            File.Copy("/bin/sleep", exe);
            System.Diagnostics.Process.Start("chmod", "+x " + exe).WaitForExit();
            var p = System.Diagnostics.Process.Start(exe, "30");
            System.Threading.Thread.Sleep(300);
            Assert.True(WinCmdHelper.CheckProcessExists("wcsleeptest", ""));
            Assert.True(WinCmdHelper.KillProcessExists("wcsleeptest", ""));
            Assert.True(p.WaitForExit(5000));
            Assert.False(WinCmdHelper.CheckProcessExists("wcsleeptest", ""));
        }

        // Snowflake ids, Pinyin
        [Fact]
        public void Snowflake_IdsIncrease()
        {
            Snowflake s = Snowflake.Instance();
            long a = s.GetId1();
            long b = s.GetId1();
            Assert.True(b > a);
        }

        [Fact]
        public void Pinyin_EmptyNameGivesEmpty()
        {
            // The pinyin/Chinese tables themselves come from hidden strings, so only the empty
            // input path can run.
            Assert.Equal("", PinYinToChina.GetProvince(""));
            Assert.Equal("", PinYinToChina.GetCity(null));
        }

        // Local data: the databases are created from the shipped schema
        [Fact]
        public void CRMData_SaveAndReadCustomer()
        {
            UseFreshAccount();
            CRMData data = new CRMData();
            Assert.True(File.Exists(Config.AccountCacheDir + BaseData.DatabaseFile));
            CustomItem item = new CustomItem { customid = "c1", name = "张三", tel = "13800000000", groupid = 7, ticks = 42, createtime = DateTime.Now, updatetime = DateTime.Now };
            Assert.True(data.UpdateCustomItem(item));
            CustomItem back = data.GetCustomItemByID("c1");
            Assert.Equal("张三", back.name);
            Assert.Equal(7, back.groupid);
            // ticks is not saved with the item: the sync sets it, a local save stores 0.
            Assert.Equal(0, data.GetMaxTicks());
        }

        [Fact]
        public void DictionaryData_GroupTagsCounted()
        {
            UseFreshAccount();
            DictionaryData dict = new DictionaryData();
            Assert.True(dict.UpdateLocalDictionary(new List<DictionaryItem> {
                new DictionaryItem { dictid = 7, name = "VIP", kind = (int)EnumDictionaryKind.groupTag, ticks = 5 },
                new DictionaryItem { dictid = 8, name = "gone", kind = (int)EnumDictionaryKind.groupTag, isdel = 1 } }));
            List<DictionaryItem> tags = dict.GetGroupTagList();
            Assert.Single(tags);
            CRMData crm = new CRMData();
            crm.UpdateCustomItem(new CustomItem { customid = "c2", groupid = 7 });
            List<DictionaryItem> counted = crm.GetGroupTagCount(tags);
            Assert.Equal(1, counted[0].num);
        }

        [Fact]
        public void CRMData_TagCountCountsLiveTaggedCustomers()
        {
            UseFreshAccount();
            CRMData crm = new CRMData();
            crm.UpdateCustomItem(new CustomItem { customid = "c3" });
            crm.UpdateCustomItem(new CustomItem { customid = "c4", isdel = 1 });
            crm.AddCustomTagItem(new CustomTagItem { id = 1, tagid = 9, customid = "c3" });
            crm.AddCustomTagItem(new CustomTagItem { id = 2, tagid = 9, customid = "c4" });
            List<DictionaryItem> counted = crm.GetGroupTagCount(new List<DictionaryItem> { new DictionaryItem { dictid = 9, name = "new", kind = 2 } });
            Assert.Equal(1, counted[0].num);
        }

        [Fact]
        public void WorkOrderData_AddAndCountUntreated()
        {
            UseFreshAccount();
            WorkOrderData data = new WorkOrderData();
            Assert.True(data.AddWorkOrderItem(new WorkOrderItem { id = 1, state = 0, content = "printer", createtime = DateTime.Now }));
            Assert.True(data.AddWorkOrderItem(new WorkOrderItem { id = 2, state = 2, content = "done", createtime = DateTime.Now }));
            Assert.Equal(1, data.GetUntreatedCount());
            Assert.False(data.AddWorkOrderItem(new WorkOrderItem { id = 1 }));
        }

        [Fact]
        public void WorkOrderData_CountsTheOrdersInHandOfTheGivenOperator()
        {
            UseFreshAccount();
            WorkOrderData data = new WorkOrderData();
            Assert.True(data.AddWorkOrderItem(new WorkOrderItem { id = 1, state = 1, allotoperatorid = 5, content = "mine", createtime = DateTime.Now }));
            Assert.True(data.AddWorkOrderItem(new WorkOrderItem { id = 2, state = 1, allotoperatorid = 3, content = "other", createtime = DateTime.Now }));
            Assert.Equal(1, data.GetWorkOrderCount(5, 0).ccme);
            Assert.Equal(1, data.GetCount(5)[1]);
        }

        [Fact]
        public void Config_UpdateSettingIsSavedPerAccount()
        {
            UseFreshAccount();
            Config.UpdateSetting("NewMsgSound", "1");
            Config.UpdateSettings(new Dictionary<string, object> { { "NewMsgSoundFile", "/tmp/msg.wav" }, { "NoSuchSetting", 3 } });
            Assert.Equal(1, Config.UserSetting.NewMsgSound);
            UserSetting reloaded = new SettingData().GetSettingItem();
            Assert.Equal(1, reloaded.NewMsgSound);
            Assert.Equal("/tmp/msg.wav", Config.GetSoundFile(RemindKind.NewMsg));
            Assert.EndsWith("newchat.wav", Config.GetSoundFile(RemindKind.NewChat));
        }

        [Fact]
        public void PermissionHelper_BitsAndNames()
        {
            long p = PermissionHelper.AddPermission(0, EnumOperatorPermission.k10);
            Assert.True(PermissionHelper.CheckPermission(p, EnumOperatorPermission.k10));
            Assert.False(PermissionHelper.CheckPermission(p, EnumOperatorPermission.k11));
            Assert.Equal(p, PermissionHelper.GetOperatorPermission(PermissionHelper.GetOperatorPermissionString(p)));
        }
    
        // Caches: a message is kept once per msgid, a second add overwrites it
        [Fact]
        public void MessageCache_UpsertByMsgid()
        {
            MessageCacheManager.Clear();
            MessageItem m = new MessageItem { msgid = "m1", content = "hello", ticks = 5 };
            Assert.True(MessageCacheManager.AddCacheModel<MessageItem>(m));
            m.content = "edited"; m.ticks = 9;
            Assert.True(MessageCacheManager.AddCacheModel<MessageItem>(m));
            Assert.Single(MessageCacheManager.GetCacheList<MessageItem>("msgid='m1'"));
            Assert.Equal("edited", MessageCacheManager.GetCacheModel<MessageItem>("msgid='m1'").content);
            Assert.Equal(9L, MessageCacheManager.GetMaxTicks<MessageItem>());
        }

        // Pinned chats: written to SQLite first, then to the cache; a cancel removes both
        [Fact]
        public void ChatTop_PinAndCancelThroughDatabase()
        {
            UseFreshAccount();
            ChatTopCacheManager.Clear();
            Assert.True(ChatTopCacheManager.SetChatTop("v42", 1, 7));
            Assert.Equal(1L, new ChatTopData().GetChatTopItem("v42").istop);
            Assert.Equal(7, ChatTopCacheManager.GetCacheModel("visitorid='v42'").operatorid);
            Assert.True(ChatTopCacheManager.CancelChatTop("v42"));
            Assert.Null(new ChatTopData().GetChatTopItem("v42"));
            Assert.Null(ChatTopCacheManager.GetCacheModel("visitorid='v42'"));
        }

        // Operators: rows of several operator models share one table keyed by operatorid
        [Fact]
        public void OperatorCache_KeyedByOperatorId()
        {
            OperatorCacheManager.Clear();
            OperatorCacheManager.AddCacheModel<DummyOperatorItem>(new DummyOperatorItem { operatorid = 3 });
            OperatorCacheManager.AddCacheModel<DummyOperatorItem>(new DummyOperatorItem { operatorid = 3 });
            OperatorCacheManager.AddCacheModel<DummyOperatorItem>(new DummyOperatorItem { operatorid = 4 });
            Assert.Equal(2, OperatorCacheManager.GetCacheList<DummyOperatorItem>().Count);
        }
}
}
