/*
 * Holds the state of one battle: units by id, per-release data by release id, the running
 * behaviour trees and the battle's random source. Every tree refers back to its battlefield and
 * release id.
 */
using System;
using System.Collections.Generic;

namespace ETModel
{
    /// <summary>
    /// 战场: 单位、技能释放数据、运行中的行为树
    /// </summary>
    public class BaseBattleField
    {
        public Dictionary<long, SubUnit> Units = new Dictionary<long, SubUnit>();
        public SkillRelease SkillRelease = new SkillRelease();
        public List<ETRuntimeTree> Trees = new List<ETRuntimeTree>();
        public RandomX Random;

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public SubUnit GetUnit(long id) => Units.TryGetValue(id, out var unit) ? unit : null;
    }

    /// <summary>
    /// 每次释放的数据(SkillData、SkillDamage、Targets、波数...), 键为释放id
    /// </summary>
    public class SkillRelease : Dictionary<long, DData>
    {
        public DData Get(long releaseId) => TryGetValue(releaseId, out var data) ? data : null;

        /// <summary>
        /// 引用计数, 连击未完时保留释放数据
        /// </summary>
        public void RefRetain(long releaseId, int count) => Get(releaseId).SetInt("RefCount", Get(releaseId).QueryInt("RefCount") + count);
    }

    /// <summary>
    /// 运行中的技能行为树: 节点按顺序逐帧执行, 直到请求停止
    /// </summary>
    public class ETRuntimeTree
    {
        public DData DData = new DData();
        public SubUnit SubUnit;
        public SkillConfig SkillConfig;
        public BaseBattleField BattleField;
        public long ReleaseId;
        /// <summary>
        /// Each node is called with false to run a frame and with true to stop while in progress.
        /// </summary>
        public List<Func<bool, Action.Result>> Nodes = new List<Func<bool, Action.Result>>();
        /// <summary>
        /// The node the next frame starts or resumes at.
        /// </summary>
        public int Index;

        /// <summary>
        /// 当前节点上一次的结果, Progress为进行中
        /// </summary>
        public Action.Result Result;
        public bool IsStop;

        /// <summary>
        /// Only sets the flag; the next tree tick stops the node that is in progress and completes
        /// the release task.
        /// </summary>
        public void RequestStop() => IsStop = true;
    }
}
