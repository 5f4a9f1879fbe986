using MongoDB.Bson;

namespace ETModel
{
    public class SkillConfig : Config
    {
        /// <summary>
        /// 冷却(帧)
        /// </summary>
        public int CoolDown;
        public float HitBackDist;
        public SkillType SkillType;
        public float RangeHitBack;

        /// <summary>
        /// 作为引用技能时的触发时机
        /// </summary>
        public RefTriggerType Trigger;

        /// <summary>
        /// 引用技能, 释放者同时拥有
        /// </summary>
        public int[] RefSkills = new int[0];
        public DData Other = new DData();

        /// <summary>
        /// 行为树节点, 按顺序执行: {"_t":节点类型, 节点字段...}
        /// </summary>
        public BsonDocument[] Tree;
    }

    public class SkillConfigCategory : ConfigCategory<SkillConfigCategory, SkillConfig>
    {
    }
}
