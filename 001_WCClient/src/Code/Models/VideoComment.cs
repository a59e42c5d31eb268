/*
 * Describes a comment tree where each comment can hold nested replies of the same type, alongside
 * counts and flags.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WCClient.Code.Models
{
    public class VideoComment
    {

        public string comment_id { get; set; }
        public string comment_user_id { get; set; }
        public string content { get; set; }
        public long create_time { get; set; }
        public bool top { get; set; }
        public int digg_count { get; set; }
        public int reply_comment_total { get; set; }
        public string nickname { get; set; }
        public string avatar { get; set; }
        public int isauthor { get; set; }
        public string commenttime { get; set; }
        /// <summary>
        /// Same type as its parent, so replies can nest to any depth; null until assigned.
        /// </summary>
        public List<VideoComment> replys { get; set; }
        public  long replycursor { get; set; }
        public bool hasmore { get; set; }
    }
}
