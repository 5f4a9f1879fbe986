/*
 * Runs a one-off skill simulation from JSON arguments and reports the outcome. It builds a fresh
 * battlefield whose random source is seeded from "seed" and creates units from "units". It then
 * gives the caster the main skill plus its referenced skills and releases the main skill at
 * "targets". The battlefield is ticked until the frame limit is reached or no behaviour tree is
 * left. The reply holds each unit's hp, shield and position, the main skill's cooldown, the number
 * of frames run and whether the release task completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    public static class BattleHelper
    {
        /// <summary>
        /// battle {json}: 在新战场中由施法者对目标释放技能, 逐帧运行行为树到结束(最多frames帧), release预设释放数据, 返回单位与技能冷却
        /// </summary>
        public static DData Battle(DData args)
        {
            // The same seed always gives the same random sequence, so repeated calls with equal
            // input give equal results; a missing seed becomes 0.
            var battleField = new BaseBattleField { Random = new RandomX(new Random(args.QueryInt("seed"))) };
            foreach (IDictionary<string, object> value in args.Query<IEnumerable>("units") ?? new object[0])
            {
                var data = new DData(value);
                var unit = new SubUnit { Id = data.QueryLong("id"), BattleField = battleField, Position = { x = data.QueryFloat("position") } };
                // When "maxHp" is absent it falls back to "hp", so the unit starts at full health.
                unit.LifeComponent = new LifeComponent { MaxHp = data.QueryInt("maxHp", data.QueryInt("hp")), CurHp = data.QueryInt("hp") };
                unit.UnitData = new UnitData { BaseAttack = data.QueryInt("attack"), Defence = data.QueryInt("defence"), Crit = data.QueryInt("crit"), InAbnormalCount = data.QueryInt("abnormal"), Shield = { TotalRemainShield = data.QueryInt("shield") }, CustomBuff = data.QueryDData("buff") ?? new DData() };
                unit.MoveComponent = new MoveComponent { Unit = unit };
                unit.SkillComponent = new SkillComponent { Unit = unit };
                // Units are stored through the indexer, so a duplicate id replaces the earlier
                // unit instead of throwing.
                battleField.Units[unit.Id] = unit;
            }
            SubUnit caster = battleField.GetUnit(args.QueryLong("caster"));
            SkillConfig config = SkillConfigCategory.Instance.Get(args.QueryInt("skill"));
            // An unknown caster id or skill id returns an error before any skill is registered or
            // released.
            if (caster == null || config == null)
                return ResponseUtil.CommonError("Data_Error");
            var skill = new SkillData { Unit = caster, Config = config, IsMainSkill = true };
            caster.SkillComponent.Skills.Add(skill);
            foreach (int id in config.RefSkills)
                caster.SkillComponent.Skills.Add(new SkillData { Unit = caster, Config = SkillConfigCategory.Instance.Get(id), IsMainRefSkill = true });
            var targets = new LongArray();
            targets.AddRange(args.QueryLongList("targets"));
            // The "tree" object is merged into the new tree's data inside Release, after
            // ReleaseTask is stored and before the nodes are built.
            ETTask released = battleField.Release(skill, targets, data => data.Merge(args.QueryDData("tree")));
            // The battlefield is new and Release appends exactly one tree, so Trees[0] is the tree
            // of this release.
            battleField.SkillRelease.Get(battleField.Trees[0].ReleaseId).Merge(args.QueryDData("release"));
            int frame = 0;
            // The loop stops early once every tree has stopped; for example, with frames 10 and a
            // tree that stops on its 4th tick, the reply reports frames 4.
            for (int frames = args.QueryInt("frames", 10); frame < frames && battleField.Trees.Count > 0; frame++)
                battleField.Tick();
            DData reply = ResponseUtil.Success;
            reply["units"] = new DData(battleField.Units.Values.ToDictionary(unit => unit.Id.ToString(), unit => (object)new DData { { "hp", unit.Hp }, { "shield", unit.UnitData.Shield.TotalRemainShield }, { "position", (double)unit.Position.x } }));
            reply["cooldown"] = skill.CoolDown;
            reply["frames"] = frame;
            // True only if the tree stopped within the frames run, because only a stopping tree
            // completes the release task.
            reply["released"] = released.IsCompleted;
            return reply;
        }
    }
}
