namespace WCClient.Code.DS {
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSSessionCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSSessionCache : global::System.Data.DataSet {
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class ChatSessionDataTable : global::System.Data.TypedTableBase<ChatSessionRow> {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void InitializeColumns() {
                this.columnid = ((global::System.Data.DataColumn)(base.Columns["id"]));
                this.columnusername = ((global::System.Data.DataColumn)(base.Columns["username"]));
                this.columnchatroomname = ((global::System.Data.DataColumn)(base.Columns["chatroomname"]));
                this.columnsessionType = ((global::System.Data.DataColumn)(base.Columns["sessionType"]));
                this.columnnickname = ((global::System.Data.DataColumn)(base.Columns["nickname"]));
                this.columnsmallHeadImgUrl = ((global::System.Data.DataColumn)(base.Columns["smallHeadImgUrl"]));
                this.columnbigHeadImgUrl = ((global::System.Data.DataColumn)(base.Columns["bigHeadImgUrl"]));
                this.columnaliasName = ((global::System.Data.DataColumn)(base.Columns["aliasName"]));
                this.columnpyAll = ((global::System.Data.DataColumn)(base.Columns["pyAll"]));
                this.columnpyInitial = ((global::System.Data.DataColumn)(base.Columns["pyInitial"]));
                this.columnunReadCount = ((global::System.Data.DataColumn)(base.Columns["unReadCount"]));
                this.columnatInfo = ((global::System.Data.DataColumn)(base.Columns["atInfo"]));
                this.columnatNickList = ((global::System.Data.DataColumn)(base.Columns["atNickList"]));
                this.columntop = ((global::System.Data.DataColumn)(base.Columns["top"]));
                this.columnbottom = ((global::System.Data.DataColumn)(base.Columns["bottom"]));
                this.columngmail = ((global::System.Data.DataColumn)(base.Columns["gmail"]));
                this.columndeleteflag = ((global::System.Data.DataColumn)(base.Columns["deleteflag"]));
                this.columnauthflag = ((global::System.Data.DataColumn)(base.Columns["authflag"]));
                this.columnpyQuanPin = ((global::System.Data.DataColumn)(base.Columns["pyQuanPin"]));
                this.columnalbumFlag = ((global::System.Data.DataColumn)(base.Columns["albumFlag"]));
                this.columnalbumStyle = ((global::System.Data.DataColumn)(base.Columns["albumStyle"]));
                this.columnalbumBgimg = ((global::System.Data.DataColumn)(base.Columns["albumBgimg"]));
                this.columnisOwner = ((global::System.Data.DataColumn)(base.Columns["isOwner"]));
                this.columnchatRoomNotify = ((global::System.Data.DataColumn)(base.Columns["chatRoomNotify"]));
                this.columnchatRoomNotify1 = ((global::System.Data.DataColumn)(base.Columns["chatRoomNotify1"]));
                this.columntoname = ((global::System.Data.DataColumn)(base.Columns["toname"]));
                this.columnchatRoomOwner = ((global::System.Data.DataColumn)(base.Columns["chatRoomOwner"]));
                this.columncontent = ((global::System.Data.DataColumn)(base.Columns["content"]));
                this.columntimestamp = ((global::System.Data.DataColumn)(base.Columns["timestamp"]));
                this.columnmsgp1 = ((global::System.Data.DataColumn)(base.Columns["msgp1"]));
                this.columnmsgp2 = ((global::System.Data.DataColumn)(base.Columns["msgp2"]));
            }
        }
    }
}
