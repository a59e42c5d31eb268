namespace WCClient.Code.DS {
    using System;
    
    
    /// <summary>
    ///Represents a strongly typed in-memory cache of data.
    ///</summary>
    [global::System.Serializable()]
    [global::System.ComponentModel.DesignerCategoryAttribute("code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedDataSetSchema")]
    [global::System.Xml.Serialization.XmlRootAttribute("DSCRMCache")]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.DataSet")]
    public partial class DSCRMCache : global::System.Data.DataSet {
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class CRMDataTable : global::System.Data.TypedTableBase<CRMRow> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            internal void InitVars() {
                this.columnAccount = ((global::System.Data.DataColumn)(base.Columns["Account"]));
                this.columnMD5 = ((global::System.Data.DataColumn)(base.Columns["MD5"]));
                this.columnIv = ((global::System.Data.DataColumn)(base.Columns["Iv"]));
                this.columnSalt = ((global::System.Data.DataColumn)(base.Columns["Salt"]));
                this.columnNickName = ((global::System.Data.DataColumn)(base.Columns["NickName"]));
                this.columnHeadImgUrl = ((global::System.Data.DataColumn)(base.Columns["HeadImgUrl"]));
                this.columnPhoneNumber = ((global::System.Data.DataColumn)(base.Columns["PhoneNumber"]));
                this.columnRemarkName = ((global::System.Data.DataColumn)(base.Columns["RemarkName"]));
                this.columnPYInitial = ((global::System.Data.DataColumn)(base.Columns["PYInitial"]));
                this.columnQuanPin = ((global::System.Data.DataColumn)(base.Columns["QuanPin"]));
                this.columnSex = ((global::System.Data.DataColumn)(base.Columns["Sex"]));
                this.columnCity = ((global::System.Data.DataColumn)(base.Columns["City"]));
                this.columnProvince = ((global::System.Data.DataColumn)(base.Columns["Province"]));
                this.columnAlias = ((global::System.Data.DataColumn)(base.Columns["Alias"]));
                this.columnSignature = ((global::System.Data.DataColumn)(base.Columns["Signature"]));
                this.columnSnsBgimgId = ((global::System.Data.DataColumn)(base.Columns["SnsBgimgId"]));
                this.columnChatRoomNotify = ((global::System.Data.DataColumn)(base.Columns["ChatRoomNotify"]));
                this.columnChatRoomMemberCount = ((global::System.Data.DataColumn)(base.Columns["ChatRoomMemberCount"]));
                this.columnMemberList = ((global::System.Data.DataColumn)(base.Columns["MemberList"]));
                this.columnCountry = ((global::System.Data.DataColumn)(base.Columns["Country"]));
                this.columnStatus = ((global::System.Data.DataColumn)(base.Columns["Status"]));
                this.columnVerifyFlag = ((global::System.Data.DataColumn)(base.Columns["VerifyFlag"]));
                this.columnIsOwner = ((global::System.Data.DataColumn)(base.Columns["IsOwner"]));
                this.columnAttrStatus = ((global::System.Data.DataColumn)(base.Columns["AttrStatus"]));
                this.columnSnsUserinfo = ((global::System.Data.DataColumn)(base.Columns["SnsUserinfo"]));
                this.columnModifyTime = ((global::System.Data.DataColumn)(base.Columns["ModifyTime"]));
                this.columnCreateTime = ((global::System.Data.DataColumn)(base.Columns["CreateTime"]));
                this.columnKeyWord = ((global::System.Data.DataColumn)(base.Columns["KeyWord"]));
                this.columnWechatUuId = ((global::System.Data.DataColumn)(base.Columns["WechatUuId"]));
                this.columnWechatAlias = ((global::System.Data.DataColumn)(base.Columns["WechatAlias"]));
                this.columnVerifyUserTicket = ((global::System.Data.DataColumn)(base.Columns["VerifyUserTicket"]));
                this.columnVerifyContent = ((global::System.Data.DataColumn)(base.Columns["VerifyContent"]));
                this.columnHoldUserStrAdd = ((global::System.Data.DataColumn)(base.Columns["HoldUserStrAdd"]));
                this.columnHoldUserStrRemove = ((global::System.Data.DataColumn)(base.Columns["HoldUserStrRemove"]));
                this.columnVerifyUserList = ((global::System.Data.DataColumn)(base.Columns["VerifyUserList"]));
                this.columnSNSFlag = ((global::System.Data.DataColumn)(base.Columns["SNSFlag"]));
                this.columnAttrStatus369 = ((global::System.Data.DataColumn)(base.Columns["AttrStatus369"]));
                this.columnVerifyUserRemark = ((global::System.Data.DataColumn)(base.Columns["VerifyUserRemark"]));
                this.columnHoldChatRoomUserName = ((global::System.Data.DataColumn)(base.Columns["HoldChatRoomUserName"]));
                this.columnHoldUserStrMemberCount = ((global::System.Data.DataColumn)(base.Columns["HoldUserStrMemberCount"]));
                this.columnOpenIMAppid = ((global::System.Data.DataColumn)(base.Columns["OpenIMAppid"]));
                this.columnOwnerWeChatUUId = ((global::System.Data.DataColumn)(base.Columns["OwnerWeChatUUId"]));
                this.columnOpenIMAcctType = ((global::System.Data.DataColumn)(base.Columns["OpenIMAcctType"]));
                this.columnIsManual = ((global::System.Data.DataColumn)(base.Columns["IsManual"]));
                this.columnDeleteFlag = ((global::System.Data.DataColumn)(base.Columns["DeleteFlag"]));
                this.columnOwnerWeChatAlia = ((global::System.Data.DataColumn)(base.Columns["OwnerWeChatAlia"]));
                this.columnUploadStatus = ((global::System.Data.DataColumn)(base.Columns["UploadStatus"]));
                this.columnUploadTime = ((global::System.Data.DataColumn)(base.Columns["UploadTime"]));
                this.columnUploadMsg = ((global::System.Data.DataColumn)(base.Columns["UploadMsg"]));
            }
        }
    }
}
