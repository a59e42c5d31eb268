/*
 * Holds one bound app record as plain settable properties with no validation. The constructor
 * presets kind and createtime. Every other property starts at its type's default, null for strings
 * and 0 for ints, until a caller assigns it. Each accessor is marked so the JIT does not inline
 * it.
 */
using System;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Models
{
    public class MPBindItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MPBindItem()
        {
            // kind starts at 1 rather than 0, so a record built without setting it still carries 1
            // until a caller overwrites it.
            this.kind = 1;
            // DateTime.Now is local time read when the object is built. An instance created at
            // 09:00 keeps 09:00 unless createtime is reassigned later.
            this.createtime = DateTime.Now;
        }

        public string appid { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int apptype { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string nickname { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string headimgurl { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string username { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string principal_name { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string @alias { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int verify_type_info { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public DateTime createtime { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int kind { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string secret { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
    }
}
