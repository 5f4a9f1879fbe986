/*
 * Drives the battle command through a player's command line and checks unit state, cooldown, frame
 * count and release flag in the reply. It also ticks a runtime skill tree by hand and calls the
 * change triggers of FeatureData by reflection. Every battle has unit 1, with 1000 hp and 100
 * attack, as caster, and the units argument appends more entries to the same list.
 */
using System.Reflection;
using ETHotfix;
using ETModel;
using Xunit;

namespace Server.Tests
{
    /// <summary>
    /// The Battle helper splices its arguments into one line, where each tripled brace gives a
    /// literal brace next to the interpolated text: Battle("skill:1,targets:[2]", "{id:2,hp:500}")
    /// runs battle {skill:1,targets:[2],caster:1,units:[{id:1,hp:1000,attack:100},{id:2,hp:500}]}.
    /// </summary>
    public class BattleTests
    {
        /// <summary>
        /// 单位1(生命1000,攻击100)释放技能
        /// </summary>
        private static DData Battle(string args, string units) =>
            TestHelper.NewPlayer().Run($"battle {{{args},caster:1,units:[{{id:1,hp:1000,attack:100}},{units}]}}");

        /// <summary>
        /// Reads units.&lt;id&gt;.&lt;key&gt; from the reply as an int, with key defaulting to hp,
        /// so Unit(reply, 2) is the final hp of unit 2.
        /// </summary>
        private static int Unit(DData reply, int id, string key = "hp") => reply.QueryDData("units").QueryDData(id.ToString()).QueryInt(key);

        [Fact]
        public void NPDamage()
        {
            // The target has 500 hp and a 30 shield, and the expected result is the shield used up
            // and hp down by 50 to 450.
            var reply = Battle("skill:1,targets:[2]", "{id:2,hp:500,defence:20,shield:30}");
            Assert.Equal((450, 0), (Unit(reply, 2), Unit(reply, 2, "shield")));
            // A second entry with id 1 carries crit:100, and with no shield on the target the
            // expected hp is 340.
            Assert.Equal(340, Unit(Battle("skill:1,targets:[2]", "{id:2,hp:500,defence:20},{id:1,hp:1000,attack:100,crit:100}"), 2));
            // Skill 2 hits two targets. Besides hp 410 on unit 2, the test expects unit 2 to move
            // from position 3 to 5 and unit 3 from -1 to -3.
            reply = Battle("skill:2,targets:[2,3]", "{id:2,hp:500,defence:20,position:3},{id:3,hp:500,defence:20,position:-1}");
            Assert.Equal((410, 5, -3), (Unit(reply, 2), Unit(reply, 2, "position"), Unit(reply, 3, "position")));
            // Skill 3 against a target with no defence is expected to leave 400 of its 800 hp.
            Assert.Equal(400, Unit(Battle("skill:3,targets:[2]", "{id:2,hp:800}"), 2));
        }

        [Fact]
        public void DamageRules()
        {
            // The target has hp 300, maxHp 500 and shield 50, and the expected outcome is hp held
            // at 1 with the shield gone, not hp 0.
            var reply = Battle("skill:3,targets:[2]", "{id:2,hp:300,maxHp:500,shield:50}");
            Assert.Equal((1, 0), (Unit(reply, 2), Unit(reply, 2, "shield")));
            // Skill 4 is expected to take 100 from each of two targets but 150 from a lone target,
            // leaving hp 350.
            reply = Battle("skill:4,targets:[2,3]", "{id:2,hp:500},{id:3,hp:500}");
            Assert.Equal((400, 400), (Unit(reply, 2), Unit(reply, 3)));
            Assert.Equal(350, Unit(Battle("skill:4,targets:[2]", "{id:2,hp:500}"), 2));
            // Skill 5 on two targets: unit 2 at full hp loses 150, while unit 3, at 400 of 1000
            // maxHp, is left at 200.
            reply = Battle("skill:5,targets:[2,3]", "{id:2,hp:1000},{id:3,hp:400,maxHp:1000}");
            Assert.Equal((850, 200), (Unit(reply, 2), Unit(reply, 3)));
            // The same skill on one target with a 100 shield is expected to leave the shield at 0
            // and take hp from 600 to 550.
            reply = Battle("skill:5,targets:[2]", "{id:2,hp:600,maxHp:1000,shield:100}");
            Assert.Equal((550, 0), (Unit(reply, 2), Unit(reply, 2, "shield")));
        }

        [Fact]
        public void NPEndRelease()
        {
            // Skill 1 alone is expected to report cooldown 5.
            Assert.Equal(5, Battle("skill:1,targets:[2]", "{id:2,hp:500}").QueryInt("cooldown"));
            // With frames:3 on skill 6, the reply is expected to show cooldown 3 and 350 damage on
            // the 5000 hp target.
            var reply = Battle("skill:6,targets:[2],frames:3", "{id:2,hp:5000}");
            Assert.Equal((3, 4650), (reply.QueryInt("cooldown"), Unit(reply, 2)));
        }

        [Fact]
        public void NPEndTree()
        {
            // A plain skill 1 run ends after one frame with released true.
            var reply = Battle("skill:1,targets:[2]", "{id:2,hp:500}");
            Assert.Equal((1, true), (reply.QueryInt("frames"), reply.QueryBoolean("released")));
            // Setting either tree key to 1 through the tree argument is expected to stretch the
            // run to 10 frames, while still releasing and dealing 100 to the 500 hp target.
            foreach (var key in new[] { "TraverseTaskCount", "ChildWaitCount" })
            {
                reply = Battle($"skill:1,targets:[2],tree:{{{key}:1}}", "{id:2,hp:500}");
                Assert.Equal((10, true, 400), (reply.QueryInt("frames"), reply.QueryBoolean("released"), Unit(reply, 2)));
            }
            // Skill 6 capped at 4 frames stops before release, giving frames 4 and released false.
            reply = Battle("skill:6,targets:[2],frames:4", "{id:2,hp:5000}");
            Assert.Equal((4, false), (reply.QueryInt("frames"), reply.QueryBoolean("released")));
            // 两帧之间请求停止: 停下上一帧进行中的节点
            var stops = 0;
            // The single node adds one to stops each time it is called with isStop true and always
            // returns Progress, so it never finishes by itself.
            var tree = new ETRuntimeTree { Nodes = { isStop => { stops += isStop ? 1 : 0; return NPBehave.Action.Result.Progress; } } };
            // On the first Tick the node is called with isStop false and is still in progress, so
            // Tick returns true.
            Assert.True(tree.Tick());
            tree.RequestStop();
            // After RequestStop the next Tick returns false, and the node has seen isStop true
            // exactly once, as the count below checks.
            Assert.False(tree.Tick());
            Assert.Equal(1, stops);
        }

        [Fact]
        public void ReleaseData()
        {
            const string units = "{id:2,hp:500,position:2},{id:3,hp:100,attack:300}";
            // Skill 8 without release data is expected to leave unit 2 at hp 500 and position 2.
            var reply = Battle("skill:8,targets:[2]", units);
            Assert.Equal((500, 2), (Unit(reply, 2), Unit(reply, 2, "position")));
            // ReleaseDamage:100 is expected to cut hp to 400, move the target from position 2 to 4
            // and report cooldown 0.
            reply = Battle("skill:8,targets:[2],release:{ReleaseDamage:100}", units);
            Assert.Equal((400, 4, 0), (Unit(reply, 2), Unit(reply, 2, "position"), reply.QueryInt("cooldown")));
            // Adding CheckTriggerId:3 changes the expected hp to 200.
            Assert.Equal(200, Unit(Battle("skill:8,targets:[2],release:{ReleaseDamage:100,CheckTriggerId:3}", units), 2));
            // With Wave, AtkIndex, a tree Position override of x:3 and a target marked abnormal,
            // the expected result is hp 300, position 0 and cooldown 5.
            reply = Battle("skill:8,targets:[2],release:{ReleaseDamage:100,Wave:1,AtkIndex:1},tree:{Position:{x:3}}", "{id:2,hp:500,position:2,abnormal:1}");
            Assert.Equal((300, 0, 5), (Unit(reply, 2), Unit(reply, 2, "position"), reply.QueryInt("cooldown")));
            Assert.Equal(200, Unit(Battle("skill:9,targets:[2],release:{CauseCure:300}", "{id:2,hp:500}"), 2));
        }

        /// <summary>
        /// 与编辑器一样, 通过字段的ChangeTrigger调用私有方法
        /// </summary>
        private static void Change(FeatureData data, string field, object from, object to) =>
            typeof(FeatureData).GetMethod(typeof(FeatureData).GetField(field).GetCustomAttribute<ChangeTriggerAttribute>().Method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(data, new[] { from, to });

        /// <summary>
        /// Change finds the field by name, reads the method name from its ChangeTriggerAttribute
        /// and invokes that non-public instance method with (from, to). For a field without the
        /// attribute, GetCustomAttribute returns null and reading Method throws.
        /// </summary>
        [Fact]
        public void FeatureDataKey()
        {
            var data = new FeatureData { SelectTarget = "-", SelectType = "Crit" };
            // The expected key joins SelectTarget and SelectType, so "-" and "Crit" give "-Crit".
            Change(data, "SelectType", "", "Crit");
            Assert.Equal("-Crit", data.Key);
            data.SelectType = "Damage";
            // The old and new values are both Damage, so Key is expected to stay "-Crit" even
            // though SelectType now reads Damage.
            Change(data, "SelectType", "Damage", "Damage");
            Assert.Equal("-Crit", data.Key);
            // A SelectTarget change builds the key from the current fields, giving "-Damage".
            Change(data, "SelectTarget", "", "-");
            Assert.Equal("-Damage", data.Key);
            data.Key = "CustomBuff";
            // A hand-set Key is expected to survive a SelectTarget change.
            Change(data, "SelectTarget", "-", "");
            Assert.Equal("CustomBuff", data.Key);
            data.SelectAbility = 2;
            // Choosing an ability is expected to clear Key to the empty string.
            Change(data, "SelectAbility", 0, 2);
            Assert.Equal("", data.Key);
            data.Key = "Crit";
            data.RealKeyType = 1;
            // With RealKeyType 1 and a unit on Floor 1, RefreshKey is expected to turn Key "Crit"
            // into FinalKey "MiddleCrit". The first argument is null here.
            data.RefreshKey(null, new SubUnit { UnitData = new UnitData { Floor = 1 } });
            Assert.Equal("MiddleCrit", data.FinalKey);
        }
    }
}
