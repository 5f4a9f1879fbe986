/*
 * Player helpers for three kinds of state: integer records in Records under keys "type_subKey",
 * unlock flags in Unlocks keyed by type, and special units kept beside the role's heroes.
 */
using ETModel;

namespace ETHotfix
{
    public static partial class PlayerSystem
    {
        /// <summary>
        /// For example, type 3 with subKey 7 gives the key "3_7".
        /// </summary>
        private static string RecordKey(int type, int subKey) => $"{type}_{subKey}";

        /// <summary>
        /// A missing record reads as 0.
        /// </summary>
        public static int GetRecord(this Player self, int type, int subKey) => self.Records.QueryInt(RecordKey(type, subKey));

        public static void SetRecord(this Player self, int type, int subKey, int value) => self.Records[RecordKey(type, subKey)] = value;

        /// <summary>
        /// The bool is stored as 1 or 0, so HasRecord reads true as present.
        /// </summary>
        public static void SetRecord(this Player self, int type, int subKey, bool value) => self.SetRecord(type, subKey, value ? 1 : 0);

        public static void SetRecord(this Player self, int type, bool value) => self.SetRecord(type, value ? 1 : 0);

        public static void RemoveRecord(this Player self, int type) => self.Records.Remove(type.ToString());

        /// <summary>
        /// 有该类型该子键的记录
        /// </summary>
        public static bool HasRecord(this Player self, int type, int subKey) => self.GetRecord(type, subKey) > 0;

        public static void SetUnlock(this Player self, int type, bool value) => self.Unlocks[type.ToString()] = value;

        /// <summary>
        /// 英雄或特殊单位
        /// </summary>
        public static UnitEns GetUnit(this Player self, long id) => self.Role.Units.Get(id) ?? self.SpecialUnit.Get(id);

        public static void AddSpecialUnit(this Player self, ref long ensId, int unitId, string logFrom, int ensType, int level, int star)
        {
            // The new unit's id comes from RadixHelper.UID applied to a freshly generated id.
            var unit = self.SpecialUnit.New(RadixHelper.UID(IdGenerater.GenerateId()));
            unit.Unit = unitId;
            unit.Type = ensType;
            unit.Level = level;
            unit.Star = star;
            // The id is handed back through ref so the caller can refer to the unit it just
            // created.
            ensId = unit.Id;
            Log.Info($"{self.Guid} +unit {unitId} {logFrom}");
        }

        public static void RemoveSpecialUnit(this Player self, long iid, string logFrom)
        {
            self.SpecialUnit.Remove(iid);
            Log.Info($"{self.Guid} -unit {iid} {logFrom}");
        }
    }
}
