/*
 * Carries one notification as settable properties. The constructor gives each instance a fresh id
 * string, while every other field, including createtime and ticks, stays at its default until
 * assigned. The sender is a single string plus an int senderid, but receivers and receiverids are
 * both plain strings. Any list format inside them depends on the code that fills them.
 */
using System;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Models
{
    public class NotificationItem
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NotificationItem()
        {
            // Guid.NewGuid().ToString() gives the 36-character hyphenated form, so separately
            // built items get distinct ids unless one is overwritten through the public setter.
            this.id = Guid.NewGuid().ToString();
        }

        public string content { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int contenttype { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string other { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int kind { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string sender { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int senderid { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string receivers { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string receiverids { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string title { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int remind { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string remark { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public int read { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string reads { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// createtime is not set in the constructor, so an unassigned item reports
        /// DateTime.MinValue.
        /// </summary>
        public DateTime createtime { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        public string id { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// ticks stays 0 unless assigned. It is not derived from createtime anywhere in this class,
        /// so the two can disagree.
        /// </summary>
        public long ticks { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// isdel is a plain int, so a new item starts at 0 until set.
        /// </summary>
        public int isdel { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
    }
}
