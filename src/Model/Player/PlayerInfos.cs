/*
 * Plain data holders for a player's per-mode state, many of them DData maps with string keys built
 * from ids. FloorInfo gives trial and maze a shared reset to floor 0, stamped with the game clock.
 * MazeInfo returns an already completed ETTask from its reset so it fits asynchronous callers.
 */
namespace ETModel
{
    public class DailyData
    {
        public int RewardBoardRefreshTimes;
        public int Active;
        public DData Records = new DData();
    }

    /// <summary>
    /// 主线任务: 任务id -> 等级
    /// </summary>
    public class TaskInfo
    {
        public DData Levels = new DData();

        public void SetTaskLevel(int taskId, int level) => Levels[taskId.ToString()] = level;
    }

    public class Figure
    {
        public int Shape = 100;
        public int TitleLevel;
    }

    public class DrawInfo
    {
        public int TotalNormalTimes, TotalNormalDiamondTimes, TotalNormalTokenTimes, GuardNormalTimes, OrangeSSSNormalTimes, DimmingNormalTimes, TotalRaceTimes;
    }

    /// <summary>
    /// 按层推进的玩法(试炼、迷宫): 刷新后从第0层重来
    /// </summary>
    public class FloorInfo
    {
        public int Floor;
        public long RefreshTime;

        protected void Refresh()
        {
            Floor = 0;
            RefreshTime = DateMgr.Game.Now;
        }
    }

    public class TrialInfo : FloorInfo
    {
        /// <summary>
        /// The player argument is not used. Refresh resets only Floor and RefreshTime.
        /// </summary>
        public void RefreshData(Player player) => Refresh();
    }

    public class MazeInfo : FloorInfo
    {
        public ETTask RefreshData(Player player)
        {
            Refresh();
            return ETTask.CompletedTask;
        }
    }

    public class HomeGuardInfo
    {
        public int Level, EndlessLevel, EndlessReward, BattleNum = 5;
        public DData Slots = new DData();

        /// <summary>
        /// "关卡_档位" -> 已领取
        /// </summary>
        public DData Rewards = new DData();

        /// <summary>
        /// Example: level 3 with index 1 checks the key "3_1".
        /// </summary>
        public bool CheckReward(int levelId, int index) => Rewards.QueryBoolean($"{levelId}_{index}");

        public void SetReward(int levelId, int index, bool value) => Rewards[$"{levelId}_{index}"] = value;
    }

    public class TrialTowerInfo
    {
        public int SingleLevel, AllLevel, DailyTimes;

        /// <summary>
        /// Only the daily counter resets; the tower levels are kept.
        /// </summary>
        public void OnDaily() => DailyTimes = 0;
    }

    public class FishingInfo
    {
        public int RodLevel, FreeBait;
        public long BalanceTime;

        /// <summary>
        /// Only RodLevel resets; FreeBait and BalanceTime keep their values.
        /// </summary>
        public void Clear() => RodLevel = 0;
    }

    /// <summary>
    /// 起源祭坛: 已激活节点
    /// </summary>
    public class OriginAltarInfo : DData
    {
        /// <summary>
        /// Stores 1 under the node key, so activating the same node again just rewrites it.
        /// </summary>
        public void SetNode(int key) => this[key.ToString()] = 1;
    }
}
