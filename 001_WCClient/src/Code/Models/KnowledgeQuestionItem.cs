using System;

namespace WCClient.Code.Models
{
    public class KnowledgeQuestionItem
    {
        public long id { get; set; }
        public string question { get; set; }
        public long typeid { get; set; }
        public string keywords { get; set; }
        public int seq { get; set; }
        public long ticks { get; set; }
        public int isdel { get; set; }
        public string question1 { get; set; }
        public string question2 { get; set; }
        public string question3 { get; set; }
        public string question4 { get; set; }
        public string question5 { get; set; }
        public string question6 { get; set; }
        public string question7 { get; set; }
        public string question8 { get; set; }
        public string question9 { get; set; }
        public string answer { get; set; }
        public string span { get; set; }
        public int contenttype { get; set; }
        public string contentlink { get; set; }
        public string coverimage { get; set; }
        public string summary { get; set; }
        public int passed { get; set; }
        public DateTime createtime { get; set; }
        public long operatorid { get; set; }
    }
}
