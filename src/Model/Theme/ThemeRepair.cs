namespace ETModel
{
    /// <summary>
    /// 献礼活动(国庆): 已领奖励
    /// </summary>
    public class ThemePresent : Theme
    {
        public DData Bonused = new DData();

        public void ClearBonused() => Bonused.Clear();
    }

    /// <summary>
    /// 活动Boss: 角色的累计伤害
    /// </summary>
    public class ThemeBoss : Theme
    {
        public long Damage;
    }
}
