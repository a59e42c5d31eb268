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
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            internal void InitVars() {
                this.columnId = base.Columns["Id"];
                this.columnUin = base.Columns["Uin"];
                this.columnUserName = base.Columns["UserName"];
                this.columnNickName = base.Columns["NickName"];
                this.columnRemarkName = base.Columns["RemarkName"];
                this.columnRemarkPYInitial = base.Columns["RemarkPYInitial"];
                this.columnRemarkPYQuanPin = base.Columns["RemarkPYQuanPin"];
                this.columnFirstInitial = base.Columns["FirstInitial"];
                this.columnPYInitial = base.Columns["PYInitial"];
                this.columnPYQuanPin = base.Columns["PYQuanPin"];
                this.columnImgFlag = base.Columns["ImgFlag"];
                this.columnImgStatus = base.Columns["ImgStatus"];
                this.columnSmallHeadImgUrl = base.Columns["SmallHeadImgUrl"];
                this.columnMaxHeadImgUrl = base.Columns["MaxHeadImgUrl"];
                this.columnHeadImgMd5 = base.Columns["HeadImgMd5"];
                this.columnHeadImgUrl = base.Columns["HeadImgUrl"];
                this.columnContactFlag = base.Columns["ContactFlag"];
                this.columnMemberId = base.Columns["MemberId"];
                this.columnMemberCount = base.Columns["MemberCount"];
                this.columnMemberList = base.Columns["MemberList"];
                this.columnBrandFlag = base.Columns["BrandFlag"];
                this.columnAppAccountFlag = base.Columns["AppAccountFlag"];
                this.columnExtFlag = base.Columns["ExtFlag"];
                this.columnAttrStatus = base.Columns["AttrStatus"];
                this.columnStarFriend = base.Columns["StarFriend"];
                this.columnSameFriend = base.Columns["SameFriend"];
                this.columnAliasName = base.Columns["AliasName"];
                this.columnChatRoomOwner = base.Columns["ChatRoomOwner"];
                this.columnCertInfoHead = base.Columns["CertInfoHead"];
                this.columnCertInfoText = base.Columns["CertInfoText"];
                this.columnCertificationFlag = base.Columns["CertificationFlag"];
                this.columnBaseSignature = base.Columns["BaseSignature"];
                this.columnAreaCode = base.Columns["AreaCode"];
                this.columnProvince = base.Columns["Province"];
                this.columnCity = base.Columns["City"];
                this.columnSignature = base.Columns["Signature"];
                this.columnExtSignature = base.Columns["ExtSignature"];
                this.columnLabelList = base.Columns["LabelList"];
                this.columnSnsUrl = base.Columns["SnsUrl"];
                this.columnOfficialVerifyInfo = base.Columns["OfficialVerifyInfo"];
                this.columnIsShared = base.Columns["IsShared"];
                this.columnSex = base.Columns["Sex"];
                this.columnType = base.Columns["Type"];
                this.columnBusiness = base.Columns["Business"];
            }
        }
    }
}
