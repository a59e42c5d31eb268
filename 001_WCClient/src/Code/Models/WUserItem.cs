/*
 * Carries a user record of four values (uin, nickname, remarkname and status) through plain
 * get/set properties with no validation or change notification.
 */
using System.Diagnostics;

namespace WCClient.Code.Models
{
    public class WUserItem
    {
        /// <summary>
        /// Each backing field is hidden from debugger variable windows, so only the matching public
        /// property appears and no value shows twice.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _uin;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nickname;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _remarkname;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _status;

        public string uin
        {
            get
            {
                return this._uin;
            }
            set
            {
                this._uin = value;
            }
        }

        public string nickname
        {
            get
            {
                return this._nickname;
            }
            set
            {
                this._nickname = value;
            }
        }

        public string remarkname
        {
            get
            {
                return this._remarkname;
            }
            set
            {
                this._remarkname = value;
            }
        }

        public int status
        {
            get
            {
                return this._status;
            }
            set
            {
                this._status = value;
            }
        }

        /// <summary>
        /// Leaves the three strings null and status 0 until they are set, so readers must handle
        /// null names.
        /// </summary>
        public WUserItem()
        {
        }
    }
}
