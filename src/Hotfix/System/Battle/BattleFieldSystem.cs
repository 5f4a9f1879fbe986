/*
 * Runs skill behaviour trees frame by frame. Release stores the release data under a new id and
 * builds a tree from the skill config's BSON nodes. It adds the tree to the battlefield and
 * returns a task that the tree completes when it stops. The battlefield Tick lowers cooldowns and
 * advances every tree, dropping those that report they have stopped. The tree Tick runs nodes as a
 * sequence that resumes at the node left in progress.
 */
using System;
using System.Linq;
using ETModel;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace ETHotfix
{
    public static class BattleFieldSystem
    {
        /// <summary>
        /// 释放技能: 记下释放数据, 用技能配置的节点建行为树; 返回的任务在行为树放开施法者时完成
        /// </summary>
        public static ETTask Release(this BaseBattleField self, SkillData skill, LongArray targets, Action<DData> init)
        {
            long releaseId = IdGenerater.GenerateId();
            // Every release starts with SkillDamage at Fix64.one; nodes find this entry through
            // the tree's ReleaseId.
            self.SkillRelease[releaseId] = new DData { { "SkillData", skill }, { "SkillDamage", Fix64.one }, { "Targets", targets } };
            var tree = new ETRuntimeTree { BattleField = self, ReleaseId = releaseId, SubUnit = skill.Unit, SkillConfig = skill.Config };
            var task = new ETTask();
            tree.DData.Set("ReleaseTask", task);
            init?.Invoke(tree.DData);
            foreach (BsonDocument data in skill.Config.Tree)
            {
                var node = (NPImpactData)BsonSerializer.Deserialize(data, Type.GetType("ETHotfix." + data["_t"].AsString));
                node.OwnerRuntimeTree = tree;
                // Each stored function is called with false to run a frame and with true to stop a
                // node that is in progress.
                tree.Nodes.Add(node.GetFunc2ToBeDone());
            }
            self.Trees.Add(tree);
            return task;
        }

        /// <summary>
        /// 战斗的一帧: 技能冷却减一, 每棵行为树执行一帧, 移除停止的
        /// </summary>
        public static void Tick(this BaseBattleField self)
        {
            // Only cooldowns above zero are lowered, so they bottom out at 0.
            foreach (SkillData skill in self.Units.Values.SelectMany(unit => unit.SkillComponent.Skills).Where(skill => skill.CoolDown > 0))
                skill.CoolDown--;
            // The tree list is copied first so stopped trees can be removed while the loop runs.
            foreach (ETRuntimeTree tree in self.Trees.ToList())
            {
                if (!tree.Tick())
                    self.Trees.Remove(tree);
            }
        }

        /// <summary>
        /// 行为树的一帧: 从当前节点起顺序执行, Progress等下一帧, 失败或全部完成时下一帧从头开始(同NPBehave的Root);
        /// 请求停止后停下进行中的节点, 放开施法者(ReleaseTask), 返回false
        /// </summary>
        public static bool Tick(this ETRuntimeTree self)
        {
            // In one frame, nodes run until one returns Progress. With nodes [A succeeds, B in
            // progress], A and B run in the same frame, Index stays 1, and the next frame resumes
            // at B.
            while (!self.IsStop && (self.Result = self.Nodes[self.Index](false)) != Action.Result.Progress)
            {
                // A failure, or running past the last node, resets to the first node, which then
                // runs on the next frame.
                if (self.Result == Action.Result.Failed || ++self.Index == self.Nodes.Count)
                {
                    self.Index = 0;
                    return true;
                }
            }
            if (!self.IsStop)
                return true;
            // A node that was still in progress is called with true so it can stop.
            if (self.Result == Action.Result.Progress)
                self.Nodes[self.Index](true);
            self.DData.Query<ETTask>("ReleaseTask")?.SetResult();
            // The task is removed after being completed, so it is completed only once.
            self.DData.Remove("ReleaseTask");
            return false;
        }
    }
}
