using System.Collections.Generic;

namespace ETModel
{
    public static partial class CommonConfig
    {
        /// <summary>
        /// 家园守卫每关的奖励档位
        /// </summary>
        public static int[][] HomeGuardReward;

        /// <summary>
        /// 养成系统每级属性: 系统名 -> [属性id, 每级数值]
        /// </summary>
        public static Dictionary<string, int[]> CultivateAttrs;
    }
}
