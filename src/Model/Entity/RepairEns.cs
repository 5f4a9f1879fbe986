/*
 * Defines units, emblems, teams, lodes and owned shapes as entities for the generic container. It
 * also adds container helpers that filter units by type, copy the Pve team into another team slot,
 * and register shapes by id.
 */
using System.Collections.Generic;
using System.Linq;

namespace ETModel
{
    public class UnitEns : Ens
    {
        public int Unit, Type, Level, Star;
        public List<long> Emblems = new List<long>();

        public long IID => Id;

        public void ReplaceEmblem(long oldIid, long newIid)
        {
            // Removing first and adding only a non-zero new id lets 0 mean "unequip". The old id
            // is dropped, or ignored if it is absent.
            Emblems.Remove(oldIid);
            if (newIid != 0)
                Emblems.Add(newIid);
        }
    }

    public class SpecialUnitContainer : Container<UnitEns>
    {
        public List<UnitEns> GetUnitEnsList(int type) => Values.Where(unit => unit.Type == type).ToList();
    }

    public class EmblemEns : Ens
    {
        public long Equiper;

        public bool IsEquip => Equiper != 0;

        public long IID => Id;
    }

    /// <summary>
    /// 队伍，id为队伍类型
    /// </summary>
    public class TeamEns : Ens
    {
        public int Shape = 100;
        public List<long> Units = new List<long>();
    }

    public class TeamContainer : Container<TeamEns>
    {
        public void Drop(int type) => Remove(type);

        public void CopyFromPve(int type)
        {
            // A missing Pve team falls back to a fresh TeamEns, so the copy gets Shape 100 and no
            // units.
            var pve = Get(TeamType.Pve) ?? new TeamEns();
            var team = New(RadixHelper.UID(type));
            team.Shape = pve.Shape;
            // ToList creates a separate list, so later edits to the copied team leave the Pve
            // team's units untouched.
            team.Units = pve.Units.ToList();
        }
    }

    public class LodeEns : Ens
    {
        public int Level;

        public void Clear() => Level = 0;
    }

    /// <summary>
    /// 已有外形，id为外形id
    /// </summary>
    public class ShapeContainer : Container<Ens>
    {
        public void AddShape(int shapeId) => New(RadixHelper.UID(shapeId));
    }
}
