/*
 * Battle unit extensions: computing and applying damage (shield first, then HP), knockback along
 * the x axis, releasing skills tied to a trigger type, and starting a skill's cooldown after
 * release. Several methods return their input unchanged.
 */
using System;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public static class SubUnitSystem
    {
        /// <summary>
        /// 对目标的伤害: 攻击*倍率-防御(ignoreDefType为1时防御乘ignoreRate), 暴击乘CommonConfig.CritDamage%
        /// </summary>
        public static int GetDamage(this SubUnit self, long targetId, Fix64 rate, bool isCrit, long releaseId, int ignoreDefType, Fix64 ignoreRate)
        {
            Fix64 defence = self.BattleField.GetUnit(targetId).UnitData.Defence;
            if (ignoreDefType == 1)
                defence *= ignoreRate;
            // Example: BaseAttack 100, rate 1.5 and defence 40 with ignoreDefType 1 and ignoreRate
            // 0.5 give 150 - 20 = 130. A crit with CritDamage 150 then gives 130 * 150 / 100 =
            // 195.
            Fix64 damage = self.UnitData.BaseAttack * rate - defence;
            return (isCrit ? damage * CommonConfig.CritDamage / Fix64.hundred : damage).int_value;
        }

        /// <summary>
        /// 受到伤害: 先扣护盾再扣生命, 返回实际伤害
        /// </summary>
        public static int Damage(this SubUnit self, int atk, bool isCrit, long attackerId, long reason)
        {
            Shield shield = self.UnitData.Shield;
            // The shield absorbs up to its remaining amount, and HP loss is capped at the current
            // Hp. Example: shield 30, Hp 50, atk 100 gives absorb 30 and hurt 50, so 80 is
            // returned and stored in LastDamage.
            int absorb = Math.Min(shield.TotalRemainShield, atk);
            int hurt = Math.Min(self.Hp, atk - absorb);
            shield.TotalRemainShield -= absorb;
            self.LifeComponent.CurHp -= hurt;
            return self.LastDamage = absorb + hurt;
        }
    }

    public static class UnitDataSystem
    {
        public static Fix64 GetCustomBuffValue(this UnitData self, SubUnit target, BuffCustomType type) => self.CustomBuff.QueryFix64(type.ToString());

        /// <summary>
        /// 击退距离(没有击退抗性)
        /// </summary>
        public static Fix64 GetHitBackValue(this UnitData self, Fix64 value) => value;
    }

    public static class MoveComponentSystem
    {
        /// <summary>
        /// 击退: 沿x向dir(±1)移动
        /// </summary>
        public static void PlayHitBack(this MoveComponent self, Fix64 distance, int dir, long attackerId) => self.Unit.Position.x += distance * dir;

        /// <summary>
        /// 范围击退: 背离origin移动
        /// </summary>
        public static void PlayHitBack(this MoveComponent self, Fix64 distance, Fix3 origin, long attackerId) => self.PlayHitBack(distance, self.Unit.Position.x >= origin.x ? 1 : -1, attackerId);
    }

    public static class SkillComponentSystem
    {
        /// <summary>
        /// 释放绑定该触发时机且不在冷却的技能, 目标为target或本次释放的目标
        /// </summary>
        public static void OnTriggerSkill(this SkillComponent self, RefTriggerType type, long releaseId, SubUnit target = null, Action<DData> init = null)
        {
            BaseBattleField battleField = self.Unit.BattleField;
            // When a target is given, only that unit is targeted; otherwise the release's recorded
            // Targets are used.
            LongArray targets = target == null ? battleField.SkillRelease.Get(releaseId).Query<LongArray>("Targets") : new LongArray { target.Id };
            // Only skills whose cooldown is exactly 0 fire. ToList takes the matching skills
            // before any Release runs.
            foreach (SkillData skill in self.Skills.Where(skill => skill.Config.Trigger == type && skill.CoolDown == 0).ToList())
                battleField.Release(skill, targets, init);
        }
    }

    public static class SkillDataSystem
    {
        /// <summary>
        /// 伤害比例(没有技能等级加成)
        /// </summary>
        public static Fix64 GetDamage(this SkillData self, Fix64 percent) => percent;

        public static Fix64 GetHitBack(this SkillData self, Fix64 value) => value;

        /// <summary>
        /// 释放结束, 进入冷却
        /// </summary>
        public static void AfterRelease(this SkillData self, long releaseId) => self.CoolDown = self.Config.CoolDown;
    }
}
