using System;

namespace WCClient.Code.Models
{
    public class QuestionAnswerItem : KnowledgeQuestionItem
    {
    }
}
