/*
 * Reads the protos the mod registered in the shared host's ProtosDb and checks their stats, costs,
 * names, hull group layout and research unlocks. It also checks that registering the mod or its
 * fleet data again leaves the existing protos in place, and that a fresh ProtosDb with the base
 * game data gets the mod's protos too. The rebuilt base-game hulls must have no extra groups. Most
 * lookups go through Get, which fails with the missing id instead of returning null.
 */
using System.Linq;
using Mafi;
using Mafi.Base;
using Mafi.Core.Fleet;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Xunit;
using Parts = BattleShipFuelMod.BattleShipResearchIds.FleetParts;

namespace BattleShipFuelMod.Tests
{
    public class RegistrationTests
    {
        private static readonly ProtosDb s_db = TestHost.Shared.ProtosDb;

        private static T Get<T>(Proto.ID id) where T : Proto
        {
            // The message names the id that was not found as a T.
            Assert.True(s_db.TryGetProto(id, out T? proto), $"{id} is not registered");
            return proto!;
        }

        /// <summary>
        /// Keeps the group's order, so the asserts compare whole tier sequences such as Gun1 to
        /// Gun4.
        /// </summary>
        private static string[] PartIds(FleetPartsGroupProto group) => group.Parts.Select(p => p.Id.Value).ToArray();

        [Fact]
        public void FleetPartsAndBothHullsAreRegistered()
        {
            var engine = Get<FleetEnginePartProto>(Parts.EngineT4);
            // Tier 4 engine: 12 kW power, a 600 tank and 75 crew, costing Steel 800,
            // MechanicalParts 600 and Electronics3 200, in that order.
            Assert.Equal((12, 600, 75), (engine.EnginePowerKW, engine.FuelTankCapacity.Value, engine.CrewNeeded));
            Assert.Equal(new[] { ("Steel", 800), ("MechanicalParts", 600), ("Electronics3", 200) },
                engine.Value.Products.Select(p => (p.Product.Id.Value, p.Quantity.Value)));

            var front = Get<FleetWeaponProto>(Parts.Gun4);
            var rear = Get<FleetWeaponProto>(Parts.Gun4Rear);
            // The rear gun has the same cost as the front one, but its own stats, name and slot.
            Assert.Equal((1500, 500, 30, 22, 80, 25), (rear.Hp, rear.FeVsBuildings, rear.ArmourVsFe, rear.ModulesVsFe, rear.HitChance.Value, rear.CrewNeeded));
            Assert.Equal(front.Value, rear.Value);
            Assert.Equal(("Heavy Artillery IV (Rear)", "WpnRearT3"), (rear.Strings.Name, rear.Graphics.SlotName));
            Assert.Equal(1500, Get<UpgradeHullProto>(Parts.ArmorT3).Hp.Value);
            Assert.Equal(3000, Get<FleetBridgePartProto>(Parts.BridgeT4).Vision.Value);
            Assert.Equal(80, Get<FleetFuelTankPartProto>(Parts.FuelTankT2).Capacity.Value);

            var patrol = Get<FleetEntityHullProto>(Ids.Fleet.Hulls.Patrol);
            // The patrol hull has six groups, and the last part of each shows the new top tier
            // reached every group, including the second guns group that holds the rear gun.
            Assert.Equal(
                new[] { "PatrolHullEngineUpgradeGroup", "PatrolHullGunsGroup_0", "PatrolHullGunsGroup_1",
                    "PatrolHullHullUpgradesGroup_0", "PatrolHullRadarUpgradeGroup", "PatrolHullFuelTankUpgradeGroup" },
                patrol.Groups.Select(g => g.Id.Value));
            Assert.Equal(new[] { "EngineT4", "Gun4", "Gun4Rear", "ArmorT3", "BridgeT4", "FuelTankT2" },
                patrol.Groups.Select(g => g.Parts.Last().Id.Value));
            // Groups[2] is PatrolHullGunsGroup_1, the rear guns group, so IsFront is false.
            Assert.Equal(new[] { "Gun1Rear", "Gun2Rear", "Gun3Rear", "Gun4Rear" }, PartIds(patrol.Groups[2]));
            Assert.False(patrol.Groups[2].IsFront);

            var battleship = Get<FleetEntityHullProto>(Ids.Fleet.Hulls.Battleship);
            Assert.Equal((40, 4000), (battleship.BattlePriority, battleship.HullHp));
            Assert.Equal(new[] { "EngineT4", "Gun4", "ArmorT3", "BridgeT4", "FuelTankT2" },
                battleship.Groups.Select(g => g.Parts.Last().Id.Value));
            Assert.Equal(new[] { "Gun1", "Gun2", "Gun3", "Gun4" }, PartIds(battleship.Groups[1]));
            Assert.Equal(new[] { "ArmorT1", "ArmorT2", "ArmorT3" }, PartIds(battleship.Groups[2]));
            // The battleship has five groups with 1, 6, 4, 1 and 1 slots: six for the Gun1 to Gun4
            // group and four for the armor group.
            Assert.Equal(new[] { 1, 6, 4, 1, 1 }, battleship.Groups.Select(g => g.Slots));
        }

        [Fact]
        public void ResearchNodesUnlockTheirParts()
        {
            var expected = new (ResearchNodeProto.ID Node, string[] Parts)[]
            {
                (BattleShipResearchIds.Research.SuperchargedEngine, new[] { "EngineT4" }),
                (BattleShipResearchIds.Research.ReinforcedArmor, new[] { "ArmorT3" }),
                (BattleShipResearchIds.Research.AdvancedRadar, new[] { "BridgeT4" }),
                (BattleShipResearchIds.Research.UltraHeavyWeapons, new[] { "Gun4", "Gun4Rear" }),
                (BattleShipResearchIds.Research.MegaFuelTank, new[] { "FuelTankT2" }),
            };
            foreach (var (node, parts) in expected)
            {
                var research = Get<ResearchNodeProto>(node);
                // Unlocks must match in order; the weapons node unlocks both the front and the
                // rear gun.
                Assert.Equal(parts, research.Unlocks.Select(p => p.Id.Value));
                // The unlocked parts are the very protos that the fleet data registered.
                Assert.Same(Get<FleetEntityPartProto>(new Proto.ID(parts[0])), research.Unlocks[0]);
            }
            // The name is expected in English even though the host started under German.
            Assert.Equal("Reinforced Armor", Get<ResearchNodeProto>(BattleShipResearchIds.Research.ReinforcedArmor).Strings.Name);
        }

        [Fact]
        public void SecondRegistrationChangesNothingButANewGameGetsItsOwn()
        {
            var patrol = Get<FleetEntityHullProto>(Ids.Fleet.Hulls.Patrol);
            var node = Get<ResearchNodeProto>(BattleShipResearchIds.Research.MegaFuelTank);

            // Three repeat registrations: a new mod instance, the host's own mod, and the fleet
            // data alone.
            new BattleShipFuelMod(new ModManifest("again")).RegisterPrototypes(new ProtoRegistrator(s_db));
            TestHost.Shared.Mod.RegisterPrototypes(new ProtoRegistrator(s_db));
            new ProtoRegistrator(s_db).RegisterData<BattleShipFleetData>();

            // The protos fetched before are the same instances afterwards, so the repeats neither
            // replaced them nor threw.
            Assert.Same(patrol, Get<FleetEntityHullProto>(Ids.Fleet.Hulls.Patrol));
            Assert.Same(node, Get<ResearchNodeProto>(BattleShipResearchIds.Research.MegaFuelTank));

            // A second game in the same process starts from a fresh ProtosDb.
            var nextGame = new ProtoRegistrator(new ProtosDb());
            // The fresh db gets the base game data before the mod's protos.
            nextGame.RegisterData<BaseGameData>();
            new BattleShipFuelMod(new ModManifest("next game")).RegisterPrototypes(nextGame);
            Assert.True(nextGame.PrototypesDb.TryGetProto(BattleShipResearchIds.Research.MegaFuelTank, out ResearchNodeProto? _));
            // The battleship's tank group in the new db ends with FuelTankT2, so the new db gets
            // the mod's tank tier as well.
            Assert.True(nextGame.PrototypesDb.TryGetProto(new Proto.ID("BattleshipHullFuelTankUpgradeGroup"), out FleetPartsGroupProto? tanks));
            Assert.Equal("FuelTankT2", tanks!.Parts.Last().Id.Value);
        }

        [Fact]
        public void BaseGameHullsAreReplacedNotDoubled()
        {
            // The base game built both hulls with an engine, radar and fuel-tank group each; the mod
            // rebuilds them under the same ids.
            Assert.Equal(1000, Get<FleetEntityHullProto>(Ids.Fleet.Hulls.Patrol).HullHp);
            Assert.Contains("Gun4", PartIds(Get<FleetPartsGroupProto>(new Proto.ID("PatrolHullGunsGroup_0"))));
            // There is no third patrol guns group, so the hull keeps only the _0 and _1 groups
            // checked above.
            Assert.False(s_db.TryGetProto(new Proto.ID("PatrolHullGunsGroup_2"), out Proto? _));
            var battleship = Get<FleetEntityHullProto>(Ids.Fleet.Hulls.Battleship);
            // Each base-game group id under BattleshipHull must be one of the rebuilt battleship's
            // groups.
            foreach (string group in new[] { "EngineUpgradeGroup", "GunsGroup_0", "RadarUpgradeGroup", "FuelTankUpgradeGroup" })
                Assert.Contains(Get<FleetPartsGroupProto>(new Proto.ID("BattleshipHull" + group)), battleship.Groups);
        }
    }
}
