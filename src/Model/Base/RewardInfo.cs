/*
 * Describes one granted reward and exports it as a DData with uid, classId and amount keys.
 */
namespace ETModel
{
    /// <summary>
    /// 奖励展示信息
    /// </summary>
    public class RewardInfo
    {
        public long Uid;
        public int ClassId;
        public int Amount;

        public static RewardInfo Create(long uid, int classId, int amount) => new RewardInfo { Uid = uid, ClassId = classId, Amount = amount };

        public DData Export() => new DData { { "uid", Uid }, { "classId", ClassId }, { "amount", Amount } };
    }
}
