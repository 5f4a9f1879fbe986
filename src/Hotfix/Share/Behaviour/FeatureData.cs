/*
 * Describes one attribute feature configured in the editor. Choosing a target and a type in the
 * popups composes Key, choosing an ability clears it, and the Get* properties decide which value
 * fields are shown. At run time RefreshKey derives FinalKey from Key, optionally prefixed with the
 * receiving unit's floor. FeatureDataList holds these entries as a serialized list.
 */
using ETModel;
using NPBehave;
using System;

namespace ETHotfix
{
    [Serializable]
    public class FeatureData
    {
        [CustomLabel("是否数组")]
        public bool IsArray;
        [CustomLabel("属性名")]
        public string Key;
        [CustomLabel("子ID")]
        public int SubId;
        /// <summary>
        /// Changing this triggers OnAbilitySelected, and any ability above 0 empties Key.
        /// </summary>
        [Popup(new[] { (int)BuffCustomType.None, (int)BuffCustomType.Teleport,
            (int)BuffCustomType.AtkPoint, (int)BuffCustomType.TargetDamage, (int)BuffCustomType.AtkAbandoned,
            (int)BuffCustomType.TransferDamage}, new[] { "无", "瞬移", "攻击位置", "对XX伤害加成", "！废弃能力！",
                "转移伤害"
            })]
        [ChangeTrigger("OnAbilitySelected")]
        [CustomLabel("可选能力")]
        public int SelectAbility = 0;


        /// <summary>
        /// Any choice other than 0, 1001 or 1002 shows PercentValue and hides Value and Upper; −1
        /// also shows CustomFeature.
        /// </summary>
        [Popup(new[] { 0, -1, -2, 1, 4, 5, 2, 6, 7, 1000, 1001, 1002 },
            new[] { "无", "自定义属性", "当前属性", "生命", "物攻", "法攻", "攻击", "物防", "魔防",
                "品质", "释放技能主ID", "释放技能ID"
            })]
        [CustomLabel("基于目标属性")]
        public int FromType = 0;
        /// <summary>
        /// Only 1 changes FinalKey in RefreshKey; 2 leaves Key as it is.
        /// </summary>
        [Popup(new[]{ 0,1,2}, new[] { "无",
            "目标层数","目标列数"
            })]
        [CustomLabel("实时属性名")]
        public int RealKeyType = 0;
        /// <summary>
        /// The compose fields appear only while Key is exactly CustomBuff, which means no target
        /// prefix was combined into it.
        /// </summary>
        [Conditional("GetCustomDamageType", BoolTest.ShowIfTrue)]
        [Popup("GetComposeTypes", true)]
        [CustomLabel("组合效果类型")]
        public int CustomDamageMainType;
        [Conditional("GetCustomDamageType", BoolTest.ShowIfTrue)]
        [Popup("GetComposeCondtionTypes", true)]
        [CustomLabel("组合条件类型")]
        public int CustomDamageType;
        /// <summary>
        /// The target string forms the prefix of Key. Target changes are ignored while Key is
        /// exactly CustomBuff.
        /// </summary>
        [Popup("GetAttrTargets", true)]
        [ChangeTrigger("OnTargetSelected")]
        [CustomLabel("可选目标")]
        public string SelectTarget = "";

        /// <summary>
        /// The chosen type string becomes the suffix of Key.
        /// </summary>
        [Popup(new[] {"",
            "HpPercent","AtnPercent","IntPercent","AtkPercent","DefPercent","ResPercent","DefendPercent",
            "Damage","DamageReduce","AtkSpeed" , "ShieldPercent","AtkShieldDamage","AtkArmorDamage","CureTarget"
            ,"DazeDamage","BurnDamage","FrozenDamage","SlowDamage","BleedDamage","Crit",
            "RealDamage" , "CustomBuff", "LowHpSelfDamage", "HighHpSelfDamage", "LowHpDamage", "HighHpDamage", "LowDistDamage", "HighDistDamage"
            }, new[] { "自定义","增加生命比例","增加物攻比例" , "增加法攻比例" , "增加攻击比例", "增加物防比例", "增加魔防比例",
            "增加防御比例", "增加伤害比例", "增加伤害减免比例" , "增加攻速比例" ,"护盾百分比加成","攻击护盾增伤"
            ,"攻击装甲增伤","治愈效果增强", "对眩晕单位伤害比例","对灼烧单位伤害比例" , "对冰冻单位伤害比例",
            "对减速单位伤害比例","对流血单位伤害比例", "暴击率", "实时伤害", "组合属性", "自身血量低于[X],伤害加成", "自身血量高于[X]，伤害加成"
            , "目标血量低于[X],伤害加成", "目标血量高于[X]，伤害加成"
           , "目标距离近于[X]，伤害加成","目标距离远于[X]，伤害加成"
            })]
        [ChangeTrigger("OnTypeSelected")]
        [CustomLabel("可选类型")]
        public string SelectType = "";
        [Conditional("GetIsFormCustomFeature", BoolTest.ShowIfTrue)]
        [CustomLabel("自定义属性名")]
        public string CustomFeature;
        [Conditional("GetIsCustomComposeKey", BoolTest.ShowIfTrue)]
        [CustomLabel("组合键")]
        public string CustomComposeKey;
        /// <summary>
        /// Hidden whenever the feature is an array or percent-based.
        /// </summary>
        [Conditional("GetIsValue", BoolTest.ShowIfFalse)]
        [CustomLabel("数值")]
        public float Value;
        [Conditional("GetIsArray", BoolTest.ShowIfTrue)]
        [SerializeFieldList(EmptyLabel = "无", CustomLabel = "数值列表")]
        public FloatList Values = new FloatList();
        [Conditional("GetIsPercent", BoolTest.ShowIfTrue)]
        [CustomLabel("比例%")]
        public float PercentValue;

        /// <summary>
        /// Shown for the Target, BattleId and LifeComponentBuffCountValue conditions;
        /// CustomComposeKey is shown only for the first two.
        /// </summary>
        [Conditional("GetIsCustomComposeLimit", BoolTest.ShowIfTrue)]
        [CustomLabel("组合限制")]
        public float Limit;
        [Conditional("GetIsValue", BoolTest.ShowIfFalse)]
        [CustomLabel("上限(如有就都有）")]
        public float Upper;

        public PopupValues<string> GetAttrTargets => BehaviourHelper.GetAttrTargets();

        public bool GetCustomDamageType => Key == "CustomBuff";

        public PopupValues<int> GetComposeTypes => ComposeBattleAttrHelper.GetTypes;

        public PopupValues<int> GetComposeCondtionTypes => ComposeBattleAttrHelper.GetConditionTypes;

        public bool GetIsCustomComposeKey => CustomDamageType == (int)ComposeBattleAttrTarget.Target
            || CustomDamageType == (int)ComposeBattleAttrTarget.BattleId;

        public bool GetIsFormCustomFeature => FromType == -1;

        public bool GetIsPercent => FromType != 0
            && FromType != 1001
            && FromType != 1002;

        public bool GetIsValue => IsArray || GetIsPercent;

        public bool GetIsCustomComposeLimit => CustomDamageType == (int)ComposeBattleAttrTarget.Target
            || CustomDamageType == (int)ComposeBattleAttrTarget.BattleId || CustomDamageType == (int)ComposeBattleAttrTarget.LifeComponentBuffCountValue;

        public bool GetIsArray => IsArray;

        void OnTypeSelected(string from, string to)
        {
            if (from == to)
                return;
            OnChange();
        }
        void OnAbilitySelected(int from, int to)
        {
            if (from == to)
                return;
            OnChange();
        }

        /// <summary>
        /// Example: target T with type HpPercent gives Key THpPercent. Both branches do the same,
        /// so an empty SelectType leaves Key unchanged whatever the target.
        /// </summary>
        private void OnChange()
        {
            if (SelectAbility > 0)
            {
                Key = string.Empty;
                return;
            }
            if (string.IsNullOrEmpty(SelectTarget) || SelectTarget.StartsWith("-", StringComparison.Ordinal))
            {
                if (!string.IsNullOrEmpty(SelectType))
                {
                    Key = SelectTarget + SelectType;
                }
            }
            else if (!string.IsNullOrEmpty(SelectType))
            {
                Key = SelectTarget + SelectType;
            }
        }

        void OnTargetSelected(string from, string to)
        {
            if (GetCustomDamageType)
                return;
            OnTypeSelected(from, to);
        }

        public string FinalKey { get; private set; }
        /// <summary>
        /// FinalKey stays null until this runs. With RealKeyType 1, the name of the receiving
        /// unit's floor enum is prepended to Key, which requires a non-null target.
        /// </summary>
        public void RefreshKey(SubUnit from, SubUnit to)
        {
            FinalKey = Key;
            switch(RealKeyType)
            {
                case 1:
                    FinalKey = ((UnitFloor)to.UnitData.Floor).ToString() + Key;
                    break;
            }
        }

    }

    [System.Serializable]
    public class FeatureDataList : SerializedFieldList<FeatureData> {
    }
}
