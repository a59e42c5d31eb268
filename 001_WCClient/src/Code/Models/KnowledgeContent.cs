// KnowledgeContent: the knowledge base as the server hands it to JsKnowledgeObject.ExcelExport createExcel; written from that caller.
using System.Collections.Generic;

namespace WCClient.Code.Models
{
    public class KnowledgeContent
    {
        public List<KnowledgeQuestionItem> KnowledgeQuestionList { get; set; }
        public List<KnowledgeTypeItem> KnowledgeTypeList { get; set; }
    }
}
