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
        public partial class TransferSessionRow : global::System.Data.DataRow {
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetTable(
              global::System.Object a) {
                return ((global::System.Data.DataRow)a).Table;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetSessionIdColumn(global::System.Object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.TransferSessionDataTable)a).
                    sessionidColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetValue(
              global::System.Object a,
              global::System.Object b) {
                return ((global::System.Data.DataRow)a)[(global::System.Data.DataColumn)b];
                
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void SetValue(
              global::System.Object a,
              global::System.Object b,
              global::System.Object c) {
              ((global::System.Data.DataRow)a)[(global::System.Data.DataColumn)b] =
                c;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetVisitorIdColumn(
              global::System.Object a) {
              return
                ((global::WCClient.Code.DS.DSSessionCache.TransferSessionDataTable)a).
                  visitoridColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetLocalizedMessage(int a) {
              return
                global::StringTable.ResourceLookup.GetString(a);
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetVisitorNameColumn(
              global::System.Object a) {
              return
                ((global::WCClient.Code.DS.DSSessionCache.TransferSessionDataTable)a).
                  visitornameColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetLastTransferTimeColumn(
              global::System.Object a) {
              return
                ((global::WCClient.Code.DS.DSSessionCache.TransferSessionDataTable)a).
                  lasttransfertimeColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetLastTransferOperatorIdColumn(
              global::System.Object a) {
              return
                ((global::WCClient.Code.DS.DSSessionCache.TransferSessionDataTable)a).
                  lasttransferoperatoridColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetOperatorNameColumn(
              global::System.Object a) {
              return
                ((global::WCClient.Code.DS.DSSessionCache.TransferSessionDataTable)a).
                  operatornameColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static global::System.Object GetTransferRemarkColumn(
              global::System.Object a) {
              return
                ((global::WCClient.Code.DS.DSSessionCache.TransferSessionDataTable)a).
                  transferremarkColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsNull2(
              global::System.Object a,
              global::System.Object b) {
              return ((global::System.Data.DataRow)a).IsNull(
                (global::System.Data.DataColumn)b);
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public long sessionid {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    return ((long)(GetValue(this, GetSessionIdColumn(tableTransferSession))));
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetSessionIdColumn(tableTransferSession), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string visitorid {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetVisitorIdColumn(tableTransferSession))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(478850))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetVisitorIdColumn(tableTransferSession), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string visitorname {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetVisitorNameColumn(tableTransferSession))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(478938))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetVisitorNameColumn(tableTransferSession), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public System.DateTime lasttransfertime {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((global::System.DateTime)(GetValue(this, GetLastTransferTimeColumn(tableTransferSession))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479030))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetLastTransferTimeColumn(tableTransferSession), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public long lasttransferoperatorid {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((long)(GetValue(this, GetLastTransferOperatorIdColumn(tableTransferSession))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479132))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetLastTransferOperatorIdColumn(tableTransferSession), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string operatorname {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetOperatorNameColumn(tableTransferSession))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479246))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetOperatorNameColumn(tableTransferSession), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string transferremark {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetTransferRemarkColumn(tableTransferSession))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479340))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetTransferRemarkColumn(tableTransferSession), value);
                }
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public bool IsvisitoridNull() {
                return IsNull2(this, GetVisitorIdColumn(tableTransferSession));
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void SetvisitoridNull() {
                SetValue(this, GetVisitorIdColumn(tableTransferSession), global::System.Convert.DBNull);
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public bool IsvisitornameNull() {
                return IsNull2(this, GetVisitorNameColumn(tableTransferSession));
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void SetvisitornameNull() {
                SetValue(this, GetVisitorNameColumn(tableTransferSession), global::System.Convert.DBNull);
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public bool IslasttransfertimeNull() {
                return IsNull2(this, GetLastTransferTimeColumn(tableTransferSession));
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void SetlasttransfertimeNull() {
                SetValue(this, GetLastTransferTimeColumn(tableTransferSession), global::System.Convert.DBNull);
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public bool IslasttransferoperatoridNull() {
                return IsNull2(this, GetLastTransferOperatorIdColumn(tableTransferSession));
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void SetlasttransferoperatoridNull() {
                SetValue(this, GetLastTransferOperatorIdColumn(tableTransferSession), global::System.Convert.DBNull);
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public bool IsoperatornameNull() {
                return IsNull2(this, GetOperatorNameColumn(tableTransferSession));
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void SetoperatornameNull() {
                SetValue(this, GetOperatorNameColumn(tableTransferSession), global::System.Convert.DBNull);
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public bool IstransferremarkNull() {
                return IsNull2(this, GetTransferRemarkColumn(tableTransferSession));
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public void SettransferremarkNull() {
                SetValue(this, GetTransferRemarkColumn(tableTransferSession), global::System.Convert.DBNull);
            }
        }
        
        public partial class ChatSessionRow : global::System.Data.DataRow {
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetCountryColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    countryColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetProvinceColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    provinceColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetCityColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    cityColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetBlockColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    blockColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetBlockExpireTimeColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    blockexpiretimeColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetLastMsgTimeColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    lastmsgtimeColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetLastCloudTaskTimeColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    lastcloudtasktimeColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetUnsubscribeColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    unsubscribeColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetCTagColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    ctagColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetUnionIdColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    unionidColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetUnreadColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    unreadColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetTagIdListColumn(object a) {
                return
                  ((global::WCClient.Code.DS.DSSessionCache.ChatSessionDataTable)a).
                    tagid_listColumn;
            }
            
            [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsColumnNull(object a, object b) {
                return ((global::System.Data.DataRow)a).IsNull(
                  (global::System.Data.DataColumn)b);
            }
        }
        
        public partial class CloudTaskRow : global::System.Data.DataRow {
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string id {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    return ((string)(GetValue(this, GetIdColumn(tableCloudTask))));
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetIdColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public int kind {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((int)(GetValue(this, GetKindColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479438))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetKindColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public long accountid {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((long)(GetValue(this, GetAccountIdColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479504))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetAccountIdColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string appid {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetAppIdColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479580))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetAppIdColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public int apptype {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((int)(GetValue(this, GetAppTypeColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479648))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetAppTypeColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public System.DateTime createtime {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((global::System.DateTime)(GetValue(this, GetCreateTimeColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479720))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetCreateTimeColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public int status {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((int)(GetValue(this, GetStatusColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479798))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetStatusColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string weekdays {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetWeekdaysColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479868))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetWeekdaysColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string daytime {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetDayTimeColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(479942))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetDayTimeColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string runtime {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetRunTimeColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(480014))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetRunTimeColumn(tableCloudTask), value);
                }
            }
            
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Data.Design.TypedDataSetGenerator", "4.0.0.0")]
            public string lastrundate {
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                get {
                    try {
                        return ((string)(GetValue(this, GetLastRunDateColumn(tableCloudTask))));
                    }
                    catch (global::System.InvalidCastException e) {
                        throw new global::System.Data.StrongTypingException(((string)(GetLocalizedMessage(480086))), e);
                    }
                }
                [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
                set {
                    SetValue(this, GetLastRunDateColumn(tableCloudTask), value);
                }
            }
        }
    }
}

#pragma warning restore 1591
