/*
 * Shared skill damage rules: the crit roll against the attacker's Crit, an extra damage multiplier
 * from custom buffs, and bookkeeping after damage written into the behaviour tree's DData.
 */
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 技能伤害的公共规则
    /// </summary>
    public class SkillHelper
    {
        /// <summary>
        /// 受击前(没有受击前的被动)
        /// </summary>
        public void BeforeUnitAttacked(SubUnit attacker, SubUnit target)
        {
        }

        /// <summary>
        /// 按攻击者的暴击率, 用战斗的随机数判定暴击
        /// </summary>
        public bool GetIsCrit(SubUnit attacker, SkillConfig config, SubUnit target, long releaseId) => attacker.BattleField.Random.Next(100) < attacker.UnitData.Crit;

        /// <summary>
        /// 额外伤害倍率: 1加上对目标的伤害加成
        /// </summary>
        public Fix64 GetExtDamage(SkillData skill, SubUnit target, long releaseId) => Fix64.one + skill.Unit.UnitData.GetCustomBuffValue(target, BuffCustomType.TargetDamage);

        /// <summary>
        /// 受伤后: 目标死亡时记下击杀, recordDie时记下死亡单位
        /// </summary>
        public void AfterDamage(ETRuntimeTree tree, SubUnit target, int realDamage, bool recordDie)
        {
            if (!target.IsDie)
                return;
            // KillTarget is only set here and never cleared, so it records that at least one
            // target died.
            tree.DData.SetBoolean("KillTarget", true);
            if (recordDie)
                tree.DData.AddId("DieUnits", target.Id);
        }
    }
}
