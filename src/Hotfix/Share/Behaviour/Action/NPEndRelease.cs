/*
 * Ends a skill release at its peak attack. When the release's wave and attack index reach the
 * first position (IsFirst) or the last one, it retains the release, fires LastAfter, calls
 * AfterRelease and sets IsEnd. IsEnd makes this happen once per release.
 */
using NPBehave;
using ETModel;
using System;

namespace ETHotfix
{
    [Serializable]
    [NodeMenuLabel("技能进入冷却")]
    public class NPEndRelease : NPImpactData
    {
        [CustomLabel("是否第一个结束")]
        public bool IsFirst;

        public override Func<bool, Action.Result> GetFunc2ToBeDone()
        {
            Func2 = OnFunc2;
            return Func2;
        }

        private Action.Result OnFunc2(bool isStop)
        {
            // A stop request succeeds without ending the release.
            if (isStop)
                return Action.Result.Success;
            if (UnAvailable)
                return SetResult(Action.Result.Failed);
            ETRuntimeTree runtimeTree = OwnerRuntimeTree;
            BaseBattleField battleField = runtimeTree.BattleField;
            var releaseId = runtimeTree.ReleaseId;
            DData releaseData = battleField.SkillRelease.Get(releaseId);
            // IsEnd keeps the same release from being ended twice when several of these nodes run.
            if (releaseData.QueryBoolean("IsEnd", false))
                return Action.Result.Success;
            SkillData skillData = releaseData.Query<SkillData>("SkillData");
            int wave = releaseData.QueryInt("Wave", 0);
            int maxWave = releaseData.QueryInt("MaxWave", 0);
            int atkIndex = releaseData.QueryInt("AtkIndex", 0);
            int maxAtkIndex = releaseData.QueryInt("MaxAtkIndex", 0);
            //巅峰
            bool isPeak = false;
            if (IsFirst)
            {
                // Example: with MaxWave 3 and MaxAtkIndex 2, IsFirst fires at wave 1, attack 1;
                // otherwise the node fires at wave 3, attack 2. Missing values read as 0.
                isPeak = wave == 1 && atkIndex == 1;
            }
            else
            {
                isPeak = wave == maxWave && atkIndex == maxAtkIndex;
            }

            if (isPeak)
            {
                //避免连击失败
                battleField.SkillRelease.RefRetain(releaseId,1);

                skillData.Unit.SkillComponent?.OnTriggerSkill(RefTriggerType.LastAfter, releaseId);
                skillData.AfterRelease(releaseId);
                releaseData.SetBoolean("IsEnd", true);
            }
            return Action.Result.Success;
        }
    }
}
