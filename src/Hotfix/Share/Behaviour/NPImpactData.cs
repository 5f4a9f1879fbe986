/*
 * Base class for behaviour-tree skill nodes. The tree polls the delegate from GetFunc2ToBeDone.
 * When a poll finds no run in progress, it starts DoArray over the release's Targets and returns
 * Progress. Later polls return Progress until the task's completion callback stores Success or
 * Failed. The private result field is the state shared between polls and that callback.
 */
using System;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 技能行为树节点的基类: 默认对本次释放的目标逐个执行
    /// </summary>
    public abstract class NPImpactData
    {
        public ETRuntimeTree OwnerRuntimeTree;

        protected Func<bool, Action.Result> Func2 { get; set; }

        private Action.Result result;

        public ETRuntimeTree RuntimeTree => OwnerRuntimeTree;

        /// <summary>
        /// 行为树已请求停止或施法者已死亡
        /// </summary>
        public bool UnAvailable => OwnerRuntimeTree.IsStop || OwnerRuntimeTree.SubUnit.IsDie;

        protected Action.Result SetResult(Action.Result value) => result = value;

        /// <summary>
        /// 每帧调用, 开始时对释放的目标执行DoArray, 完成前返回Progress
        /// </summary>
        public virtual Func<bool, Action.Result> GetFunc2ToBeDone()
        {
            Func2 = isStop =>
            {
                if (isStop)
                    return SetResult(Action.Result.Failed);
                // Any stored result other than Progress starts a new run, including a finished
                // Success or Failed, so a poll after completion runs the targets again.
                if (result != Action.Result.Progress)
                {
                    if (UnAvailable)
                        return SetResult(Action.Result.Failed);
                    // Progress is stored before DoArray starts. If the task completes
                    // synchronously, its callback sets the final result first; setting Progress
                    // afterwards would overwrite that result.
                    SetResult(Action.Result.Progress);
                    BaseBattleField battleField = RuntimeTree.BattleField;
                    ETTask<bool> task = DoArray(battleField, RuntimeTree.ReleaseId, battleField.SkillRelease.Get(RuntimeTree.ReleaseId).Query<LongArray>("Targets"));
                    task.OnCompleted(() => SetResult(task.GetResult() ? Action.Result.Success : Action.Result.Failed));
                }
                return result;
            };
            return Func2;
        }

        public virtual async ETTask<bool> DoArray(BaseBattleField battleField, long releaseID, LongArray targets)
        {
            // Targets run one at a time in list order. The first false skips the rest and fails
            // the node, and an empty list succeeds.
            foreach (long id in targets)
            {
                if (!await Execute(battleField, releaseID, battleField.GetUnit(id)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The default succeeds without acting on the target; subclasses override it to apply their
        /// effect.
        /// </summary>
        public virtual async ETTask<bool> Execute(BaseBattleField battleField, long releaseID, SubUnit target) => true;

        /// <summary>
        /// 记录命中单位
        /// </summary>
        protected void RecordUnit(SubUnit target) => RuntimeTree.DData.AddId("RecordUnits", target.Id);
    }
}
