/*
 * Produces 64-bit numeric IDs in two ways: GetId returns a value built from a fresh Guid's bytes,
 * while GetId1 builds a Snowflake-style ID from three parts: milliseconds since twepoch, the two
 * 5-bit node IDs and a 12-bit counter within each millisecond. Every generator field is static, so
 * all instances and the Instance() singleton share one node configuration, one counter and one
 * last timestamp. Each constructor writes the node IDs through InitNode. GetId1 serializes callers
 * on syncRoot and updates lastTimestamp on each call to detect repeats within a millisecond.
 * GuidTo16String returns a hex string from Guid bytes and the local tick count.
 */
using System;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Common
{
    public class Snowflake
    {

        //开始时间截
        private static long twepoch = 687888001020L;

        //机器id所占的位数
        private static long workerIdBits = 5L;

        //数据标识id所占的位数
        private static long datacenterIdBits = 5L;

        //支持的最大机器id，结果是31 (这个移位算法可以很快的计算出几位二进制数所能表示的最大十进制数)
        public static long maxMachineId = -1L ^ -1L << (int)workerIdBits;

        //支持的最大数据标识id，结果是31
        private static long maxDatacenterId = -1L ^ -1L << (int)datacenterIdBits;

        //序列在id中占的位数
        private static long sequenceBits = 12L;

        //机器ID向左移12位
        private static long workerIdShift = sequenceBits;

        //数据标识id向左移17位(12+5)
        private static long dataCenterIdShift = sequenceBits + workerIdBits;

        //时间截向左移22位(5+5+12)
        private static long timestampLeftShift = sequenceBits + workerIdBits + datacenterIdBits;

        //生成序列的掩码，这里为4095 (0b111111111111=0xfff=4095)
        public static long sequenceMask = -1L ^ -1L << (int)sequenceBits;

        //工作机器ID(0~31)
        private static long workerId;

        //数据中心ID(0~31)
        private static long machineId;

        //毫秒内序列(0~4095)
        private static long sequence = 0L;

        //上次生成ID的时间截
        private static long lastTimestamp = -1L;

        //线程安全锁
        private static object syncRoot = new object();

        //单例实现
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Snowflake Instance()
        {
            if(instance == null)
            {
                if (instance == null)
                {
                    instance = new Snowflake();
                }
            }
            return instance;
        }

        /// <summary>
        /// Lazily created by Instance() through the parameterless constructor.
        /// </summary>
        static Snowflake instance;

        //构造函数
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Snowflake()
        {
            // Writes 0 as the machine ID. Passing -1 as datacenterId skips that branch in
            // InitNode, so the data-center part keeps whatever an earlier constructor stored, or
            // zero if none did.
            this.InitNode(0, -1);
        }

        /// <summary>
        /// 机器ID 0-31
        /// </summary>
        /// <param name="machineId">机器ID</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Snowflake(long machineId)
        {
            this.InitNode(machineId, -1);
        }

        /// <summary>
        /// 机器ID 0-31
        /// 数据标识id 0-31
        /// </summary>
        /// <param name="machineId">机器ID</param>
        /// <param name="datacenterId">数据标识id</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Snowflake(long machineId, long datacenterId)
        {
            this.InitNode(machineId, datacenterId);
        }

        /// <summary>
        /// A negative argument means leave that ID unchanged, and a value above 31 throws. The
        /// machineId argument is stored in static workerId and datacenterId in static machineId.
        /// Because both are static, constructing any instance changes the IDs produced by every
        /// existing instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitNode(long machineId, long datacenterId)
        {
            if (machineId >= 0)
            {
                if (machineId > maxMachineId)
                {
                    throw new Exception(string.Format("机器 ID 0-31"));
                }
                workerId = machineId;
            }
            if (datacenterId >= 0)
            {
                if (datacenterId > maxDatacenterId)
                {
                    throw new Exception(string.Format("数据标识ID 0-31"));
                }
                Snowflake.machineId = datacenterId;
            }
        }

        //获得系统当前毫秒数
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static long TimeGen()
        {
            // Milliseconds since the Unix epoch in UTC, truncated to a whole number.
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        //阻塞到下一个毫秒，直到获得新的时间戳
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static long TimeReGen(long lastTimestamp)
        {
            // Spins without sleeping until the clock moves past lastTimestamp.
            var timestamp = TimeGen();
            while (timestamp <= lastTimestamp) timestamp = TimeGen();
            return timestamp;
        }

        /// <summary>
        /// 获取id
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetId()
        {
            // Delegates to the Guid-based generator, so the result does not depend on time, the
            // node IDs or the sequence counter.
            return GuidToLongID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetId1()
        {
            lock (syncRoot)
            {
                //获取当前时间戳
                var timestamp = TimeGen();

                if (lastTimestamp == timestamp)
                {
                    // Example: at sequence 4095 within the same millisecond, 4096 & 4095 = 0,
                    // which signals that this millisecond's 4096 values are used up.
                    sequence = (sequence + 1) & sequenceMask;   //相当于sequence=(sequence+1)%4096

                    if (sequence == 0)
                    {
                        //当前时间戳等于最后一次生成的时间戳(?),获取一个新的时间戳

                        timestamp = TimeReGen(lastTimestamp);
                    }
                }
                else
                {
                    // A new millisecond restarts the counter at 0.
                    sequence = 0;
                }

                // Reached when the clock reads earlier than the last issued timestamp. The method
                // throws rather than issue a value that could repeat an earlier one.
                if (timestamp < lastTimestamp)
                {
                    throw new Exception("系统时钟回退,拒绝生成ID");
                }

                // Saved so the next call can compare against it and continue the sequence.
                lastTimestamp = timestamp;

                //移位并通过或运算拼到一起组成64位的ID
                return ((timestamp - twepoch) << (int)timestampLeftShift)  //当前时间毫秒数-起始时间毫秒数  然后将这个数左移22位
                    | (machineId << (int)dataCenterIdShift)   //机房ID左移17位
                    | (workerId << (int)workerIdShift)           //机器ID左移12位
                    | sequence;
            }
        }


        /// <summary>
        /// 生成16位GuidID
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GuidTo16String()
        {
            long i = 1;
            // Multiplies (byte + 1) over all 16 Guid bytes. The +1 keeps a zero byte from zeroing
            // the product, and the long product wraps in the default unchecked context.
            foreach (byte b in Guid.NewGuid().ToByteArray())
                i *= (b + 1);
            // Subtracts the current local ticks and formats the difference as lowercase hex. A
            // negative difference prints as 16 two's-complement hex digits.
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

        /// <summary>
        /// 生成固定等于或小于18长度的long类型
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GuidToLongID()
        {
            byte[] buffer = Guid.NewGuid().ToByteArray();
            // Formats the first 8 Guid bytes as a signed decimal, drops its first four characters
            // (including the minus sign, if any) and prefixes "1". Example: "-1234567890123456789"
            // becomes "4567890123456789", then "14567890123456789".
            return Convert.ToInt64("1" + BitConverter.ToInt64(buffer, 0).ToString().Substring(4));
        }
    }
}
