namespace ETModel
{
    /// <summary>
    /// 玩家档案
    /// </summary>
    public partial class PlayerProfile
    {
    }
}
