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
        public partial class FriendDataTable : global::System.Data.TypedTableBase<FriendRow> {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
            private void InitClass() {
                this.columnUserName = new global::System.Data.DataColumn("UserName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserName);
                this.columnNickName = new global::System.Data.DataColumn("NickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickName);
                this.columnAlias = new global::System.Data.DataColumn("Alias", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAlias);
                this.columnConRemark = new global::System.Data.DataColumn("ConRemark", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnConRemark);
                this.columntag = new global::System.Data.DataColumn("tag", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntag);
                this.columnPYQmoment = new global::System.Data.DataColumn("PYQ_moment", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPYQmoment);
                this.columnWdadmire = new global::System.Data.DataColumn("Wd_admire", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWdadmire);
                this.columneFriend = new global::System.Data.DataColumn("eFriend", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columneFriend);
                this.columnCoimg = new global::System.Data.DataColumn("Co_img", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCoimg);
                this.columnDimg = new global::System.Data.DataColumn("D_img", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDimg);
                this.columnsignature = new global::System.Data.DataColumn("signature", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsignature);
                this.columnDetailimg = new global::System.Data.DataColumn("Detail_img", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnDetailimg);
                this.columnCountry = new global::System.Data.DataColumn("Country", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCountry);
                this.columnProvince = new global::System.Data.DataColumn("Province", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnProvince);
                this.columnCity = new global::System.Data.DataColumn("City", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCity);
                this.columnSource = new global::System.Data.DataColumn("Source", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSource);
                this.columnST = new global::System.Data.DataColumn("ST", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnST);
                this.columndesc = new global::System.Data.DataColumn("desc", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columndesc);
                this.columnsnsflag = new global::System.Data.DataColumn("sns_flag", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsnsflag);
                this.columnsnsbg = new global::System.Data.DataColumn("sns_bg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsnsbg);
                this.columnMGR = new global::System.Data.DataColumn("MGR", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMGR);
                this.columnMID = new global::System.Data.DataColumn("MID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMID);
                this.columnMBDNUM = new global::System.Data.DataColumn("MBDNUM", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMBDNUM);
                this.columnMBDLIST = new global::System.Data.DataColumn("MBDLIST", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMBDLIST);
                this.columnWDTOP = new global::System.Data.DataColumn("WDTOP", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnWDTOP);
                this.columnhb = new global::System.Data.DataColumn("hb", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnhb);
                this.columnproof = new global::System.Data.DataColumn("proof", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnproof);
                this.columnATTR = new global::System.Data.DataColumn("ATTR", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnATTR);
                this.columnPluseATTR = new global::System.Data.DataColumn("PluseATTR", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnPluseATTR);
                this.columnALL = new global::System.Data.DataColumn("ALL", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnALL);
                this.columnC_remark = new global::System.Data.DataColumn("C_remark", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnC_remark);
                this.columnop = new global::System.Data.DataColumn("op", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnop);
                this.columnymq1 = new global::System.Data.DataColumn("ymq1", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnymq1);
                this.columnymq2 = new global::System.Data.DataColumn("ymq2", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnymq2);
                this.columncz = new global::System.Data.DataColumn("cz", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncz);
                this.columnNUM = new global::System.Data.DataColumn("NUM", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNUM);
                this.columnATTRNUM = new global::System.Data.DataColumn("ATTRNUM", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnATTRNUM);
                this.columnQR = new global::System.Data.DataColumn("QR", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQR);
                this.columnQnum = new global::System.Data.DataColumn("Qnum", typeof(byte), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnQnum);
                this.columnP_tel = new global::System.Data.DataColumn("P_tel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnP_tel);
                this.columnADD_MID = new global::System.Data.DataColumn("ADD_MID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnADD_MID);
                this.columnMID_ADD = new global::System.Data.DataColumn("MID_ADD", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMID_ADD);
                this.columnMID_NAME = new global::System.Data.DataColumn("MID_NAME", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMID_NAME);
                this.columnTimeSpan = new global::System.Data.DataColumn("TimeSpan", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTimeSpan);
                this.columnUpdateTime = new global::System.Data.DataColumn("UpdateTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUpdateTime);
                this.columnLV = new global::System.Data.DataColumn("LV", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLV);
                this.columnET = new global::System.Data.DataColumn("ET", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnET);
                this.columnFBID = new global::System.Data.DataColumn("FBID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFBID);
                this.columnFBIDNick = new global::System.Data.DataColumn("FBID_Nick", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFBIDNick);
                this.columnsns_upl = new global::System.Data.DataColumn("sns_upl", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsns_upl);
                this.columnUserUpdate = new global::System.Data.DataColumn("UserUpdate", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserUpdate);
                this.columnff = new global::System.Data.DataColumn("ff", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnff);
                this.columntf = new global::System.Data.DataColumn("tf", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntf);
                this.columnq = new global::System.Data.DataColumn("q", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnq);
                this.columnmgType = new global::System.Data.DataColumn("mgType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmgType);
                this.columnsex = new global::System.Data.DataColumn("sex", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnsex);
                this.columncc = new global::System.Data.DataColumn("cc", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columncc);
                this.columntel = new global::System.Data.DataColumn("tel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntel);
                this.columnmgpre = new global::System.Data.DataColumn("mgpre", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnmgpre);
                this.columntg = new global::System.Data.DataColumn("tg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntg);
                this.columnfs = new global::System.Data.DataColumn("fs", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnfs);
                this.columntimelab = new global::System.Data.DataColumn("timelab", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntimelab);
                this.columntingstr = new global::System.Data.DataColumn("tingstr", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntingstr);
                this.columnTancRet = new global::System.Data.DataColumn("TancRet", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTancRet);
                this.columnITACnet = new global::System.Data.DataColumn("ITACnet", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnITACnet);
                this.columnCRCnet = new global::System.Data.DataColumn("CRCnet", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCRCnet);
                this.columnOIDnet = new global::System.Data.DataColumn("OIDnet", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOIDnet);
                this.columntabVer = new global::System.Data.DataColumn("tabVer", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columntabVer);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
            private void InitVars() {
                this.columnUserName = base.Columns["UserName"];
                this.columnNickName = base.Columns["NickName"];
                this.columnAlias = base.Columns["Alias"];
                this.columnConRemark = base.Columns["ConRemark"];
                this.columntag = base.Columns["tag"];
                this.columnPYQmoment = base.Columns["PYQ_moment"];
                this.columnWdadmire = base.Columns["Wd_admire"];
                this.columneFriend = base.Columns["eFriend"];
                this.columnCoimg = base.Columns["Co_img"];
                this.columnDimg = base.Columns["D_img"];
                this.columnsignature = base.Columns["signature"];
                this.columnDetailimg = base.Columns["Detail_img"];
                this.columnCountry = base.Columns["Country"];
                this.columnProvince = base.Columns["Province"];
                this.columnCity = base.Columns["City"];
                this.columnSource = base.Columns["Source"];
                this.columnST = base.Columns["ST"];
                this.columndesc = base.Columns["desc"];
                this.columnsnsflag = base.Columns["sns_flag"];
                this.columnsnsbg = base.Columns["sns_bg"];
                this.columnMGR = base.Columns["MGR"];
                this.columnMID = base.Columns["MID"];
                this.columnMBDNUM = base.Columns["MBDNUM"];
                this.columnMBDLIST = base.Columns["MBDLIST"];
                this.columnWDTOP = base.Columns["WDTOP"];
                this.columnhb = base.Columns["hb"];
                this.columnproof = base.Columns["proof"];
                this.columnATTR = base.Columns["ATTR"];
                this.columnPluseATTR = base.Columns["PluseATTR"];
                this.columnALL = base.Columns["ALL"];
                this.columnC_remark = base.Columns["C_remark"];
                this.columnop = base.Columns["op"];
                this.columnymq1 = base.Columns["ymq1"];
                this.columnymq2 = base.Columns["ymq2"];
                this.columncz = base.Columns["cz"];
                this.columnNUM = base.Columns["NUM"];
                this.columnATTRNUM = base.Columns["ATTRNUM"];
                this.columnQR = base.Columns["QR"];
                this.columnQnum = base.Columns["Qnum"];
                this.columnP_tel = base.Columns["P_tel"];
                this.columnADD_MID = base.Columns["ADD_MID"];
                this.columnMID_ADD = base.Columns["MID_ADD"];
                this.columnMID_NAME = base.Columns["MID_NAME"];
                this.columnTimeSpan = base.Columns["TimeSpan"];
                this.columnUpdateTime = base.Columns["UpdateTime"];
                this.columnLV = base.Columns["LV"];
                this.columnET = base.Columns["ET"];
                this.columnFBID = base.Columns["FBID"];
                this.columnFBIDNick = base.Columns["FBID_Nick"];
                this.columnsns_upl = base.Columns["sns_upl"];
                this.columnUserUpdate = base.Columns["UserUpdate"];
                this.columnff = base.Columns["ff"];
                this.columntf = base.Columns["tf"];
                this.columnq = base.Columns["q"];
                this.columnmgType = base.Columns["mgType"];
                this.columnsex = base.Columns["sex"];
                this.columncc = base.Columns["cc"];
                this.columntel = base.Columns["tel"];
                this.columnmgpre = base.Columns["mgpre"];
                this.columntg = base.Columns["tg"];
                this.columnfs = base.Columns["fs"];
                this.columntimelab = base.Columns["timelab"];
                this.columntingstr = base.Columns["tingstr"];
                this.columnTancRet = base.Columns["TancRet"];
                this.columnITACnet = base.Columns["ITACnet"];
                this.columnCRCnet = base.Columns["CRCnet"];
                this.columnOIDnet = base.Columns["OIDnet"];
                this.columntabVer = base.Columns["tabVer"];
            }
        }
        
        /// <summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class ChatSessionDataTable : global::System.Data.TypedTableBase<ChatSessionRow> {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitClass() {
                this.columnSUserName = new global::System.Data.DataColumn("SUserName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSUserName);
                this.columnSNickName = new global::System.Data.DataColumn("SNickName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSNickName);
                this.columnHeadImg = new global::System.Data.DataColumn("HeadImg", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHeadImg);
                this.columnContent = new global::System.Data.DataColumn("Content", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnContent);
                this.columnNotReadCount = new global::System.Data.DataColumn("NotReadCount", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNotReadCount);
                this.columnUserType = new global::System.Data.DataColumn("UserType", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUserType);
                this.columnUpdateTime = new global::System.Data.DataColumn("UpdateTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUpdateTime);
                this.columnUpdateTime_1 = new global::System.Data.DataColumn("UpdateTime_1", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnUpdateTime_1);
                this.columnIsTop = new global::System.Data.DataColumn("IsTop", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsTop);
                this.columnIsForbid = new global::System.Data.DataColumn("IsForbid", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsForbid);
                this.columnCommunityID = new global::System.Data.DataColumn("CommunityID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCommunityID);
                this.columnCommunityName = new global::System.Data.DataColumn("CommunityName", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCommunityName);
                this.columnIsOpern = new global::System.Data.DataColumn("IsOpern", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsOpern);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnSUserName}, true));
                this.columnSUserName.AllowDBNull = false;
                this.columnSUserName.Unique = true;
                this.columnUpdateTime.ExtendedProperties.Add("Generator_UserColumnName", "UpdateTime");
                this.columnSNickName.AllowDBNull = false;
                this.columnCommunityID.ExtendedProperties.Add("Generator_UserColumnName", "CommunityID");
                this.columnCommunityName.ExtendedProperties.Add("Generator_UserColumnName", "CommunityName");
                this.columnIsOpern.ExtendedProperties.Add("Generator_UserColumnName", "IsOpern");
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "15.0.0.0")]
            private void InitVars() {
                this.columnSUserName = base.Columns["SUserName"];
                this.columnSNickName = base.Columns["SNickName"];
                this.columnHeadImg = base.Columns["HeadImg"];
                this.columnContent = base.Columns["Content"];
                this.columnNotReadCount = base.Columns["NotReadCount"];
                this.columnUserType = base.Columns["UserType"];
                this.columnUpdateTime = base.Columns["UpdateTime"];
                this.columnUpdateTime_1 = base.Columns["UpdateTime_1"];
                this.columnIsTop = base.Columns["IsTop"];
                this.columnIsForbid = base.Columns["IsForbid"];
                this.columnCommunityID = base.Columns["CommunityID"];
                this.columnCommunityName = base.Columns["CommunityName"];
                this.columnIsOpern = base.Columns["IsOpern"];
            }
        }
    }
}

#pragma warning restore 1591
