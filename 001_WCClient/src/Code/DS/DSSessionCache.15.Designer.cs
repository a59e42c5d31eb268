using System;

namespace WCClient.Code.DS {
    
    
    [global::System.Serializable()]
    [global::System.Xml.Serialization.XmlRootAttribute("DSSessionCache")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class DSSessionCache : global::System.Data.DataSet {

        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class ChatSessionDataTable : global::System.Data.TypedTableBase<ChatSessionRow> {

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void InitializeColumns() {
                this.columnsnsUsername = ((global::System.Data.DataColumn)(base.Columns["snsUsername"]));
                this.columnflag = ((global::System.Data.DataColumn)(base.Columns["flag"]));
                this.columnusername = ((global::System.Data.DataColumn)(base.Columns["username"]));
                this.columnisSession = ((global::System.Data.DataColumn)(base.Columns["isSession"]));
                this.columnchatmode = ((global::System.Data.DataColumn)(base.Columns["chatmode"]));
                this.columnisShowName = ((global::System.Data.DataColumn)(base.Columns["isShowName"]));
                this.columncreateTime = ((global::System.Data.DataColumn)(base.Columns["createTime"]));
                this.columnunReadCount = ((global::System.Data.DataColumn)(base.Columns["unReadCount"]));
                this.columnstickyTime = ((global::System.Data.DataColumn)(base.Columns["stickyTime"]));
                this.columnstickyType = ((global::System.Data.DataColumn)(base.Columns["stickyType"]));
                this.columnisStickyTop = ((global::System.Data.DataColumn)(base.Columns["isStickyTop"]));
                this.columnisAtMe = ((global::System.Data.DataColumn)(base.Columns["isAtMe"]));
                this.columnisSticky = ((global::System.Data.DataColumn)(base.Columns["isSticky"]));
                this.columnisRemove = ((global::System.Data.DataColumn)(base.Columns["isRemove"]));
                this.columnpreContent = ((global::System.Data.DataColumn)(base.Columns["preContent"]));
                this.columnatMeNickName = ((global::System.Data.DataColumn)(base.Columns["atMeNickName"]));
                this.columnatMeText = ((global::System.Data.DataColumn)(base.Columns["atMeText"]));
                this.columnsnsDrafts = ((global::System.Data.DataColumn)(base.Columns["snsDrafts"]));
                this.columnadvertiseFlag = ((global::System.Data.DataColumn)(base.Columns["advertiseFlag"]));
                this.columnadvertiseTitle = ((global::System.Data.DataColumn)(base.Columns["advertiseTitle"]));
                this.columnisHidden = ((global::System.Data.DataColumn)(base.Columns["isHidden"]));
                this.columnisShowUnreadFirstMsg = ((global::System.Data.DataColumn)(base.Columns["isShowUnreadFirstMsg"]));
                this.columnfirstUnReadMsgCreateTime = ((global::System.Data.DataColumn)(base.Columns["firstUnReadMsgCreateTime"]));
                this.columnopenStatus = ((global::System.Data.DataColumn)(base.Columns["openStatus"]));
                this.columnopenMsgid = ((global::System.Data.DataColumn)(base.Columns["openMsgid"]));
                this.columncolorFlag = ((global::System.Data.DataColumn)(base.Columns["colorFlag"]));
                this.columndescFlag = ((global::System.Data.DataColumn)(base.Columns["descFlag"]));
                this.columnextMask = ((global::System.Data.DataColumn)(base.Columns["extMask"]));
                this.columnnickname = ((global::System.Data.DataColumn)(base.Columns["nickname"]));
                this.columncontent = ((global::System.Data.DataColumn)(base.Columns["content"]));
                this.columnisSend = ((global::System.Data.DataColumn)(base.Columns["isSend"]));
                this.columnmsgType = ((global::System.Data.DataColumn)(base.Columns["msgType"]));
                this.columnmsgStatus = ((global::System.Data.DataColumn)(base.Columns["msgStatus"]));
                this.columnmsgId = ((global::System.Data.DataColumn)(base.Columns["msgId"]));
                this.columnmsgSubType = ((global::System.Data.DataColumn)(base.Columns["msgSubType"]));
                this.columndigest = ((global::System.Data.DataColumn)(base.Columns["digest"]));
                this.columndigestUser = ((global::System.Data.DataColumn)(base.Columns["digestUser"]));
                this.columnattachFile = ((global::System.Data.DataColumn)(base.Columns["attachFile"]));
                this.columnreplaceMsgId = ((global::System.Data.DataColumn)(base.Columns["replaceMsgId"]));
                this.columnnewMsgId = ((global::System.Data.DataColumn)(base.Columns["newMsgId"]));
                this.columnsequence = ((global::System.Data.DataColumn)(base.Columns["sequence"]));
                this.columnmsgCreateTime = ((global::System.Data.DataColumn)(base.Columns["msgCreateTime"]));
                this.columnmsgFollowCreateTime = ((global::System.Data.DataColumn)(base.Columns["msgFollowCreateTime"]));
                this.columnlocalId = ((global::System.Data.DataColumn)(base.Columns["localId"]));
                this.columnserverId = ((global::System.Data.DataColumn)(base.Columns["serverId"]));
                this.columnisUnsend = ((global::System.Data.DataColumn)(base.Columns["isUnsend"]));
                this.columnmsgExtFlag = ((global::System.Data.DataColumn)(base.Columns["msgExtFlag"]));
                this.columnmlocalContent = ((global::System.Data.DataColumn)(base.Columns["mlocalContent"]));
                this.columnpubMsgSvrId = ((global::System.Data.DataColumn)(base.Columns["pubMsgSvrId"]));
                this.columnmsgStateTag = ((global::System.Data.DataColumn)(base.Columns["msgStateTag"]));
                this.columnmsgClientId = ((global::System.Data.DataColumn)(base.Columns["msgClientId"]));
                this.columnmesLocalID = ((global::System.Data.DataColumn)(base.Columns["mesLocalID"]));
                this.columnmesSvrID = ((global::System.Data.DataColumn)(base.Columns["mesSvrID"]));
                this.columnsenMsgStatus = ((global::System.Data.DataColumn)(base.Columns["senMsgStatus"]));
                this.columnthumbUrl = ((global::System.Data.DataColumn)(base.Columns["thumbUrl"]));
                this.columncdnRawData = ((global::System.Data.DataColumn)(base.Columns["cdnRawData"]));
                this.columnuploadSignature = ((global::System.Data.DataColumn)(base.Columns["uploadSignature"]));
                this.columnmp3Path = ((global::System.Data.DataColumn)(base.Columns["mp3Path"]));
            }

        }
    }
}
#pragma warning restore 1591
