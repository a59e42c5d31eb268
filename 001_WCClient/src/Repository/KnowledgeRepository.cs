// KnowledgeRepository: the local knowledge store's delete that JsKnowledgeObject.QuestionHandlers HandleConfirmBoxRequest calls; written from that caller over Code/Data's database.
using System.Collections.Generic;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Data;

namespace WCClient.Repository
{
    public class KnowledgeRepository : BaseData
    {
        /// <summary>Removes one question from tb_knowledgequestion.</summary>
        public bool DelQuestionInfo(long id)
        {
            if (string.IsNullOrEmpty(this._ConnectionString)) return false;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    Dictionary<string, object> dics = new Dictionary<string, object>();
                    dics.Add("id", id);
                    return new SQLiteHelper(cmd).Execute("DELETE FROM tb_knowledgequestion WHERE id=@id", dics) > 0;
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("知识库->DelQuestionInfo:" + ex.ToString());
                return false;
            }
        }
    }
}
