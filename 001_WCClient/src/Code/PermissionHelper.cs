/*
 * Converts long bit-flag permission masks to and from comma-separated enum member names, for
 * account, operator, GZH, XCX and account-module enums. The Get*String methods turn a mask into
 * text, and the string-parsing Get*Permission methods turn that text back into a mask. Parsing
 * uses the GetTarget/GetGZHTarget/GetXCXTarget name lookups, then the Check* and Add* bit helpers
 * to build the result. Each Get*String output ends with a trailing comma, so it can be fed
 * straight back into the matching parser.
 */
using System;

namespace WCClient.Code
{
    public class PermissionHelper
    {
        //账号权限------------------------------------------------
        /// <summary>
        /// 根据权限值输出权限列表
        /// </summary>
        public static string GetAccountPermissionString(long value)
        {
            string result = string.Empty;
            // Walks every member of the enum, so the listed order follows the enum's value order
            // rather than the order in which bits were set.
            foreach (EnumAccountPermission permission in Enum.GetValues(typeof(EnumAccountPermission)))
            {
                // A member is listed if it shares any bit with value. Members valued 0 never
                // match, and the combined all member is skipped so it is not listed next to its
                // parts. For example, with members 1, 2 and 4, a value of 5 lists the members for
                // 1 and 4.
                if (((long)permission & value) > 0 && permission != EnumAccountPermission.all)
                {
                    // Repeated string concatenation leaves a trailing comma, such as "X,Z,". A
                    // value of 0 returns an empty string.
                    result += permission.ToString() + ",";
                }
            }
            return result;
        }

        /// <summary>
        /// 根据权限值输出权限列表
        /// </summary>
        public static string GetOperatorPermissionString(long value)
        {
            string result = string.Empty;
            foreach (EnumOperatorPermission permission in Enum.GetValues(typeof(EnumOperatorPermission)))
            {
                // Same bit test as the account version: any overlap counts, and all is excluded.
                if (((long)permission & value) > 0 && permission != EnumOperatorPermission.all)
                {
                    result += permission.ToString() + ",";
                }
            }
            return result;
        }

        //公众号权限------------------------------------------------
        /// <summary>
        /// 根据权限值输出权限列表
        /// </summary>
        public static string GetGZHPermissionString(long value)
        {
            string result = string.Empty;
            foreach (EnumGZHPermission permission in Enum.GetValues(typeof(EnumGZHPermission)))
            {
                // Same listing rule, applied to the GZH enum.
                if (((long)permission & value) > 0 && permission != EnumGZHPermission.all)
                {
                    result += permission.ToString() + ",";
                }
            }
            return result;
        }

        /// <summary>
        /// 根据权限值输出权限列表
        /// </summary>
        public static string GetXCXPermissionString(long value)
        {
            string result = string.Empty;
            foreach (EnumXCXPermission permission in Enum.GetValues(typeof(EnumXCXPermission)))
            {
                // Same listing rule, applied to the XCX enum.
                if (((long)permission & value) > 0 && permission != EnumXCXPermission.all)
                {
                    result += permission.ToString() + ",";
                }
            }
            return result;
        }

        /// <summary>
        /// 根据权限值输出权限列表
        /// </summary>
        public static string GetAccountModuleString(long value)
        {
            string result = "";
            foreach (EnumAccountModule module in Enum.GetValues(typeof(EnumAccountModule)))
            {
                // Same listing rule, applied to the module enum. Here the empty start value is
                // written as "" instead of string.Empty.
                if (((long)module & value) > 0 && module != EnumAccountModule.all)
                {
                    result += module.ToString() + ",";
                }
            }
            return result;
        }

        //功能点
        public static long GetOperatorPermission(string permissionstr)
        {
            long result = 0;
            // RemoveEmptyEntries drops the empty piece after a trailing comma, so "A,B," parses
            // like "A,B". A null argument throws here.
            string[] permissionlist = permissionstr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (permissionlist.Length > 0)
            {
                foreach (string p in permissionlist)
                {
                    EnumOperatorPermission permision = EnumOperatorPermission.None;
                    // Enum.Parse throws for a name that is not a member, so one unknown name
                    // aborts the whole parse instead of being skipped.
                    permision = PermissionHelper.GetTarget(p);
                    // None and all are never added. A name already covered by bits in result is
                    // skipped, so duplicates leave the mask unchanged.
                    if (permision != EnumOperatorPermission.None &&
                        permision != EnumOperatorPermission.all &&
                        !PermissionHelper.CheckPermission(result, permision))
                    {
                        result = PermissionHelper.AddPermission(result, permision);
                    }
                }
            }
            // Returns 0 when the input is empty or holds only commas.
            return result;
        }

        public static long GetGZHPermission(string permissionstr)
        {
            long result = 0;
            string[] permissionlist = permissionstr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (permissionlist.Length > 0)
            {
                foreach (string p in permissionlist)
                {
                    // For the GZH enum, k0 plays the role that None plays in the operator parser.
                    EnumGZHPermission permision = EnumGZHPermission.k0;
                    permision = PermissionHelper.GetGZHTarget(p);
                    // Filters out k0, all, and names whose bits are already present, the same way
                    // the operator parser does.
                    if (permision != EnumGZHPermission.k0 &&
                        permision != EnumGZHPermission.all &&
                        !PermissionHelper.CheckGZHPermission(result, permision))
                    {
                        result = PermissionHelper.AddGZHPermission(result, permision);
                    }
                }
            }
            return result;
        }

        public static long GetXCXPermission(string permissionstr)
        {
            long result = 0;
            string[] permissionlist = permissionstr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (permissionlist.Length > 0)
            {
                foreach (string p in permissionlist)
                {
                    EnumXCXPermission permision = EnumXCXPermission.None;
                    // Same filtering as the operator parser, applied to the XCX enum.
                    permision = PermissionHelper.GetXCXTarget(p);
                    if (permision != EnumXCXPermission.None &&
                        permision != EnumXCXPermission.all &&
                        !PermissionHelper.CheckXCXPermission(result, permision))
                    {
                        result = PermissionHelper.AddXCXPermission(result, permision);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 通过枚举的名称字串返回枚举
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static EnumGZHPermission GetGZHTarget(string name)
        {
            Type status = typeof(EnumGZHPermission);
            // The lookup is case-sensitive, and an unknown name throws an ArgumentException.
            return (EnumGZHPermission)Enum.Parse(status, name);
        }

        public static EnumXCXPermission GetXCXTarget(string name)
        {
            Type status = typeof(EnumXCXPermission);
            // Throws in the same way as the GZH lookup when the name is not an XCX member.
            return (EnumXCXPermission)Enum.Parse(status, name);
        }
        
        /// <summary>
        /// 通过枚举的名称字串返回枚举
        /// </summary>
        public static EnumOperatorPermission GetTarget(string name)
        {
            Type status = typeof(EnumOperatorPermission);
            // Used by GetOperatorPermission for each comma-separated piece.
            return (EnumOperatorPermission)Enum.Parse(status, name);
        }

        /// <summary>
        /// 通过值获得枚举
        /// </summary>
        public static EnumOperatorPermission GetTarget(long value)
        {
            // This is a plain cast with no check, so a long with no matching member still produces
            // an enum value.
            return (EnumOperatorPermission)value;
        }

        /// <summary>
        /// 去除单个权限
        /// </summary>
        public static long RemovePermission(long value, EnumOperatorPermission permission)
        {
            // Clears only the bits of permission. For example, 7 with permission 2 gives 5. Bits
            // that were not set stay cleared.
            return value & ~(long)permission;
        }

        /// <summary>
        /// 去除单个权限
        /// </summary>
        public static long RemovePermission(long value, long permission)
        {
            // Same bit clearing, but takes a raw long mask, so several bits can be cleared at
            // once.
            return value & ~permission;
        }

        /// <summary>
        /// 增加单个权限
        /// </summary>
        public static long AddPermission(long value, EnumOperatorPermission permission)
        {
            // Setting a bit is idempotent, so adding a permission that is already present returns
            // the same value.
            return value | (long)permission;
        }

        public static long AddGZHPermission(long value, EnumGZHPermission permission)
        {
            return value | (long)permission;
        }

        public static long AddXCXPermission(long value, EnumXCXPermission permission)
        {
            return value | (long)permission;
        }

        /// <summary>
        /// 增加单个模块
        /// </summary>
        public static long AddPermission(long value, long permission)
        {
            // Raw-mask variant, so one call can merge a whole mask of several bits.
            return value | permission;
        }

        /// <summary>
        /// 判断单个权限是否已存在
        /// </summary>
        public static bool CheckPermission(long value, EnumOperatorPermission permission)
        {
            // True when any bit overlaps. For a multi-bit member, a partial match also counts, so
            // this is not an all-bits test.
            return (value & (long)permission) > 0;
        }

        public static bool CheckGZHPermission(long value, EnumGZHPermission permission)
        {
            return (value & (long)permission) > 0;
        }

        public static bool CheckXCXPermission(long value, EnumXCXPermission permission)
        {
            return (value & (long)permission) > 0;
        }

        /// <summary>
        /// Same any-overlap test, taking both arguments as enum values.
        /// </summary>
        public static bool CheckPermission(EnumOperatorPermission value, EnumOperatorPermission permission)
        {
            return ((long)value & (long)permission) > 0;
        }

        public static bool CheckAccountPermission(EnumAccountPermission value, EnumAccountPermission permission)
        {
            // Same any-overlap test on account enum values.
            return ((long)value & (long)permission) > 0;
        }

        /// <summary>
        /// 判断单个权限是否已存在
        /// </summary>
        public static bool CheckAccountPermission(long value, EnumAccountPermission permission)
        {
            // Same any-overlap test, with the held permissions given as a raw long mask.
            return (value & (long)permission) > 0;
        }
    }
}
