/*
 * Adds battle reads and writes on DData: fixed-point values, vectors taken from either a stored
 * Fix3 or a nested x/y/z object, merging of one map into another, and appending ids to a LongArray
 * under a key.
 */
namespace ETModel
{
    public static class DDataBattleExtension
    {
        /// <summary>
        /// A stored Fix64 is returned as is; any other value is read with QueryFloat and converted.
        /// </summary>
        public static Fix64 QueryFix64(this DData self, string key) => self.Query(key) is Fix64 value ? value : self.QueryFloat(key);

        /// <summary>
        /// Fix3, 或命令行给的{"x":..,"y":..,"z":..}
        /// </summary>
        public static Fix3 QueryFix3(this DData self, string key) => self.QueryDData(key) is DData value ? new Fix3 { x = value.QueryFix64("x"), y = value.QueryFix64("y"), z = value.QueryFix64("z") } : self.Query<Fix3>(key);

        /// <summary>
        /// 复制other的键值(other可为null)
        /// </summary>
        public static void Merge(this DData self, DData other)
        {
            foreach (var pair in other ?? new DData())
                self[pair.Key] = pair.Value;
        }

        /// <summary>
        /// 向id列表加入一个id
        /// </summary>
        public static void AddId(this DData self, string key, long id)
        {
            // Creates and stores a new list when the key is missing or holds another type,
            // replacing that value.
            if (self.Query(key) is not LongArray ids)
                self[key] = ids = new LongArray();
            ids.Add(id);
        }
    }
}
