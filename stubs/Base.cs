// Stand-in for the host game's base content: the ids the mod names, and the protos the base game
// registers before any mod runs (products, the base fleet parts and the patrol and battleship hulls).
using System.Collections.Immutable;
using Mafi.Core.Economy;
using Mafi.Core.Fleet;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;

namespace Mafi.Base
{
    public static class Ids
    {
        public static class Products
        {
            public static readonly ProductProto.ID Steel = new("Steel");
            public static readonly ProductProto.ID MechanicalParts = new("MechanicalParts");
            public static readonly ProductProto.ID Electronics3 = new("Electronics3");
            public static readonly ProductProto.ID Aluminum = new("Aluminum");
            public static readonly ProductProto.ID Diesel = new("Diesel");
            public static readonly ProductProto.ID HeavyOil = new("HeavyOil");
            public static readonly ProductProto.ID Hydrogen = new("Hydrogen");
            internal static readonly ProductProto.ID[] All = { Steel, MechanicalParts, Electronics3, Aluminum, Diesel, HeavyOil, Hydrogen };
        }

        public static class Fleet
        {
            public static class Hulls
            {
                public static readonly FleetEntityHullProto.ID Patrol = new("PatrolHull");
                public static readonly FleetEntityHullProto.ID Battleship = new("BattleshipHull");
            }

            public static class Engines
            {
                public static readonly FleetEntityPartProto.ID EngineT1 = new("EngineT1");
                public static readonly FleetEntityPartProto.ID EngineT2 = new("EngineT2");
                public static readonly FleetEntityPartProto.ID EngineT3 = new("EngineT3");
            }

            public static class Weapons
            {
                public static readonly FleetWeaponProto.ID Gun1 = new("Gun1");
                public static readonly FleetWeaponProto.ID Gun2 = new("Gun2");
                public static readonly FleetWeaponProto.ID Gun3 = new("Gun3");
                public static readonly FleetWeaponProto.ID Gun1Rear = new("Gun1Rear");
                public static readonly FleetWeaponProto.ID Gun2Rear = new("Gun2Rear");
                public static readonly FleetWeaponProto.ID Gun3Rear = new("Gun3Rear");
            }

            public static class Armor
            {
                public static readonly FleetEntityPartProto.ID ArmorT1 = new("ArmorT1");
                public static readonly FleetEntityPartProto.ID ArmorT2 = new("ArmorT2");
            }

            public static class Bridges
            {
                public static readonly FleetEntityPartProto.ID BridgeT1 = new("BridgeT1");
                public static readonly FleetEntityPartProto.ID BridgeT2 = new("BridgeT2");
                public static readonly FleetEntityPartProto.ID BridgeT3 = new("BridgeT3");
            }

            public static class FuelTanks
            {
                public static readonly FleetEntityPartProto.ID FuelTankT1 = new("FuelTankT1");
            }
        }

        public static class Research
        {
            public static ResearchNodeProto.ID CreateId(string name) => new("Research" + name);
        }
    }

    public static class AssetValueExtensions
    {
        public static AssetValue ToAssetValue(this ProductProto.ID id, int quantity, ProtosDb protosDb) =>
            new(ImmutableArray.Create(protosDb.GetOrThrow<ProductProto>(id).WithQuantity(quantity.Quantity())));
    }

    /// <summary>What the base game registers before mods run; the host runs it, never a mod.</summary>
    public sealed class BaseGameData : IModData
    {
        public void RegisterData(ProtoRegistrator registrator)
        {
            ProtosDb db = registrator.PrototypesDb;
            foreach (ProductProto.ID id in Ids.Products.All)
                db.Add(new ProductProto(id, Proto.CreateStr(id, id.Value, "")));

            var engines = new[] { Ids.Fleet.Engines.EngineT1, Ids.Fleet.Engines.EngineT2, Ids.Fleet.Engines.EngineT3 };
            FleetEntityPartProto.ID[] front = { Ids.Fleet.Weapons.Gun1, Ids.Fleet.Weapons.Gun2, Ids.Fleet.Weapons.Gun3 };
            FleetEntityPartProto.ID[] rear = { Ids.Fleet.Weapons.Gun1Rear, Ids.Fleet.Weapons.Gun2Rear, Ids.Fleet.Weapons.Gun3Rear };
            var armor = new[] { Ids.Fleet.Armor.ArmorT1, Ids.Fleet.Armor.ArmorT2 };
            var bridges = new[] { Ids.Fleet.Bridges.BridgeT1, Ids.Fleet.Bridges.BridgeT2, Ids.Fleet.Bridges.BridgeT3 };
            var tanks = new[] { Ids.Fleet.FuelTanks.FuelTankT1 };
            // Every base part is registered as a plain FleetEntityPartProto with an empty
            // AssetValue, zero crew and only an icon path. In the game, fitting fleet parts costs
            // products.
            foreach (var parts in new[] { engines, front, rear, armor, bridges, tanks })
                foreach (FleetEntityPartProto.ID id in parts)
                    db.Add(new FleetEntityPartProto(id, Proto.CreateStr(id, id.Value, ""), AssetValue.Empty, 0,
                        new FleetEntityGfx(id.Value)));

            registrator.FleetEntityHullProtoBuilder.Start("Patrol ship", Ids.Fleet.Hulls.Patrol)
                .SetHullHp(800)
                .AddEngineUpgradeGroup(engines).AddWeaponsGroup(1, true, front).AddWeaponsGroup(1, false, rear)
                .AddHullUpgradesGroup(2, armor).AddRadarUpgradeGroup(bridges).AddFuelTankUpgradeGroup(tanks)
                .BuildAndAdd();
            registrator.FleetEntityHullProtoBuilder.Start("Battleship", Ids.Fleet.Hulls.Battleship)
                .SetHullHp(3000)
                .AddEngineUpgradeGroup(engines).AddWeaponsGroup(6, true, front)
                .AddHullUpgradesGroup(4, armor).AddRadarUpgradeGroup(bridges).AddFuelTankUpgradeGroup(tanks)
                .BuildAndAdd();
        }
    }
}
