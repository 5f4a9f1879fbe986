/*
 * Role-side wrappers that forward item checks, grants and costs to the owning Player, plus reward
 * export and task record counters.
 */
using ETModel;

namespace ETHotfix
{
    public static partial class RoleExtension
    {
        public static int GetItemNum(this Role self, int itemId) => self.Player.GetItemNum(itemId);

        /// <summary>
        /// Holding exactly count passes.
        /// </summary>
        public static bool CheckCost(this Role self, int itemId, int count = 1) => self.GetItemNum(itemId) >= count;

        public static void GiveBonus(this Role self, int itemId, int count, string logFrom, int flag = 0) => self.Player.GiveBonus(itemId, count, logFrom, flag);

        public static bool CostItem(this Role self, int itemId, int count, string logFrom, bool notify = false) => self.Player.CostItem(itemId, count, logFrom);

        public static bool UseDiamond(this Role self, int num, string logFrom) => self.CostItem(ItemFixedId.Diamond, num, logFrom);

        /// <summary>
        /// 导出并清空本次奖励
        /// </summary>
        public static DData ExportBonus(this Role self)
        {
            // Rewards is emptied after export, so later grants build a fresh list.
            var rewards = new DData(self.Rewards);
            self.Rewards.Clear();
            return rewards;
        }

        /// <summary>
        /// Adds to the stored task counter; a negative num lowers it.
        /// </summary>
        public static void AddTaskRecord(this Role self, int type, int num) => self.TaskRecords[type.ToString()] = self.TaskRecords.QueryInt(type.ToString()) + num;

        public static void LogError(this Role self, string msg) => self.Player.LogError(msg);
    }
}
