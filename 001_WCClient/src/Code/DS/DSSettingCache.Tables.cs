using System.Data;
using WCClient.Code.Models;

namespace WCClient.Code.DS
{
    /// <summary>Dictionary entries, access tokens and user tags.</summary>
    public class DSSettingCache : DataSet
    {
        public DictionaryDataTable Dictionary { get; private set; }
        public TokensDataTable Tokens { get; private set; }
        public UserTagDataTable UserTag { get; private set; }

        public DSSettingCache() : base("DSSettingCache")
        {
            Tables.Add(Dictionary = new DictionaryDataTable());
            Tables.Add(Tokens = new TokensDataTable());
            Tables.Add(UserTag = new UserTagDataTable());
        }

        public class DictionaryDataTable : CacheTable
        {
            public DictionaryDataTable() : base("Dictionary", "dictid", typeof(DictionaryItem)) { }
            public DataRow FindBydictid(long dictid) { return FindByKey(dictid); }
        }

        public class TokensDataTable : CacheTable
        {
            public TokensDataTable() : base("Tokens", "kind", typeof(TokenItem)) { }
            public DataRow FindBykind(int kind) { return FindByKey(kind); }
        }

        public class UserTagDataTable : CacheTable
        {
            public UserTagDataTable() : base("UserTag", "appid", typeof(UserTag)) { }
            public DataRow FindByappid(string appid) { return FindByKey(appid); }
        }
    }
}
