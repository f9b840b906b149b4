/*
 * Selects which battleship stat a modification command changes; each member is stored as its int
 * value.
 */
using Mafi;
using Mafi.Base;
using Mafi.Core;
using Mafi.Core.Buildings.Harbors;
using Mafi.Core.Fleet;
using Mafi.Serialization;

namespace BattleShipFuelMod
{
    public enum StatModificationType
    {
        FuelCapacity,
        CrewNeeded
    }
}
