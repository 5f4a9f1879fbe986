/*
 * Stops the behaviour tree. While traversal tasks or child waits are still pending, it instead
 * completes the stored release task and flags the tree for auto-disposal.
 */
using System;
using NPBehave;
using ETModel;
namespace ETHotfix
{
    [Serializable]
    [NodeMenuLabel("结束行为树")]
    public class NPEndTree : NPImpactData
    {
        public override Func<bool, Action.Result> GetFunc2ToBeDone()
        {
            Func2 = OnFunc2;
            return Func2;
        }

        Action.Result OnFunc2(bool isStop)
        {
            if (isStop)
                return Action.Result.Failed;
            if (RuntimeTree.DData.QueryInt("TraverseTaskCount", 0) > 0)
            {
                AutoDispose();
                // Every non-stop case returns Progress, so the node never reports success; a stop
                // request returns Failed.
                return Action.Result.Progress;
            }
            if (RuntimeTree.DData.QueryInt("ChildWaitCount", 0) > 0)
            {
                AutoDispose();
                return Action.Result.Progress;
            }
            RuntimeTree.RequestStop();
            return Action.Result.Progress;
        }

        private void AutoDispose()
        {
            if (RuntimeTree.DData.ContainsKey("ReleaseTask"))
            {
                OwnerRuntimeTree.DData.SetBoolean("AutoDispose", true);
                ETTask task = RuntimeTree.DData.Query<ETTask>("ReleaseTask");
                // The key is removed before SetResult, so a repeated call finds no key and the
                // task completes only once.
                RuntimeTree.DData.Remove("ReleaseTask");
                if (task == null)
                    return;
                task.SetResult();
            }
        }
    }
}
