using System.Data;
using WCClient.Code.Models;

namespace WCClient.Code.DS
{
    /// <summary>Operators of the account, their roles and groups.</summary>
    public class DSOperatorCache : DataSet
    {
        public OperatorsDataTable Operators { get; private set; }
        public OperatorRolesDataTable OperatorRoles { get; private set; }
        public OperatorGroupsDataTable OperatorGroups { get; private set; }

        public DSOperatorCache() : base("DSOperatorCache")
        {
            Tables.Add(Operators = new OperatorsDataTable());
            Tables.Add(OperatorRoles = new OperatorRolesDataTable());
            Tables.Add(OperatorGroups = new OperatorGroupsDataTable());
        }

        public class OperatorsDataTable : CacheTable
        {
            public OperatorsDataTable() : base("Operators", "operatorid", typeof(DummyOperatorItem), typeof(OperatorItem), typeof(SimpleOperatorItem), typeof(OperatorBaseInfo)) { }
            public DataRow FindByoperatorid(long operatorid) { return FindByKey(operatorid); }
        }

        public class OperatorRolesDataTable : CacheTable
        {
            public OperatorRolesDataTable() : base("OperatorRoles", "roleid", typeof(RoleItem)) { }
            public DataRow FindByroleid(long roleid) { return FindByKey(roleid); }
        }

        public class OperatorGroupsDataTable : CacheTable
        {
            public OperatorGroupsDataTable() : base("OperatorGroups", "groupid", typeof(OperatorGroupItem)) { }
            public DataRow FindBygroupid(long groupid) { return FindByKey(groupid); }
        }
    }
}
