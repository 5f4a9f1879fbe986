/*
 * Names the theme activity ids read from configuration, and the kinds of server-wide horn
 * messages. Code can then compare against named constants instead of raw numbers.
 */
namespace ETModel
{
    /// <summary>
    /// 主题活动类型(配置的ThemeId)
    /// </summary>
    public static class ThemeType
    {
        public const int IceSnowWish = 113;
        public const int DodgeBall = 114;
        public const int IceSnowDraw = 115;
        public const int IceSnowHouse = 116;
        public const int IceSnowVip = 117;
        public const int SpringOutingDraw = 136;
        public const int SpringOutingWish = 137;
        public const int PaperKite = 138;
        public const int SpringOutingVip = 140;
        public const int MarketDraw = 203;
        public const int NationalDay = 150;
        public const int ThemeBoss = 160;
    }

    /// <summary>
    /// 全服喇叭类型
    /// </summary>
    public enum HornType
    {
        /// <summary>
        /// The named values start at 1, so a default HornType of 0 matches no named member.
        /// </summary>
        IceSnowDraw = 1,
        SpringOutingDraw = 2,
        MarketDraw = 3,
    }
}
