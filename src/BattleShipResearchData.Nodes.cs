/*
 * Registers the mod's research nodes, each listing the fleet parts it unlocks. Every Register
 * method passes a node id, its English name and description, and part ids to RegisterNode.
 * RegisterNode resolves the parts from the registrator's ProtosDb and adds the node to that same
 * database. These methods can therefore only succeed once the named parts are in that database.
 */
using System.Collections.Immutable;
using System.Linq;
using Mafi.Core.Fleet;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;

namespace BattleShipFuelMod
{
    /// <summary>
    /// The research nodes; each unlocks the parts that BattleShipFleetData added before it.
    /// </summary>
    public partial class BattleShipResearchData
    {
        private void RegisterSuperchargedEngine(ProtoRegistrator registrator)
        {
            RegisterNode(registrator, BattleShipResearchIds.Research.SuperchargedEngine,
                "Supercharged Engine",
                "Unlocks the supercharged engine for patrol ships and battleships.",
                BattleShipResearchIds.FleetParts.EngineT4);
        }

        private void RegisterReinforcedArmor(ProtoRegistrator registrator)
        {
            RegisterNode(registrator, BattleShipResearchIds.Research.ReinforcedArmor,
                "Reinforced Armor",
                "Unlocks the third tier of hull armor.",
                BattleShipResearchIds.FleetParts.ArmorT3);
        }

        private void RegisterAdvancedRadar(ProtoRegistrator registrator)
        {
            RegisterNode(registrator, BattleShipResearchIds.Research.AdvancedRadar,
                "Advanced Radar",
                "Unlocks the advanced command bridge with the longest detection range.",
                BattleShipResearchIds.FleetParts.BridgeT4);
        }

        private void RegisterUltraHeavyWeapons(ProtoRegistrator registrator)
        {
            // The only node with two unlocks. They are stored in the order given, front gun first
            // and then the rear one.
            RegisterNode(registrator, BattleShipResearchIds.Research.UltraHeavyWeapons,
                "Ultra Heavy Weapons",
                "Unlocks the front and rear heavy artillery IV.",
                BattleShipResearchIds.FleetParts.Gun4,
                BattleShipResearchIds.FleetParts.Gun4Rear);
        }

        private void RegisterMegaFuelTank(ProtoRegistrator registrator)
        {
            RegisterNode(registrator, BattleShipResearchIds.Research.MegaFuelTank,
                "Mega Fuel Tank",
                "Unlocks the mega fuel tank for a longer range.",
                BattleShipResearchIds.FleetParts.FuelTankT2);
        }

        /// <summary>
        /// The unlocked parts are taken from the ProtosDb; a part that is not there throws, so the
        /// node is not added without it.
        /// </summary>
        private void RegisterNode(
            ProtoRegistrator registrator,
            ResearchNodeProto.ID id,
            string name,
            string description,
            params FleetEntityPartProto.ID[] partIds)
        {
            ProtosDb prototypesDb = registrator.PrototypesDb;
            // ToImmutableArray runs the lookups here, before the node proto is created. The cast
            // is needed because Unlocks is typed as Proto, and the order of partIds is kept.
            ImmutableArray<Proto> unlocks = partIds
                .Select(partId => (Proto)prototypesDb.GetOrThrow<FleetEntityPartProto>(partId))
                .ToImmutableArray();
            // The English name and description pass through ModTranslation.Get before CreateStr
            // pairs them with the node id.
            prototypesDb.Add(new ResearchNodeProto(
                id,
                Proto.CreateStr(id, ModTranslation.Get(name), ModTranslation.Get(description)),
                unlocks));
        }
    }
}
