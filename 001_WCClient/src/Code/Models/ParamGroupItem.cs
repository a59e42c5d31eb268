/*
 * Describes one parameter group with an id, name, remark and ordering number. Only kind gets a
 * non-default starting value.
 */
using System.Runtime.CompilerServices;

namespace WCClient.Code.Models
{
    public class ParamGroupItem
    {
        public long groupid { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int kind { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string groupname { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string remark { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int seq { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParamGroupItem()
        {
            // kind defaults to 1, while groupid and seq start at 0 and the strings start as null.
            this.kind = 1;
        }
    }
}
