using System.Collections.Generic;

namespace ETModel
{
    public partial class Role
    {
        /// <summary>
        /// 活动配置id -> 主题活动
        /// </summary>
        public Dictionary<string, Theme> Themes = new Dictionary<string, Theme>();
    }

    public partial class PlayerProfile
    {
        /// <summary>
        /// 已完成的新手引导
        /// </summary>
        public DData Tutorials = new DData();
    }
}
