/*
 * Stores one work order message as eleven settable properties, each a direct pass-through to a
 * backing field with no checks, conversion or cross-field logic. The msgtype, replytype and
 * contenttype codes are raw ints whose allowed values are not enforced here. The class declares no
 * constructor, so a new instance has null strings, zero numbers and DateTime.MinValue for
 * createtime.
 */
using System;
using System.Diagnostics;

namespace WCClient.Code.Models
{
    public class WorkOrderMessageItem
    {
        /// <summary>
        /// Like every backing field here, this one is hidden from debugger windows, so watch views
        /// show each value once, through its property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime _createtime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _id;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _orderid;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _sender;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _receiver;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _msgtype;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _replytype;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _contenttype;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _content;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _other;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long _ticks;

        /// <summary>
        /// Setting createtime leaves ticks unchanged, and the reverse also holds; the two are
        /// stored separately, so callers that rely on both must set both.
        /// </summary>
        public DateTime createtime
        {
            get
            {
                return this._createtime;
            }
            set
            {
                this._createtime = value;
            }
        }

        public long id
        {
            get
            {
                return this._id;
            }
            set
            {
                this._id = value;
            }
        }

        public long orderid
        {
            get
            {
                return this._orderid;
            }
            set
            {
                this._orderid = value;
            }
        }

        public string sender
        {
            get
            {
                return this._sender;
            }
            set
            {
                this._sender = value;
            }
        }

        public string receiver
        {
            get
            {
                return this._receiver;
            }
            set
            {
                this._receiver = value;
            }
        }

        /// <summary>
        /// No range check is made here: any int is stored, so an unknown code passes through
        /// unchanged.
        /// </summary>
        public int msgtype
        {
            get
            {
                return this._msgtype;
            }
            set
            {
                this._msgtype = value;
            }
        }

        public int replytype
        {
            get
            {
                return this._replytype;
            }
            set
            {
                this._replytype = value;
            }
        }

        public int contenttype
        {
            get
            {
                return this._contenttype;
            }
            set
            {
                this._contenttype = value;
            }
        }

        public string content
        {
            get
            {
                return this._content;
            }
            set
            {
                this._content = value;
            }
        }

        /// <summary>
        /// The value is kept as an unparsed string, and nothing in this class reads or interprets
        /// it.
        /// </summary>
        public string other
        {
            get
            {
                return this._other;
            }
            set
            {
                this._other = value;
            }
        }

        public long ticks
        {
            get
            {
                return this._ticks;
            }
            set
            {
                this._ticks = value;
            }
        }
    }
}
