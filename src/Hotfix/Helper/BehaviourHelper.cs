/*
 * Static option lists for the behaviour-tree editor's dropdowns. Each list pairs stored values
 * with display labels at matching indexes.
 */
using System;
using System.Linq;
using ETModel;

namespace ETHotfix
{
    /// <summary>
    /// 行为树节点在编辑器中的下拉选项
    /// </summary>
    public static class BehaviourHelper
    {
        /// <summary>
        /// Values and names both come from SkillSubType in declaration order, so Options[i] labels
        /// Values[i].
        /// </summary>
        public static readonly PopupValues<int> DamageType = new PopupValues<int> { Values = Enum.GetValues<SkillSubType>().Select(type => (int)type).ToList(), Options = Enum.GetNames<SkillSubType>().ToList() };

        /// <summary>
        /// The labels are self, triggering unit and checked target, for 0, 1 and 2.
        /// </summary>
        public static readonly PopupValues<int> DamageLimitUnit = new PopupValues<int> { Values = { 0, 1, 2 }, Options = { "自身", "触发单位", "检查目标" } };

        public static readonly PopupValues<int> DamageKind = new PopupValues<int> { Values = { 0, 502 }, Options = { "技能", "斩杀" } };

        /// <summary>
        /// The only choice is the empty string, labelled as self.
        /// </summary>
        public static PopupValues<string> GetAttrTargets() => new PopupValues<string> { Values = { "" }, Options = { "自身" } };
    }

    public static class ComposeBattleAttrHelper
    {
        /// <summary>
        /// This list is left empty, so its dropdown offers no choices.
        /// </summary>
        public static readonly PopupValues<int> GetTypes = new PopupValues<int>();

        public static readonly PopupValues<int> GetConditionTypes = new PopupValues<int> { Values = Enum.GetValues<ComposeBattleAttrTarget>().Select(type => (int)type).ToList(), Options = Enum.GetNames<ComposeBattleAttrTarget>().ToList() };
    }
}
