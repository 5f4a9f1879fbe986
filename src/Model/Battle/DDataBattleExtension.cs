namespace ETModel
{
    public static class DDataBattleExtension
    {
        public static Fix64 QueryFix64(this DData self, string key) => self.Query(key) is Fix64 value ? value : self.QueryFloat(key);

        public static Fix3 QueryFix3(this DData self, string key) => self.Query<Fix3>(key);

        /// <summary>
        /// 向id列表加入一个id
        /// </summary>
        public static void AddId(this DData self, string key, long id)
        {
            if (self.Query(key) is not LongArray ids)
                self[key] = ids = new LongArray();
            ids.Add(id);
        }
    }
}
