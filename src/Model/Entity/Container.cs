/*
 * Keeps entities in a dictionary keyed by a string uid. Get and Remove turn a numeric id into that
 * key with RadixHelper.UID, while New takes the key directly and derives the entity's Id from it.
 * The Domain back-reference is left out of stored documents.
 */
using System.Collections.Generic;
using MongoDB.Bson.Serialization.Attributes;

namespace ETModel
{
    public class Ens
    {
        public long Id;
    }

    /// <summary>
    /// 实体容器，以uid为键
    /// </summary>
    public class Container<T> where T : Ens, new()
    {
        public Dictionary<string, T> Items = new Dictionary<string, T>();

        [BsonIgnore]
        public Player Domain;

        public IEnumerable<T> Values => Items.Values;

        /// <summary>
        /// Returns null when no entity is stored under the converted key.
        /// </summary>
        public T Get(long id) => Items.TryGetValue(RadixHelper.UID(id), out var ens) ? ens : null;

        public virtual T New(string uid)
        {
            var ens = new T { Id = RadixHelper.UID(uid) };
            // Assigning by index replaces any entity already stored under the same uid instead of
            // throwing.
            Items[uid] = ens;
            return ens;
        }

        public virtual void Remove(long id) => Items.Remove(RadixHelper.UID(id));

        public void Clear() => Items.Clear();
    }
}
