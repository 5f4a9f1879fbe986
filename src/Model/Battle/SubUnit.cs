/*
 * Models a battle unit and its parts. SubUnit holds position, stats and components, and derives
 * its health readings from LifeComponent, which must be set before Hp, MaxHp, HpPercent or IsDie
 * is read. The components point back to their unit.
 */
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// 战场上的单位
    /// </summary>
    public class SubUnit
    {
        public long Id;
        public Fix3 Position;
        public BaseBattleField BattleField;
        public UnitData UnitData;
        public LifeComponent LifeComponent;
        public MoveComponent MoveComponent;
        public SkillComponent SkillComponent;

        /// <summary>
        /// 最近一次受到的实际伤害
        /// </summary>
        public int LastDamage;

        public int Hp => LifeComponent.CurHp;

        public int MaxHp => LifeComponent.MaxHp;

        /// <summary>
        /// Converts to Fix64 before dividing so that integer division does not truncate the ratio:
        /// 30 of 120 gives 0.25.
        /// </summary>
        public Fix64 HpPercent => Fix64.New(Hp) / MaxHp;

        /// <summary>
        /// Zero or negative Hp counts as dead.
        /// </summary>
        public bool IsDie => Hp <= 0;
    }

    public class UnitData
    {
        public int BaseAttack;
        public int Defence;

        /// <summary>
        /// 暴击率%
        /// </summary>
        public int Crit;
        public int InAbnormalCount;
        public int Floor;
        public Shield Shield = new Shield();

        /// <summary>
        /// 自定义能力加成, 键为BuffCustomType
        /// </summary>
        public DData CustomBuff;
    }

    public class Shield
    {
        public int TotalRemainShield;
    }

    public class LifeComponent
    {
        public int MaxHp;
        public int CurHp;

        /// <summary>
        /// Health missing from full: 120 max and 90 current give 30.
        /// </summary>
        public int CostHp => MaxHp - CurHp;
    }

    public class MoveComponent
    {
        public SubUnit Unit;
    }

    public class SkillComponent
    {
        public SubUnit Unit;
        public List<SkillData> Skills = new List<SkillData>();
    }

    public class SkillData
    {
        public SubUnit Unit;
        public SkillConfig Config;
        public bool IsMainSkill;

        /// <summary>
        /// 主技能引用的技能
        /// </summary>
        public bool IsMainRefSkill;

        /// <summary>
        /// 剩余冷却(帧)
        /// </summary>
        public int CoolDown;
    }
}
