namespace ETModel
{
    public static partial class CommonConfig
    {
        /// <summary>
        /// 暴击伤害%
        /// </summary>
        public static int CritDamage;
    }
}
