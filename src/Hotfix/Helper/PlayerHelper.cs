/*
 * Checks hero spirit plan names against emptiness, length and forbidden characters, and cuts
 * strings to a display width.
 */
using System.Linq;

namespace ETHotfix
{
    public class PlayerHelper
    {
        /// <summary>
        /// 英魂方案名校验，返回错误码
        /// </summary>
        public string VerifyHeroSpiritPlanName(string name, bool checkLength)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "Name_Empty";
            if (checkLength && name.Length > 20)
                return "Name_TooLong";
            // Rejects control characters and any of the characters < > " ' \ /.
            if (name.Any(c => char.IsControl(c) || "<>\"'\\/".IndexOf(c) >= 0))
                return "Name_Illegal";
            // Null means the name passed every check; any other result is an error code.
            return null;
        }
    }

    public static class CommonUtil
    {
        /// <summary>
        /// 按显示宽度截断，宽字符计2
        /// </summary>
        public static string CutStringByWidth(string str, int width)
        {
            var total = 0;
            for (var i = 0; i < str.Length; i++)
            {
                // Every character above 0xFF counts as width 2. Example: "ab中c" with width 3 gives
                // totals 1, 2, 4; it stops at 中 and returns "ab".
                total += str[i] > 0xFF ? 2 : 1;
                if (total > width)
                    return str.Substring(0, i);
            }
            return str;
        }
    }
}
