namespace WCClient.Code.DS {
    using System;
    
    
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
            [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void InitVars() {
                this.columnTinysendmsg = ((global::System.Data.DataColumn)(base.Columns["tinysendmsg"]));
                this.columnUsername = ((global::System.Data.DataColumn)(base.Columns["username"]));
                this.columnUnreadcount = ((global::System.Data.DataColumn)(base.Columns["unreadcount"]));
                this.columnMusername = ((global::System.Data.DataColumn)(base.Columns["musername"]));
                this.columnRemarkname = ((global::System.Data.DataColumn)(base.Columns["remarkname"]));
                this.columnHeadimgurl = ((global::System.Data.DataColumn)(base.Columns["headimgurl"]));
                this.columnSex = ((global::System.Data.DataColumn)(base.Columns["sex"]));
                this.columnSignature = ((global::System.Data.DataColumn)(base.Columns["signature"]));
                this.columnScene = ((global::System.Data.DataColumn)(base.Columns["scene"]));
                this.columnProvince = ((global::System.Data.DataColumn)(base.Columns["province"]));
                this.columnCity = ((global::System.Data.DataColumn)(base.Columns["city"]));
                this.columnUserFlag = ((global::System.Data.DataColumn)(base.Columns["userFlag"]));
                this.columnRealRemarkname = ((global::System.Data.DataColumn)(base.Columns["realRemarkname"]));
                this.columnRealName = ((global::System.Data.DataColumn)(base.Columns["realName"]));
                this.columnCreateTime = ((global::System.Data.DataColumn)(base.Columns["createTime"]));
                this.columnInviteName = ((global::System.Data.DataColumn)(base.Columns["inviteName"]));
                this.columnEncryUsername = ((global::System.Data.DataColumn)(base.Columns["encryUsername"]));
                this.columnContentStatus = ((global::System.Data.DataColumn)(base.Columns["contentStatus"]));
                this.columnType = ((global::System.Data.DataColumn)(base.Columns["type"]));
                this.columnIsShow = ((global::System.Data.DataColumn)(base.Columns["isShow"]));
                this.columnCustomData = ((global::System.Data.DataColumn)(base.Columns["customData"]));
                this.columnLastModifyTime = ((global::System.Data.DataColumn)(base.Columns["lastModifyTime"]));
                this.columnId = ((global::System.Data.DataColumn)(base.Columns["id"]));
                this.columnMetaData = ((global::System.Data.DataColumn)(base.Columns["metaData"]));
                this.columnSvrId = ((global::System.Data.DataColumn)(base.Columns["svrId"]));
                this.columnMessageStatus = ((global::System.Data.DataColumn)(base.Columns["messageStatus"]));
                this.columnIsSend = ((global::System.Data.DataColumn)(base.Columns["isSend"]));
                this.columnStatus = ((global::System.Data.DataColumn)(base.Columns["status"]));
                this.columnMsgType = ((global::System.Data.DataColumn)(base.Columns["msgType"]));
                this.columnIsSender = ((global::System.Data.DataColumn)(base.Columns["isSender"]));
                this.columnContent = ((global::System.Data.DataColumn)(base.Columns["content"]));
                this.columnBlacklistStatus = ((global::System.Data.DataColumn)(base.Columns["blacklistStatus"]));
                this.columnFlag = ((global::System.Data.DataColumn)(base.Columns["flag"]));
                this.columnChatStatus = ((global::System.Data.DataColumn)(base.Columns["chatStatus"]));
            }
        }
    }
}
