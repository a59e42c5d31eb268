/*
 * Holds five integer counters (waitme, ccme, waitallot, waitreply and processing) as settable
 * properties. A setter stores any int, including a negative one, and no counter is computed from
 * the others.
 */
using System.Diagnostics;

namespace WCClient.Code.Models
{
    public class WorkOrderCount
    {
        /// <summary>
        /// Each backing field carries DebuggerBrowsable Never, so the debugger lists only the
        /// properties and not each counter twice.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _waitme;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _ccme;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _waitallot;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _waitreply;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _processing;

        public int waitme
        {
            get
            {
                return this._waitme;
            }
            set
            {
                this._waitme = value;
            }
        }

        public int ccme
        {
            get
            {
                return this._ccme;
            }
            set
            {
                this._ccme = value;
            }
        }

        public int waitallot
        {
            get
            {
                return this._waitallot;
            }
            set
            {
                this._waitallot = value;
            }
        }

        public int waitreply
        {
            get
            {
                return this._waitreply;
            }
            set
            {
                this._waitreply = value;
            }
        }

        public int processing
        {
            get
            {
                return this._processing;
            }
            set
            {
                this._processing = value;
            }
        }

        /// <summary>
        /// All counters start at 0, so an instance that is never filled reads as all zeros rather
        /// than as missing data.
        /// </summary>
        public WorkOrderCount()
        {
        }
    }
}
