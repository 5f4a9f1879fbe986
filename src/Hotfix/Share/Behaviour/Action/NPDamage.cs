/*
 * Defines a behaviour-tree impact node that turns a skill release into damage and knockback on
 * targets. DoArray stores the target count in m_TargetNum, hands off to the base array handling,
 * then fires a kill trigger if the tree set one. Execute works on one target: it builds a damage
 * value from release and tree data, scales it by the chosen SkillSubType formula, adds health- and
 * shield-based bonuses, caps it in CheckDamage and applies it to the target. The public fields are
 * editor-set configuration, and the Get* properties feed the editor attributes that decide which
 * fields and popup lists appear.
 */
using System;
using NPBehave;
using ETModel;
namespace ETHotfix
{
    [Serializable]
    [NodeMenuLabel("造成伤害")]
    public class NPDamage : NPImpactData
    {
        /// <summary>
        /// Stores a SkillSubType value as an int. Execute casts it and switches on it to pick the
        /// damage formula.
        /// </summary>
        [Popup("GetDamageType", true)]
        [CustomLabel("伤害类型")]
        public int Type;
        /// <summary>
        /// Read only by the IgnoreDef formula. A percent strictly between 0 and 100 becomes the
        /// rate (100 − TypeValue)/100 passed to GetDamage; 0, or 100 and above, passes a rate of 0.
        /// </summary>
        [Conditional("GetTypeValue", BoolTest.ShowIfTrue)]
        [CustomLabel("伤害类型系数")]
        public float TypeValue;
        /// <summary>
        /// When above 0, the base damage comes from skillData.GetDamage(DamagePercent) instead of
        /// the release's ReleaseDamage. Exactly −100 marks a knockback-only hit when that base
        /// comes out as 0.
        /// </summary>
        [CustomLabel("伤害比例")]
        public float DamagePercent;
        /// <summary>
        /// Zero makes Execute fall back to the skill config's HitBackDist. Single-target knockback
        /// wins over area knockback when both are positive.
        /// </summary>
        [CustomLabel("击退距离")]
        public float HitBack;
        /// <summary>
        /// Area knockback pushes away from the position stored in the tree. Zero falls back to the
        /// config's RangeHitBack, but only for Shoot skills.
        /// </summary>
        [CustomLabel("范围击退距离")]
        public float AreaHitBack;
        /// <summary>
        /// The bonus applies once the target's HpPercent is at or below DeepDamage/100, and adds
        /// DeepDamageValue/100 to the multiplier.
        /// </summary>
        [CustomLabel("血量低于X%，伤害加深")]
        public float DeepDamage;
        [CustomLabel("伤害加深值")]
        public float DeepDamageValue;
        /// <summary>
        /// When positive, this HP fraction replaces full HP as the mark lost HP is counted from. If
        /// DeepDamage is not set, falling to or below it also adds DeepDamageValue.
        /// </summary>
        [CustomLabel("血量损失阈值")]
        public float LostDamageLimit;
        /// <summary>
        /// Every LostDamage percent of HP lost below that mark adds LostDamageValue percent; the
        /// worked example is in Execute.
        /// </summary>
        [CustomLabel("血量每损失X%，伤害加深")]
        public float LostDamage;
        [CustomLabel("损失伤害加深值")]
        public float LostDamageValue;
        /// <summary>
        /// Works with HighDamageValue: at or above HighDamage percent HP, the damage is multiplied
        /// by 1 + HighDamageValue/100.
        /// </summary>
        [CustomLabel("血量高于X%，伤害加深")]
        public float HighDamage;
        /// <summary>
        /// Percent of extra damage applied while the target has any shield remaining.
        /// </summary>
        [CustomLabel("存在护盾伤害加深")]
        public float ExistShieldDamage;
        [CustomLabel("伤害高于加深值")]
        public float HighDamageValue;
        /// <summary>
        /// One of several switches that turn on the cap in CheckDamage; see GetExistLimit.
        /// </summary>
        [CustomLabel("伤害限制")]
        public bool IsDamageLimit;
        /// <summary>
        /// Picks whose stats the cap is computed from: 1 uses the unit under CheckTriggerId, 2 the
        /// unit under CheckTargetId, and any other value the tree's own unit.
        /// </summary>
        [Popup("GetDamageLimitUnit", true)]
        [CustomLabel("伤害限制单位")]
        public int DamageLimitUnit;
        /// <summary>
        /// Caps the final damage at the target's current HP plus remaining shield minus 1.
        /// </summary>
        [CustomLabel("不致死")]
        public bool NoDead;
        /// <summary>
        /// Averaged damage is divided by m_TargetNum and, when AverageWave is positive, also by
        /// AverageWave.
        /// </summary>
        [CustomLabel("平摊伤害")]
        public bool IsAverage;
        [Conditional("GetExistAvg", BoolTest.ShowIfTrue)]
        [CustomLabel("平摊伤害波数")]
        public float AverageWave;
        /// <summary>
        /// Acts only when the applied damage is positive: it records the target and fires the
        /// HitTarget trigger with the crit flag.
        /// </summary>
        [CustomLabel("记录命中单位")]
        public bool IsRecord;
        [CustomLabel("记录具体死亡单位")]
        public bool IsRecordDie;

        /// <summary>
        /// Cap as a percent of the chosen unit's BaseAttack. When HpDamageLimit is also positive,
        /// that HP-based cap replaces this one; the two do not combine.
        /// </summary>
        [Conditional("GetExistLimit", BoolTest.ShowIfTrue)]
        [CustomLabel("伤害上限比例-攻击")]
        public float DamageLimit;
        [Conditional("GetExistLimit", BoolTest.ShowIfTrue)]
        [CustomLabel("伤害上限比例-血量")]
        public float HpDamageLimit;
        /// <summary>
        /// Used by CostHpPercent damage: each CostHpPercent percent of max HP already lost adds
        /// CostHpDamagePercent percent to the damage.
        /// </summary>
        [Conditional("GetCostHp", BoolTest.ShowIfTrue)]
        [CustomLabel("每减少生命值比例%")]
        public float CostHpPercent;
        [Conditional("GetCostHp", BoolTest.ShowIfTrue)]
        [CustomLabel("每减少生命值伤害增加比例%")]
        public float CostHpDamagePercent;

        /// <summary>
        /// When positive, replaces the release id as the damage reason passed to target.Damage.
        /// </summary>
        [Popup("GetDamageKind", true)]
        [CustomLabel("伤害种类")]
        public int DamageKind;


        /// <summary>
        /// Target count used to split averaged damage. DoArray sets it, and it defaults to 1.
        /// </summary>
        int m_TargetNum;

        public PopupValues<int> GetDamageType => BehaviourHelper.DamageType;

        /// <summary>
        /// Named by the Conditional attribute on TypeValue, so that field shows only for IgnoreDef.
        /// </summary>
        public bool GetTypeValue => Type == (int)SkillSubType.Damage_IgnoreDef;

        public PopupValues<int> GetDamageLimitUnit => BehaviourHelper.DamageLimitUnit;

        public bool GetExistAvg => IsAverage;

        /// <summary>
        /// True when any cap switch or one of these derived-damage types is set. The same value
        /// shows the cap fields in the editor and makes CheckDamage apply the cap at run time.
        /// </summary>
        public bool GetExistLimit => IsDamageLimit || IsAverage || Type == (int)SkillSubType.Damage_HpPercent
            || Type == (int)SkillSubType.Damage_SelfHpPercent || Type == (int)SkillSubType.Damage_LastHurt
            || Type == (int)SkillSubType.Damage_CostHp || Type == (int)SkillSubType.Damage_Cure
            || Type == (int)SkillSubType.Damage_Image || Type == (int)SkillSubType.Damage_Record;

        public bool GetCostHp => Type == (int)SkillSubType.Damage_CostHpPercent;

        public PopupValues<int> GetDamageKind => BehaviourHelper.DamageKind;

        public override async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            ETRuntimeTree runtimeTree = OwnerRuntimeTree;
            // Reset on every call. It stays 1 when the tree's ImpactTarget flag is set, so
            // averaged damage is then not split across targets.
            m_TargetNum = 1;
            if (!runtimeTree.DData.QueryBoolean("ImpactTarget", false))
            {
                if (targets != null && targets.Count > 0)
                {
                    m_TargetNum = targets.Count;
                }                
            }
            // m_TargetNum is set before this call so that any Execute run during it divides by the
            // current count.
            bool result = await base.DoArray(battleField, releaseID, targets);
            if (result)
            {
                if(targets != null && targets.Length > 0)
                {
                    // The owner's KillAny trigger fires only after a successful, non-empty run in
                    // which the tree's KillTarget flag is set.
                    if (runtimeTree.DData.QueryBoolean("KillTarget", false))
                    {
                        runtimeTree.SubUnit.SkillComponent.OnTriggerSkill(RefTriggerType.KillAny, releaseID);
                    }
                }                
            }
            return result;
        }

        public override async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target)
        {
            // A missing or dead target counts as handled and returns true. Only an unavailable
            // node reports failure.
            if (target == null || target.IsDie)
                return true;
            ETRuntimeTree runtimeTree = OwnerRuntimeTree;
            if (UnAvailable)
                return false;
            DData releaseData = battleField.SkillRelease.Get(releaseID);
            SkillData skillData = releaseData.Query<SkillData>("SkillData");
            Fix64 damageValue = DamagePercent > 0 ? skillData.GetDamage((Fix64)DamagePercent) : releaseData.QueryFix64("ReleaseDamage");
            // Example: ReleaseDamage 0 with DamagePercent −100 gives −100, which skips the damage
            // block and runs the knockback-only branch. Any other non-positive value does nothing
            // beyond BeforeUnitAttacked.
            if (damageValue == 0 && DamagePercent == -100)
                damageValue = (Fix64)(-100);
            Fix3 selfPos = runtimeTree.DData.QueryFix3("Position");
            SkillSubType damageType = (SkillSubType)Type;
            // Damage_Behead later overrides this with the fixed code 502.
            long damageReason = DamageKind > 0 ? DamageKind : releaseID;
            // Called for every live target, before it is known whether damage will actually be
            // dealt.
            SingleComponent<SkillHelper>.Instance.BeforeUnitAttacked(runtimeTree.SubUnit, target);
            if (damageValue > 0)
            {
                //加入固定增伤
                damageValue += runtimeTree.DData.QueryFix64("FixDamageValue");
                // The multiplier starts at 1 plus the tree's ExtDamage. Main skills and their
                // referenced skills also add the owner's Attr_Damage custom buff against this
                // target.
                Fix64 extDamage = (Fix64)1 + runtimeTree.DData.QueryFix64("ExtDamage");
                if (skillData.IsMainSkill || skillData.IsMainRefSkill)
                {
                    extDamage += runtimeTree.SubUnit.UnitData.GetCustomBuffValue(target, BuffCustomType.Attr_Damage);
                }
                Fix64 skillDamage = releaseData.QueryFix64("SkillDamage") * extDamage;//加上技能倍率
                // Example: damageValue 50, SkillDamage 2 and ExtDamage 0.2 give 50 × (2 × 1.2) =
                // 120, so damageRate below is 1.2.
                Fix64 finalDamage = damageValue * skillDamage;//最终技能的乘区。
                if (Type == (int)SkillSubType.Damage_Image || IsAverage)
                {
                    // Example: 120 averaged over 3 targets with AverageWave 2 gives 120 / 3 / 2 =
                    // 20.
                    finalDamage /= m_TargetNum;
                    if (AverageWave > 0)
                    {
                        finalDamage /= AverageWave;
                    }
                    
                }
                // The doubling happens before the type formula, so it carries into every case
                // except Behead, which ignores finalDamage.
                if(runtimeTree.SkillConfig.Other.QueryBoolean("InAbnormalDouble", false) && target.UnitData.InAbnormalCount > 0)
                {
                    finalDamage *= 2;
                }
                SubUnit damageUnit = runtimeTree.SubUnit;
                // For TriggerUnit damage, the unit under CheckTriggerId (when found) supplies the
                // crit roll and the default-case damage. target.Damage still credits the tree's
                // own unit.
                if(damageType == SkillSubType.Damage_TriggerUnit)
                {
                    var triggerId = releaseData.QueryLong("CheckTriggerId");
                    var triggerUnit = battleField.GetUnit(triggerId);
                    if(triggerUnit != null)
                    {
                        damageUnit = triggerUnit;
                    }
                }                
                //暴击计算
                bool isCrit = runtimeTree.DData.QueryBoolean("IsCrit", false) || SingleComponent<SkillHelper>.Instance.GetIsCrit(damageUnit, skillData.Config, target, releaseID);
                
                int atk = 0;
                //击退
                Fix64 hitBackValue = skillData.GetHitBack((Fix64)HitBack);
                Fix64 rangeHitBack = skillData.GetHitBack((Fix64)AreaHitBack);
                if (hitBackValue == Fix64.zero)
                {
                    hitBackValue = runtimeTree.SkillConfig.HitBackDist;
                }
                if (rangeHitBack == Fix64.zero)
                {
                    rangeHitBack = runtimeTree.SkillConfig.SkillType == SkillType.Shoot ? runtimeTree.SkillConfig.RangeHitBack : Fix64.zero;
                }
                hitBackValue = skillData.Unit.UnitData.GetHitBackValue(hitBackValue);
                rangeHitBack = skillData.Unit.UnitData.GetHitBackValue(rangeHitBack);

                // The formulas below treat finalDamage as a percent. Example: damageRate 1.2 on a
                // target with 1000 max HP in Damage_HpPercent gives atk 1200.
                Fix64 damageRate = finalDamage / Fix64.hundred;
                switch (damageType)
                {
                    case SkillSubType.Damage_HpPercent:
                        atk = (target.MaxHp * damageRate).int_value;
                        break;
                    case SkillSubType.Damage_SelfHpPercent:
                        atk = (runtimeTree.SubUnit.MaxHp * damageRate).int_value;
                        break;
                    // Value uses finalDamage directly as a flat amount, with no GetExtDamage or
                    // crit handling.
                    case SkillSubType.Damage_Value:
                        atk = finalDamage.int_value;
                        break;
                    case SkillSubType.Damage_LastHurt:
                        atk = (runtimeTree.SubUnit.LastDamage * damageRate).int_value;
                        break;
                    case SkillSubType.Damage_Record:
                        atk = (runtimeTree.DData.QueryFix64("RecordDamageValue") * damageRate).int_value;
                        break;
                    case SkillSubType.Damage_CostHp:
                        atk = (target.LifeComponent.CostHp * damageRate).int_value;
                        break;
                    // Example: CostHp 300 of MaxHp 1000 with CostHpPercent 10 gives costNum
                    // floor(30 / 10) = 3. CostHpDamagePercent 20 then makes the multiplier 3 × 0.2
                    // + 1 = 1.6. A non-positive CostHpPercent gives a multiplier of 1.
                    case SkillSubType.Damage_CostHpPercent:
                        Fix64 costDamage = damageRate * SingleComponent<SkillHelper>.Instance.GetExtDamage(skillData, target, releaseID);
                        Fix64 costNum = CostHpPercent <= 0 ? Fix64.zero : Fix64.Floor(Fix64.New(target.LifeComponent.CostHp) / Fix64.New(target.MaxHp) * Fix64.hundred / CostHpPercent);
                        Fix64 costRate = CostHpDamagePercent / Fix64.hundred;
                        costDamage = (costNum * costRate + Fix64.one) * costDamage;
                        atk = runtimeTree.SubUnit.GetDamage(target.Id, costDamage, isCrit, releaseID, 0, default(Fix64));
                        break;
                    case SkillSubType.Damage_Cure:
                        atk = (releaseData.QueryInt("CauseCure", 0) * damageRate).int_value;
                        break;
                    // Example: TypeValue 30 gives ignoreRate 0.7, passed to GetDamage alongside
                    // the argument 1.
                    case SkillSubType.Damage_IgnoreDef:
                        Fix64 ignoreDamage = damageRate * SingleComponent<SkillHelper>.Instance.GetExtDamage(skillData, target, releaseID);
                        Fix64 ignoreRate = TypeValue <= 0 || TypeValue >= 100 ? Fix64.zero : (Fix64.hundred - TypeValue) / Fix64.hundred;
                        atk = runtimeTree.SubUnit.GetDamage(target.Id, ignoreDamage, isCrit, releaseID, 1, ignoreRate);
                        break;
                    // Deals the target's current HP regardless of finalDamage and reports the
                    // fixed reason 502.
                    case SkillSubType.Damage_Behead:
                        atk = target.Hp;
                        damageReason = 502;
                        break;
                    // All other types, TriggerUnit included, go through damageUnit's GetDamage
                    // with the extra damage from GetExtDamage.
                    default:
                        Fix64 normalDamage = damageRate * SingleComponent<SkillHelper>.Instance.GetExtDamage(skillData, target, releaseID);
                        atk = damageUnit.GetDamage(target.Id, normalDamage, isCrit, releaseID, 0, default(Fix64));
                        break;
                }

                //最后计算伤害加深
                Fix64 bonus = Fix64.zero;
                // Example with LostDamageLimit 0, LostDamage 10, LostDamageValue 5 and HpPercent
                // 0.65: percent is 1 − 0.65 = 0.35, lostNum is floor(0.35 / 0.1) = 3, bonus is
                // 0.15, and atk is multiplied by 1.15 at once.
                if(LostDamage > 0)
                {
                    Fix64 percent = Fix64.one;
                    // Only with a positive limit can this block add DeepDamageValue, and only when
                    // DeepDamage itself is not set.
                    if(LostDamageLimit>0)
                    {
                        percent = LostDamageLimit / Fix64.hundred;
                        if(DeepDamage <= 0 && target.HpPercent <= percent)
                        {
                            bonus += DeepDamageValue / Fix64.hundred;
                        }
                    }
                    percent -= target.HpPercent;
                    Fix64 lostNum = percent <= 0 ? Fix64.zero : Fix64.Floor(percent / (Fix64.New(LostDamage) / Fix64.hundred));
                    if (lostNum > 0)
                    {
                        Fix64 lostAdd = lostNum * Fix64.New(LostDamageValue);
                        bonus += lostAdd / Fix64.hundred;
                    }
                    if(bonus>0)
                    {
                        // The bonus is applied immediately unless both DeepDamage and
                        // LostDamageLimit are set. In that case it is held so it is added to the
                        // DeepDamage bonus below and applied as one multiplier.
                        if(DeepDamage <= 0 || LostDamageLimit <= 0)
                        {
                            atk = (atk * (Fix64.one + bonus)).int_value;
                            bonus = Fix64.zero;
                        }
                    }
                }
                // Example: DeepDamage 30 and DeepDamageValue 20 at HpPercent 0.25 add 0.2, so atk
                // becomes atk × 1.2, plus any held-over lost-HP bonus.
                if(DeepDamage > 0 && target.HpPercent <= (DeepDamage / Fix64.hundred))
                {
                    bonus += DeepDamageValue / Fix64.hundred;
                }
                if(bonus>0)
                {
                    atk = (atk * (Fix64.one + bonus)).int_value;
                }
                // Each later bonus multiplies the already-increased atk, so the bonuses compound:
                // 1.2 then 1.1 gives 1.32.
                if (HighDamage > 0 && target.HpPercent >= (HighDamage / Fix64.hundred))
                {
                    atk = (atk * (Fix64.one + (HighDamageValue / Fix64.hundred))).int_value;
                }
                if (ExistShieldDamage > 0 && target.UnitData?.Shield != null && target.UnitData.Shield.TotalRemainShield > 0)
                {
                    atk = (atk * (Fix64.one + (ExistShieldDamage / Fix64.hundred))).int_value;
                }
                // The cap and the minimum are enforced after every bonus, so bonuses cannot push
                // damage past the limit.
                atk = CheckDamage(battleField, releaseData, atk, target);
                // realDamage is what target.Damage reports back. It alone gates recording and is
                // what AfterDamage receives.
                int realDamage = target.Damage(atk, isCrit, runtimeTree.SubUnit.Id, damageReason);
                if (realDamage > 0 && IsRecord)
                {
                    RecordUnit(target);
                    runtimeTree.SubUnit.SkillComponent?.OnTriggerSkill(RefTriggerType.HitTarget, releaseID, target, data => { data.SetBoolean("IsCrit", isCrit); });
                }
                if (hitBackValue > 0)
                {
                    // Direction is +1 when the attacker is left of or level with the target,
                    // otherwise −1.
                    target.MoveComponent?.PlayHitBack(hitBackValue, runtimeTree.SubUnit.Position.x <= target.Position.x ? 1 : -1, runtimeTree.SubUnit.Id);
                }
                else if (rangeHitBack > Fix64.zero)
                {
                    // Area knockback uses the position read at the start of Execute rather than
                    // the unit's current position.
                    target.MoveComponent?.PlayHitBack(rangeHitBack, selfPos, runtimeTree.SubUnit.Id);
                }
                SingleComponent<SkillHelper>.Instance.AfterDamage(runtimeTree, target, realDamage, IsRecordDie);
            }
            else if (damageValue == (-100))
            {
                //无伤害
                //击退
                Fix64 hitBackValue = skillData.GetHitBack((Fix64)HitBack);
                // Resolves knockback the same way as the damage branch, but deals no damage.
                Fix64 rangeHitBack = skillData.GetHitBack((Fix64)AreaHitBack);
                if (hitBackValue == Fix64.zero)
                {
                    hitBackValue = runtimeTree.SkillConfig.HitBackDist;
                }
                if (rangeHitBack == Fix64.zero)
                {
                    rangeHitBack = runtimeTree.SkillConfig.SkillType == SkillType.Shoot ? runtimeTree.SkillConfig.RangeHitBack : Fix64.zero;
                }
                hitBackValue = skillData.Unit.UnitData.GetHitBackValue(hitBackValue);
                rangeHitBack = skillData.Unit.UnitData.GetHitBackValue(rangeHitBack);
                if (hitBackValue > 0)
                {
                    target.MoveComponent?.PlayHitBack(hitBackValue, runtimeTree.SubUnit.Position.x <= target.Position.x ? 1 : -1, runtimeTree.SubUnit.Id);
                }
                else if (rangeHitBack > Fix64.zero)
                {
                    target.MoveComponent?.PlayHitBack(rangeHitBack, selfPos, runtimeTree.SubUnit.Id);
                }
            }
            // Returns true on every path past the availability check, whether or not damage was
            // dealt.
            return true;
        }

        /// <summary>
        /// Example: HpDamageLimit 10 on a unit with MaxHp 2000 caps damage at 200. Damage of 0 or
        /// less then becomes 1, and NoDead with CurHp 100 and shield 50 caps it at 149.
        /// </summary>
        private int CheckDamage(BaseBattleField battleField, DData releaseData, int damage, SubUnit target)
        {
            int realDamage = damage;
            // The same switches that show the cap fields in the editor enable the cap here.
            if(GetExistLimit)
            {
                SubUnit unit;
                switch (DamageLimitUnit)
                {
                    case 1:
                        var triggerId = releaseData.QueryLong("CheckTriggerId");
                        unit = battleField.GetUnit(triggerId);
                        break;
                    case 2:
                        var checkId = releaseData.QueryLong("CheckTargetId");
                        unit = battleField.GetUnit(checkId);
                        break;
                    default:
                        unit = RuntimeTree.SubUnit;
                        break;
                }
                // An id that resolves to no unit falls back to the tree's unit instead of skipping
                // the cap.
                if(unit == null)
                {
                    unit = RuntimeTree.SubUnit;
                }
                // With neither cap percent positive, limitValue equals the damage and the Min has
                // no effect.
                int limitValue = realDamage;
                if (DamageLimit > 0)
                {
                    limitValue = (unit.UnitData.BaseAttack * DamageLimit / Fix64.hundred).int_value;
                }
                if (HpDamageLimit > 0)
                {
                    limitValue = (unit.MaxHp * HpDamageLimit / Fix64.hundred).int_value;
                }
                realDamage = Math.Min(limitValue, realDamage);
            }
            // Non-positive results become 1 before the NoDead cap is considered.
            if (realDamage <= 0)
                realDamage = 1;
            if(NoDead)
            {
                realDamage = Math.Min(target.LifeComponent.CurHp + (target.UnitData.Shield?.TotalRemainShield ?? 0) - 1, realDamage);
            }
            return realDamage;
        }
    }
}
