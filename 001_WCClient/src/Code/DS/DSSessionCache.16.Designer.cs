namespace WCClient.Code.DS {
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSSessionCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSSessionCache : global::System.Data.DataSet {
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class ChatSessionDataTable : global::System.Data.TypedTableBase<ChatSessionRow> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitClass() {
                this.columnsessionname = new global::System.Data.DataColumn("sessionname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsessionname);
                this.columnid = new global::System.Data.DataColumn("id", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnid);
                this.columndisplayname = new global::System.Data.DataColumn("displayname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndisplayname);
                this.columnnickname = new global::System.Data.DataColumn("nickname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnickname);
                this.columnremarkname = new global::System.Data.DataColumn("remarkname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnremarkname);
                this.columnimgname = new global::System.Data.DataColumn("imgname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnimgname);
                this.columnwplastmsgdesc = new global::System.Data.DataColumn("wplastmsgdesc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwplastmsgdesc);
                this.columnwplastmsgtick = new global::System.Data.DataColumn("wplastmsgtick", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwplastmsgtick);
                this.columnwplastmsgtime = new global::System.Data.DataColumn("wplastmsgtime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwplastmsgtime);
                this.columnwpunreadcnt = new global::System.Data.DataColumn("wpunreadcnt", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwpunreadcnt);
                this.columnwpunreadsplit = new global::System.Data.DataColumn("wpunreadsplit", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwpunreadsplit);
                this.columnwplastindex = new global::System.Data.DataColumn("wplastindex", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwplastindex);
                this.columnwpstatubanner = new global::System.Data.DataColumn("wpstatubanner", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwpstatubanner);
                this.columnwpreadstate = new global::System.Data.DataColumn("wpreadstate", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwpreadstate);
                this.columnshowtype = new global::System.Data.DataColumn("showtype", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnshowtype);
                this.columnviewpos = new global::System.Data.DataColumn("viewpos", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnviewpos);
                this.columnviewtitlepos = new global::System.Data.DataColumn("viewtitlepos", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnviewtitlepos);
                this.columnmemcount = new global::System.Data.DataColumn("memcount", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmemcount);
                this.columngranttime = new global::System.Data.DataColumn("granttime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columngranttime);
                this.columnlastgranttime = new global::System.Data.DataColumn("lastgranttime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastgranttime);
                this.columnlastreplytime = new global::System.Data.DataColumn("lastreplytime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastreplytime);
                this.columnlastsendfailmsg = new global::System.Data.DataColumn("lastsendfailmsg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastsendfailmsg);
                this.columnlastsendfailtime = new global::System.Data.DataColumn("lastsendfailtime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastsendfailtime);
                this.columnlastdelfailmsg = new global::System.Data.DataColumn("lastdelfailmsg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastdelfailmsg);
                this.columnlastdelfailmsgtime = new global::System.Data.DataColumn("lastdelfailmsgtime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastdelfailmsgtime);
                this.columnsendstatus = new global::System.Data.DataColumn("sendstatus", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsendstatus);
                this.columndelstatus = new global::System.Data.DataColumn("delstatus", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndelstatus);
                this.columnlastsendfailsendstatus = new global::System.Data.DataColumn("lastsendfailsendstatus", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastsendfailsendstatus);
                this.columnlastdelfaildelstatus = new global::System.Data.DataColumn("lastdelfaildelstatus", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlastdelfaildelstatus);
                this.columnpats = new global::System.Data.DataColumn("pats", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnpats);
                this.columnnumbers = new global::System.Data.DataColumn("numbers", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnnumbers);
                this.columnlonglock = new global::System.Data.DataColumn("longlock", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlonglock);
                this.columnshortlock = new global::System.Data.DataColumn("shortlock", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnshortlock);
                this.columnlockindex = new global::System.Data.DataColumn("lockindex", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnlockindex);
                this.columnmsgcursor = new global::System.Data.DataColumn("msgcursor", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmsgcursor);
                this.columnwxcomui = new global::System.Data.DataColumn("wxcomui", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnwxcomui);
                this.columncomtablestatus = new global::System.Data.DataColumn("comtablestatus", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncomtablestatus);
                this.columnheadimgreserved1 = new global::System.Data.DataColumn("headimgreserved1", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnheadimgreserved1);
                this.columnheadimgreserved2 = new global::System.Data.DataColumn("headimgreserved2", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnheadimgreserved2);
                this.columnheadimgreserved3 = new global::System.Data.DataColumn("headimgreserved3", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnheadimgreserved3);
                this.columnchatroomflag = new global::System.Data.DataColumn("chatroomflag", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomflag);
                this.columnisshownameinchatroom = new global::System.Data.DataColumn("isshownameinchatroom", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisshownameinchatroom);
                this.columnchatroomnotify = new global::System.Data.DataColumn("chatroomnotify", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomnotify);
                this.columnchatroomstatus = new global::System.Data.DataColumn("chatroomstatus", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomstatus);
                this.columnchatroomversion = new global::System.Data.DataColumn("chatroomversion", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomversion);
                this.columnchatroommyrole = new global::System.Data.DataColumn("chatroommyrole", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroommyrole);
                this.columnchatroomownerstatus = new global::System.Data.DataColumn("chatroomownerstatus", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomownerstatus);
                this.columnchatroomcreatetime = new global::System.Data.DataColumn("chatroomcreatetime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomcreatetime);
                this.columnchatroomannounce = new global::System.Data.DataColumn("chatroomannounce", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomannounce);
                this.columnchatroomannouncetime = new global::System.Data.DataColumn("chatroomannouncetime", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomannouncetime);
                this.columnchatroomannouncer = new global::System.Data.DataColumn("chatroomannouncer", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnchatroomannouncer);
                this.columntoptime = new global::System.Data.DataColumn("toptime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntoptime);
                this.columnhideflag = new global::System.Data.DataColumn("hideflag", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnhideflag);
                this.columnfoldflag = new global::System.Data.DataColumn("foldflag", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfoldflag);
                this.columntruename = new global::System.Data.DataColumn("truename", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntruename);
                this.columnencusername = new global::System.Data.DataColumn("encusername", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnencusername);
                this.columnisstranger = new global::System.Data.DataColumn("isstranger", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisstranger);
                this.columnisinchatroom = new global::System.Data.DataColumn("isinchatroom", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnisinchatroom);
                this.columnsourceflag = new global::System.Data.DataColumn("sourceflag", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsourceflag);
                this.columnrealchatroomflag = new global::System.Data.DataColumn("realchatroomflag", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnrealchatroomflag);
                this.columnusername = new global::System.Data.DataColumn("username", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnusername);
            }
        }
    }
}
#pragma warning restore 1591
