/*
 * Treats one DData map in an owner object, reached through the delegate, as integer flags keyed by
 * the string form of an index. Check counts any value other than 0 as set.
 */
using System;

namespace ETModel
{
    /// <summary>
    /// 实体数据里的一组标记: 序号 -> 值(0为未设置)，如活动的领奖标记、挑选标记
    /// </summary>
    public class FlagField<T>
    {
        private readonly Func<T, DData> field;

        public FlagField(Func<T, DData> field)
        {
            this.field = field;
        }

        public int Get(T owner, int index) => field(owner).QueryInt(index.ToString());

        public bool Check(T owner, int index) => Get(owner, index) != 0;

        public void Set(T owner, int index, int value = 1) => field(owner)[index.ToString()] = value;

        public void Clear(T owner, int index) => field(owner).Remove(index.ToString());
    }
}
