/*
 * Adds profile progress maps, each a DData keyed by an id converted to a string. The setters write
 * a level or a flag, and the reset helpers delete keys.
 */
namespace ETModel
{
    public partial class PlayerProfile
    {
        public int ArtisanLevel, EngineLevel, CollectValue;
        public DData SkillSlotsData = new DData(), CollectionSkillsData = new DData();

        /// <summary>
        /// id -> 等级或是否完成
        /// </summary>
        public DData ShapeFetterLevels = new DData(), HeadIcons = new DData(), EngineCrystals = new DData(), ExerciseRewards = new DData(), Exercises = new DData();
        public DData TitleTaskBonused = new DData(), CollectionGroupLevels = new DData(), CollectAttrBonus = new DData();

        public void SetShapeFetterLevel(int fetterId, int level) => ShapeFetterLevels[fetterId.ToString()] = level;

        public void SetGotHeadIcon(int iconId) => HeadIcons[iconId.ToString()] = true;

        public void ResetEngineCrystal(int maxLevelId)
        {
            // Removes keys "1" through maxLevelId. With 0 or less nothing is removed, and keys
            // above the bound survive.
            for (var i = 1; i <= maxLevelId; i++)
                EngineCrystals.Remove(i.ToString());
        }

        public void SetExerciseReward(int id, bool value) => ExerciseRewards[id.ToString()] = value;

        public void SetExercise(int id, bool value) => Exercises[id.ToString()] = value;

        public void SetTitleTaskBonused(int titleLevel, bool value) => TitleTaskBonused[titleLevel.ToString()] = value;

        public void SetCollectionGroupLevel(int groupId, int level) => CollectionGroupLevels[groupId.ToString()] = level;

        /// <summary>
        /// Deletes the target's entry rather than storing 0, so the key is absent afterwards.
        /// </summary>
        public void ResetCollectAttrBonus(int targetId) => CollectAttrBonus.Remove(targetId.ToString());
    }
}
