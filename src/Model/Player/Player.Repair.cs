/*
 * Extends Player and Role with more persisted game-mode state, held in containers, info objects
 * and DData maps. Each field is initialized inline, so a fresh account starts with empty, non-null
 * values. Player.Daily forwards to the Role's daily data, so both names refer to one DailyData
 * object.
 */
using System.Collections.Generic;

namespace ETModel
{
    public partial class Player
    {
        public DData Unlocks = new DData();
        public TaskInfo TaskInfo = new TaskInfo();
        public Figure Figure = new Figure();
        public DrawInfo DrawInfo = new DrawInfo();
        public Container<LodeEns> Lodes = new Container<LodeEns>();
        public TrialInfo Trial = new TrialInfo();
        public HomeGuardInfo HomeGuardInfo = new HomeGuardInfo();
        /// <summary>
        /// SpecialUnit adds type filtering on top of the same UnitEns entity that Role.Units stores
        /// in a plain container.
        /// </summary>
        public SpecialUnitContainer SpecialUnit = new SpecialUnitContainer();
        public TrialTowerInfo TrialTowerInfo = new TrialTowerInfo();
        public FishingInfo FishingInfo = new FishingInfo();
        public MazeInfo MazeInfo = new MazeInfo();

        /// <summary>
        /// 编号 -> 等级(数量)
        /// </summary>
        public DData Thrones = new DData(), PowerChip = new DData(), Zodiac = new DData(), CollectionStele = new DData(), Collections = new DData(), Fishs = new DData();
        public DData CastleTrainCampInfo = new DData(), ResonanceInfo = new DData();

        /// <summary>
        /// Reads through Role on every access, so replacing Role or its Daily changes what this
        /// returns.
        /// </summary>
        public DailyData Daily => Role.Daily;
    }

    public partial class Role
    {
        public DailyData Daily = new DailyData();
        public DData Records = new DData();
        /// <summary>
        /// Teams are keyed by team type, which TeamContainer.CopyFromPve relies on when it reads
        /// the Pve team and writes the target type.
        /// </summary>
        public TeamContainer Teams = new TeamContainer();
        public ShapeContainer ShapeContainer = new ShapeContainer();
        public Container<UnitEns> Units = new Container<UnitEns>();
        public Container<EmblemEns> Emblems = new Container<EmblemEns>();
        public OriginAltarInfo OriginAltarInfo = new OriginAltarInfo();
        public Dictionary<string, Activity> Activities = new Dictionary<string, Activity>();
        public DData GodFallInfo = new DData(), HeroPoetryInfo = new DData(), LadderInfo = new DData();
        public DData Explore = new DData(), ExploreAwards = new DData();

        /// <summary>
        /// 充值id -> 日充buff截止时间
        /// </summary>
        public DData ChargeBuffs = new DData();
        public int VipLevel;

        /// <summary>
        /// 当前关卡的开始时间与停留天数
        /// </summary>
        public long BattleLevelTime;
        public int BattleLevelDays;
    }
}
