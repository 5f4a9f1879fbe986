/*
 * Holds cultivation attribute maps per system name. Its Role back-reference is left out of stored
 * documents.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    /// <summary>
    /// 养成属性: 系统名 -> (属性id -> 数值)
    /// </summary>
    public class CultivateData
    {
        [BsonIgnore]
        public Role Role;
        public Dictionary<string, DData> Attrs = new Dictionary<string, DData>();
    }
}
