namespace WCClient.Code
{
    /// <summary>
    /// 账号权限：bit set in a long, bit N named kN.
    /// </summary>
    public enum EnumAccountPermission : long
    {
        k0 = 1L << 0, k1 = 1L << 1, k2 = 1L << 2, k3 = 1L << 3, k4 = 1L << 4, k5 = 1L << 5, k6 = 1L << 6, k7 = 1L << 7,
        k8 = 1L << 8, k9 = 1L << 9, k10 = 1L << 10, k11 = 1L << 11, k12 = 1L << 12, k13 = 1L << 13, k14 = 1L << 14, k15 = 1L << 15,
        k16 = 1L << 16, k17 = 1L << 17, k18 = 1L << 18, k19 = 1L << 19, k20 = 1L << 20, k21 = 1L << 21, k22 = 1L << 22, k23 = 1L << 23,
        k24 = 1L << 24, k25 = 1L << 25, k26 = 1L << 26, k27 = 1L << 27, k28 = 1L << 28, k29 = 1L << 29, k30 = 1L << 30, k31 = 1L << 31,
        k32 = 1L << 32, k33 = 1L << 33, k34 = 1L << 34, k35 = 1L << 35, k36 = 1L << 36, k37 = 1L << 37, k38 = 1L << 38, k39 = 1L << 39,
        k40 = 1L << 40, k41 = 1L << 41, k42 = 1L << 42, k43 = 1L << 43, k44 = 1L << 44, k45 = 1L << 45, k46 = 1L << 46, k47 = 1L << 47,
        all = (1L << 48) - 1
    }

    /// <summary>
    /// 公众号权限：k0 is the empty value.
    /// </summary>
    public enum EnumGZHPermission : long
    {
        k0 = 0,
        all = (1L << 48) - 1
    }

    /// <summary>
    /// 账号模块：bit set in a long, bit N named kN.
    /// </summary>
    public enum EnumAccountModule : long
    {
        k0 = 1L << 0,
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
        all = (1L << 32) - 1
    }
}
