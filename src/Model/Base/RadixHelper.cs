/*
 * Converts entity ids to lowercase base-36 strings and back, with a leading minus sign for
 * negative ids.
 */
using System;

namespace ETModel
{
    /// <summary>
    /// 实体id与存储键的36进制互转
    /// </summary>
    public static class RadixHelper
    {
        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        public static string UID(long id)
        {
            if (id == 0)
                return "0";
            // Fourteen characters are enough, since the largest long has 13 base-36 digits.
            var chars = new char[14];
            var index = chars.Length;
            for (var value = Math.Abs(id); value > 0; value /= 36)
                chars[--index] = Digits[(int)(value % 36)];
            return (id < 0 ? "-" : "") + new string(chars, index, chars.Length - index);
        }

        public static long UID(string uid)
        {
            long value = 0;
            foreach (var c in uid.TrimStart('-'))
                value = value * 36 + Digits.IndexOf(c);
            return uid.StartsWith("-") ? -value : value;
        }
    }
}

namespace ETHotfixExtensions
{
    public static class RadixExtension
    {
        public static string UID(this long id) => ETModel.RadixHelper.UID(id);
    }
}
