/*
 * Defines the numeric codes for visitor, operator and session states, contact kinds, search
 * engines, reminder kinds and robot channels, plus two long bit-flag sets for permissions. Most
 * members carry explicit values, so the numbers, not the order of declaration, fix what each
 * member means.
 */
using System;

namespace WCClient.Code
{
    /// <summary>
    /// Values 0 to 5 are explicit, and default(EnumVisitorStatus) is leave.
    /// </summary>
    public enum EnumVisitorStatus
    {
        leave = 0,          //离开
        visit = 1,          //访问
        wait = 2,           //等待
        chat = 3,           //聊天
        invite = 4,           //邀请
        transfer = 5,           //转接
    }

    /// <summary>
    /// default(EnumOperatorStatus) is offline, since offline is 0.
    /// </summary>
    public enum EnumOperatorStatus
    {
        offline = 0,			//离线
        online = 1,			//在线
        leave = 2,			//离开
        busy = 3,			//忙碌
        hide = 4,			//隐身
    }

    public enum EnumSessionType
    {
        OnlyVisit = 0,         //仅访问
        MissChat = 1,           //错过聊天
        ValidChat = 2          //有效聊天
    }

    /// <summary>
    /// Numbering starts at 1 with no 0 member, so an unassigned field of this type holds 0, which
    /// matches no named kind and fails Enum.IsDefined.
    /// </summary>
    public enum EnumSelectedKind
    {
        /// <summary>
        /// 自由访客
        /// </summary>
        visitor = 1,
        /// <summary>
        /// 系统用户
        /// </summary>
        colleague = 2,
        /// <summary>
        /// 微信订阅号粉丝
        /// </summary>
        wfans = 3,
        /// <summary>
        /// 微信服务号粉丝
        /// </summary>
        afans = 4,
        /// <summary>
        /// 微信用户
        /// </summary>
        wuser = 5,
        /// <summary>
        /// 微信通讯录好友
        /// </summary>
        wfriend = 6,
        /// <summary>
        /// 微信群聊
        /// </summary>
        wchat = 7,
        /// <summary>
        /// 微信会话
        /// </summary>
        wechat = 8,
        wbchat = 9,
        appchat = 10,
        qychat = 11
    }


    /// <summary>
    /// none is 0 and so is the default value; the engines run 1 to 12 without gaps.
    /// </summary>
    public enum SearchEngine
    {
        none = 0,
        baidu = 1,
        google = 2,
        so360 = 3,
        sogou = 4,
        soso = 5,
        yahoo = 6,
        youdao = 7,
        bing = 8,
        woso = 9,
        haosou = 10,
        easou = 11,
        sm = 12
    }

    /// <summary>
    /// Two name sets cover the same bits: BitN counts from 1, so BitN equals 1L &lt;&lt; (N - 1),
    /// while kN counts from 0. For example Bit1 and k00 are both 1, and Bit48 and k47 are both 1L
    /// &lt;&lt; 47. Because the enum is backed by long, shifts up to 63 are valid.
    /// </summary>
    [Flags]
    public enum EnumOperatorPermission : long
    {
        None = 0,
        Bit1 = 1L << 0,
        Bit2 = 1L << 1,
        Bit3 = 1L << 2,
        Bit4 = 1L << 3,
        Bit5 = 1L << 4,
        Bit6 = 1L << 5,
        Bit7 = 1L << 6,
        Bit8 = 1L << 7,
        Bit9 = 1L << 8,
        Bit10 = 1L << 9,
        Bit11 = 1L << 10,
        Bit12 = 1L << 11,
        Bit13 = 1L << 12,
        Bit14 = 1L << 13,
        Bit15 = 1L << 14,
        Bit16 = 1L << 15,
        Bit17 = 1L << 16,
        Bit18 = 1L << 17,
        Bit19 = 1L << 18,
        Bit20 = 1L << 19,
        Bit21 = 1L << 20,
        Bit22 = 1L << 21,
        Bit23 = 1L << 22,
        Bit24 = 1L << 23,
        Bit25 = 1L << 24,
        Bit26 = 1L << 25,
        Bit27 = 1L << 26,
        Bit28 = 1L << 27,
        Bit29 = 1L << 28,
        Bit30 = 1L << 29,
        Bit31 = 1L << 30,
        Bit32 = 1L << 31,
        Bit33 = 1L << 32,
        Bit34 = 1L << 33,
        Bit35 = 1L << 34,
        Bit36 = 1L << 35,
        Bit37 = 1L << 36,
        Bit38 = 1L << 37,
        Bit39 = 1L << 38,
        Bit40 = 1L << 39,
        Bit41 = 1L << 40,
        Bit42 = 1L << 41,
        Bit43 = 1L << 42,
        Bit44 = 1L << 43,
        Bit45 = 1L << 44,
        Bit46 = 1L << 45,
        Bit47 = 1L << 46,
        Bit48 = 1L << 47,
        // The callers name the bits kN, counted from 0 (k00 is the lowest bit).
        k00 = 1L << 0,
        k1 = 1L << 1,
        k2 = 1L << 2,
        k3 = 1L << 3,
        k4 = 1L << 4,
        k5 = 1L << 5,
        k6 = 1L << 6,
        k7 = 1L << 7,
        k8 = 1L << 8,
        k9 = 1L << 9,
        k10 = 1L << 10,
        k11 = 1L << 11,
        k12 = 1L << 12,
        k13 = 1L << 13,
        k14 = 1L << 14,
        k15 = 1L << 15,
        k16 = 1L << 16,
        k17 = 1L << 17,
        k18 = 1L << 18,
        k19 = 1L << 19,
        k20 = 1L << 20,
        k21 = 1L << 21,
        k22 = 1L << 22,
        k23 = 1L << 23,
        k24 = 1L << 24,
        k25 = 1L << 25,
        k26 = 1L << 26,
        k27 = 1L << 27,
        k28 = 1L << 28,
        k29 = 1L << 29,
        k30 = 1L << 30,
        k31 = 1L << 31,
        k32 = 1L << 32,
        k33 = 1L << 33,
        k34 = 1L << 34,
        k35 = 1L << 35,
        k36 = 1L << 36,
        k37 = 1L << 37,
        k38 = 1L << 38,
        k39 = 1L << 39,
        k40 = 1L << 40,
        k41 = 1L << 41,
        k42 = 1L << 42,
        k43 = 1L << 43,
        k44 = 1L << 44,
        k45 = 1L << 45,
        k46 = 1L << 46,
        k47 = 1L << 47,
        /// <summary>
        /// k48 to k63 lie above the range covered by all, so all &amp; k48 is None.
        /// </summary>
        k48 = 1L << 48,
        k49 = 1L << 49,
        k50 = 1L << 50,
        k51 = 1L << 51,
        k52 = 1L << 52,
        k53 = 1L << 53,
        k54 = 1L << 54,
        k55 = 1L << 55,
        k56 = 1L << 56,
        k57 = 1L << 57,
        k58 = 1L << 58,
        k59 = 1L << 59,
        k60 = 1L << 60,
        k61 = 1L << 61,
        k62 = 1L << 62,
        /// <summary>
        /// 1L &lt;&lt; 63 sets the sign bit, so k63 equals long.MinValue and is negative.
        /// </summary>
        k63 = 1L << 63,
        /// <summary>
        /// (1L &lt;&lt; 48) - 1 sets bits 0 through 47, which is every BitN member and k00 to k47;
        /// its value is 281474976710655.
        /// </summary>
        all = (1L << 48) - 1
    }

    /// <summary>
    /// Same 1-based BitN scheme as EnumOperatorPermission but with only nine bits: all is (1L
    /// &lt;&lt; 9) - 1 = 511, which is Bit1 through Bit9 combined.
    /// </summary>
    [Flags]
    public enum EnumXCXPermission : long
    {
        None = 0,
        Bit1 = 1L << 0,
        Bit2 = 1L << 1,
        Bit3 = 1L << 2,
        Bit4 = 1L << 3,
        Bit5 = 1L << 4,
        Bit6 = 1L << 5,
        Bit7 = 1L << 6,
        Bit8 = 1L << 7,
        Bit9 = 1L << 8,
        all = (1L << 9) - 1
    }

    /// <summary>
    /// Values come from declaration order, NewChat 0 through NewWait 3, so inserting or reordering
    /// members changes the numbers.
    /// </summary>
    public enum RemindKind
    {
        NewChat,
        NewMsg,
        NewVisitor,
        NewWait
    }

    /// <summary>
    /// Each channel is a distinct power of two, so channels can be combined with bitwise OR and
    /// tested with AND; for example pc | wechat is 17, and 17 &amp; mobile is 0.
    /// </summary>
    public enum EnumRobotChannel
    {
        pc = 1,
        mobile = 2,
        mp = 4,
        weapp = 8,
        wechat = 16,
        weibo = 32,

    }
}
