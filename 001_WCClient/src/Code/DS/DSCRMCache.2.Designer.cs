#pragma warning disable 1591

namespace WCClient.Code.DS {
    
    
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
        ///<summary>
        ///Represents the strongly named DataTable class.
        ///</summary>
        [global::System.Serializable()]
        [global::System.Xml.Serialization.XmlSchemaProviderAttribute("GetTypedTableSchema")]
        public partial class CRMDataTable : global::System.Data.TypedTableBase<CRMRow> {

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            private void InitClass() {
                this.columnYwid = new global::System.Data.DataColumn("ywid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnYwid);
                this.columnMemo = new global::System.Data.DataColumn("memo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnMemo);
                this.columnNickname = new global::System.Data.DataColumn("nickname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnNickname);
                this.columnYZM = new global::System.Data.DataColumn("yzm", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnYZM);
                this.columnTel = new global::System.Data.DataColumn("tel", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTel);
                this.columnJlly = new global::System.Data.DataColumn("jlly", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnJlly);
                this.columnGrzt = new global::System.Data.DataColumn("grzt", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnGrzt);
                this.columnAnzt = new global::System.Data.DataColumn("anzt", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAnzt);
                this.columnAnywmemo = new global::System.Data.DataColumn("anywmemo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAnywmemo);
                this.columnAnywname = new global::System.Data.DataColumn("anywname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAnywname);
                this.columnAnywurl = new global::System.Data.DataColumn("anywurl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnAnywurl);
                this.columnKHYID = new global::System.Data.DataColumn("KHYID", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnKHYID);
                this.columnKhjl = new global::System.Data.DataColumn("khjl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnKhjl);
                this.columnBtwmemo = new global::System.Data.DataColumn("btwmemo", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBtwmemo);
                this.columnBtwname = new global::System.Data.DataColumn("btwname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBtwname);
                this.columnBtwurl = new global::System.Data.DataColumn("btwurl", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnBtwurl);
                this.columnCwid = new global::System.Data.DataColumn("cwid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCwid);
                this.columnHyys = new global::System.Data.DataColumn("hyys", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHyys);
                this.columnYwym = new global::System.Data.DataColumn("ywym", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnYwym);
                this.columnSelectStatus = new global::System.Data.DataColumn("SelectStatus", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSelectStatus);
                this.columnYgid = new global::System.Data.DataColumn("ygid", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnYgid);
                this.columnOwner = new global::System.Data.DataColumn("Owner", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnOwner);
                this.columnZwsj = new global::System.Data.DataColumn("zwsj", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnZwsj);
                this.columnSwsj = new global::System.Data.DataColumn("swsj", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnSwsj);
                this.columnCreatename = new global::System.Data.DataColumn("createname", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreatename);
                this.columnExpirydate = new global::System.Data.DataColumn("expirydate", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnExpirydate);
                this.columnFromSystem = new global::System.Data.DataColumn("FromSystem", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnFromSystem);
                this.columnIsChanage = new global::System.Data.DataColumn("IsChanage", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsChanage);
                this.columnStatus = new global::System.Data.DataColumn("status", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnStatus);
                this.columnID = new global::System.Data.DataColumn("ID", typeof(int), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnID);
                this.columnCreateTime = new global::System.Data.DataColumn("createTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateTime);
                this.columnIsMyFriend = new global::System.Data.DataColumn("IsMyFriend", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsMyFriend);
                this.columnLastMsgTime = new global::System.Data.DataColumn("LastMsgTime", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnLastMsgTime);
                this.columnImgFilePath = new global::System.Data.DataColumn("ImgFilePath", typeof(string), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnImgFilePath);
                this.columnTimeHasClear = new global::System.Data.DataColumn("TimeHasClear", typeof(long), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnTimeHasClear);
                this.columnHideLast = new global::System.Data.DataColumn("HideLast", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnHideLast);
                this.columnIsFirst = new global::System.Data.DataColumn("IsFirst", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsFirst);
                this.columnCreateFromSelf = new global::System.Data.DataColumn("CreateFromSelf", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnCreateFromSelf);
                this.columnIsTransfer = new global::System.Data.DataColumn("IsTransfer", typeof(bool), null, global::System.Data.MappingType.Element);
                base.Columns.Add(this.columnIsTransfer);
                this.Constraints.Add(new global::System.Data.UniqueConstraint("Constraint1", new global::System.Data.DataColumn[] {
                                this.columnYwid}, true));
                this.columnYwid.AllowDBNull = false;
                this.columnYwid.Unique = true;
            }
        }
    }
}

#pragma warning restore 1591
