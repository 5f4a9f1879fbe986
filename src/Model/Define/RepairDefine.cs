/*
 * Groups integer constants for records, role tasks, task categories, unlocks, unit kinds,
 * activities, team types and VIP levels.
 */
namespace ETModel
{
    /// <summary>
    /// 玩家记录，带子键的记录存为 "类型_子键"
    /// </summary>
    public static class RecordType
    {
        /// <summary>
        /// Record ids in this class are all distinct and fall into blocks of ten, so a new record
        /// needs an unused number.
        /// </summary>
        public const int QuestionGameFinish = 2001, QuestionDailyFinish = 2002, QuestionGameFirstAward = 2003;
        public const int HeroUnlock = 2010, HeroPictureAll = 2011, HeroPictureSuper = 2012, HeroPictureNormal = 2013;
        public const int CantSeeAdv = 2020, AllHeroSkinPage = 2021, CultivateFree = 2022, HeroOwnWeight = 2023, HeroUpWeight = 2024;
        public const int DrawFreeTime = 2025, DrawReceipt = 2026, DrawReceiptLast = 2027, HeroSSPOnce = 2028, HeroSpacialOnce = 2029;
        public const int ActivityReceipt = 2030, ActivityReceiptLast = 2031, ChargeFirst = 2040, FishReward = 2050;
    }

    public static class RoleRecordType
    {
        public const int ShapeLibraryFinish = 1;
    }

    public static class RoleTaskType
    {
        public const int ShapeLibraryFinish = 401, DailyFishFinish = 402;
    }

    public static class TaskCategory
    {
        /// <summary>
        /// Daily is the value GetDailyTasks matches against TaskPoolConfig.Category.
        /// </summary>
        public const int Daily = 1, DailyFinish = 2;
    }

    public static class UnlockType
    {
        public const int 前阵型共鸣 = 31, 中阵型共鸣 = 32, 后阵型共鸣 = 33;
    }

    public static class UnitType
    {
        public const int Normal = 1, Charger = 2;
    }

    public static class UnitEnsType
    {
        public const int HomeGuard = 1;
    }

    public static class ActivityType
    {
        public const int DailySignIn = 1, Adventure = 2;
    }

    public static class TeamType
    {
        public const int Pve = 1, RoundGardenPlayer = 7;
    }

    public static class VipType
    {
        public const int None = 0;
    }
}
