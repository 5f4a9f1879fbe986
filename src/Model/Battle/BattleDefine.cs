/*
 * Declares battle enums and two list types. The enum members take default values counting from 0,
 * so inserting or reordering members changes their numeric values.
 */
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// 伤害类型, 0为普通伤害
    /// </summary>
    public enum SkillSubType
    {
        Damage,
        Damage_IgnoreDef,
        Damage_HpPercent,
        Damage_SelfHpPercent,
        Damage_LastHurt,
        Damage_CostHp,
        Damage_Cure,
        Damage_Image,
        Damage_Record,
        Damage_CostHpPercent,
        Damage_TriggerUnit,
        Damage_Value,
        Damage_Behead,
    }

    public enum BuffCustomType
    {
        None,
        Teleport,
        AtkPoint,
        TargetDamage,
        AtkAbandoned,
        TransferDamage,
        Attr_Damage,
    }

    /// <summary>
    /// 引用技能的触发时机, None为主动释放
    /// </summary>
    public enum RefTriggerType
    {
        None,
        KillAny,
        HitTarget,
        LastAfter,
    }

    public enum SkillType
    {
        Melee,
        Shoot,
    }

    /// <summary>
    /// 单位所在层
    /// </summary>
    public enum UnitFloor
    {
        Bottom,
        Middle,
        Top,
    }

    public enum ComposeBattleAttrTarget
    {
        None,
        Target,
        BattleId,
        LifeComponentBuffCountValue,
    }

    /// <summary>
    /// 单位id列表
    /// </summary>
    public class LongArray : List<long>
    {
        /// <summary>
        /// Length mirrors Count for callers written against arrays.
        /// </summary>
        public int Length => Count;
    }

    public class FloatList : SerializedFieldList<float>
    {
    }
}
