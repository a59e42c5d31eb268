/*
 * Holds one row of per-operator appraisal statistics: an operator name, a chat count, a score
 * count, a rate kept as text, and separate counts for good, general and bad scores. Each property
 * only reads or writes its own private field with no checks, so nulls and any int value, negatives
 * included, are stored as given.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;


namespace WCClient.Code.Models
{
    public class StatisticsAppraiseItem
    {
        /// <summary>
        /// Every backing field is hidden from debugger variable windows, so a debugger lists each
        /// value once, under its property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _operatorName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _chatCount;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _scoreCount;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _scoreRate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _scoreGood;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _scoreGeneral;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _scoreBad;
        public string operatorname
        {
            // Every accessor carries NoInlining, so the JIT keeps each get and set as a real
            // method call instead of folding it into the caller.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _operatorName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _operatorName = value;
            }
        }
        public int chatcount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _chatCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _chatCount = value;
            }
        }
        public int scorecount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _scoreCount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _scoreCount = value;
            }
        }
        /// <summary>
        /// The rate is plain text and is never derived from the counts here; whatever string a
        /// caller sets, even null, comes back unchanged.
        /// </summary>
        public string scorerate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _scoreRate;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _scoreRate = value;
            }
        }
        /// <summary>
        /// The good, general and bad counts are independent of one another and of scorecount:
        /// setting 3, 1 and 0 with scorecount 10 keeps all four values as set.
        /// </summary>
        public int scoregood
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _scoreGood;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _scoreGood = value;
            }
        }
        public int scoregeneral
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _scoreGeneral;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _scoreGeneral = value;
            }
        }
        public int scorebad
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _scoreBad;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _scoreBad = value;
            }
        }
    }
}
