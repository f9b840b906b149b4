/*
 * Registers new fleet parts (a fourth-tier engine, front and rear fourth-tier guns, third-tier
 * armor, a fourth-tier bridge and a second fuel tank), then rebuilds the Patrol and Battleship
 * hulls so their upgrade groups list those parts after the base game's tiers. RegisterData runs
 * the steps in a fixed order. The parts are added first because both hull builders refer to their
 * ids. Each hull replacement removes the old hull and its group prototypes before the builder adds
 * new ones under the same hull id. A static reference to the prototype database stops the sequence
 * from running twice against one database.
 */
using Mafi;
using Mafi.Base;
using Mafi.Core.Mods;

namespace BattleShipFuelMod;

/// <summary>
/// Prototype data registered through ProtoRegistrator.RegisterData. Apart from the static guard it
/// keeps no state, so every instance does the same work.
/// </summary>
public class BattleShipFleetData : IModData
{
    /// <summary>
    /// Static, so the guard holds across every instance created for the same prototype database.
    /// </summary>
    private static Mafi.Core.Prototypes.ProtosDb? _registeredProtosDb;

    public void RegisterData(
        ProtoRegistrator registrator)
    {
        // The guard is set only after all three steps finish, so if one of them throws, a later
        // call runs the whole sequence again.
        if (_registeredProtosDb == registrator.PrototypesDb)
        {
            // This database already went through a completed run, so its parts and hulls are in
            // place and nothing is added again.
            return;
        }

        var prototypesDb = registrator.PrototypesDb;

        // Parts go in first because the hull groups built below name these part ids.
        CreateFleetParts(registrator, prototypesDb);
        // The two hull replacements remove different ids (Patrol versus Battleship hull and
        // group-name prefixes), so neither one undoes the other.
        ReplacePatrolHull(registrator, prototypesDb);
        ReplaceBattleShipHull(registrator, prototypesDb);

        _registeredProtosDb = registrator.PrototypesDb;
    }

    /// <summary>
    /// Removes a prototype without letting a failure escape. Whatever RemoveOrThrow throws is
    /// caught and turned into false, so callers can try ids that may not be registered. Every
    /// caller here ignores the returned value.
    /// </summary>
    private bool SafeRemove(
        Mafi.Core.Prototypes.ProtosDb db,
        Mafi.Core.Prototypes.Proto.ID id)
    {
        try
        {
            db.RemoveOrThrow(id);
            return true;
        }
        catch
        {
            // The bare catch also takes exceptions that are not System.Exception; in every case
            // the id just counts as not removed.
            return false;
        }
    }

    /// <summary>
    /// Adds six part prototypes. Each cost is a sum of product AssetValues resolved against the
    /// same database. For example, the front gun costs 800 Steel + 400 MechanicalParts + 300
    /// Electronics3.
    /// </summary>
    private void CreateFleetParts(
        ProtoRegistrator registrator,
        Mafi.Core.Prototypes.ProtosDb prototypesDb)
    {
        // Name and description are built with Proto.CreateStr under the same id that is passed as
        // the part id.
        registrator.PrototypesDb.Add(new Mafi.Core.Fleet.FleetEnginePartProto(
            BattleShipResearchIds.FleetParts.EngineT4,
            Mafi.Core.Prototypes.Proto.CreateStr(
                BattleShipResearchIds.FleetParts.EngineT4,
                ModTranslation.Get("Supercharged Engine"),
                ModTranslation.Get("Uses advanced supercharging technology to greatly increase ship speed and range.")
            ),
            Ids.Products.Steel.ToAssetValue(800, prototypesDb) +
            Ids.Products.MechanicalParts.ToAssetValue(600, prototypesDb) +
            Ids.Products.Electronics3.ToAssetValue(200, prototypesDb),
            accelerationKmDayD: 3.5f.ToFix32(),
            enginePowerKW: 12,
            fuelTankCapacity: 600.Quantity(),
            crewNeeded: 75,
            graphics: new Mafi.Core.Fleet.FleetEntityGfx(
                "Assets/Base/Ships/BattleShip/Icons/Engine3.png",
                "EngineT2"
            )
        ));

        // The returned prototype is kept in a local so the rear gun can be cloned from it.
        var frontGun4 = registrator.PrototypesDb.Add(new Mafi.Core.Fleet.FleetWeaponProto(
            BattleShipResearchIds.FleetParts.Gun4,
            ModTranslation.Get("Heavy Artillery IV (Front)"),
            Ids.Products.Steel.ToAssetValue(800, prototypesDb) +
            Ids.Products.MechanicalParts.ToAssetValue(400, prototypesDb) +
            Ids.Products.Electronics3.ToAssetValue(300, prototypesDb),
            hp: 1500,
            feVsBuildings: 500,
            armourVsFe: 30,
            modulesVsFe: 22,
            hitChance: 80.Percent(),
            enemyHitChance: 60.Percent(),
            crewNeeded: 25,
            graphics: new Mafi.Core.Fleet.FleetEntityGfx(
                "Assets/Base/Ships/BattleShip/Icons/Gun4.png",
                "WpnFrontT3"
            )
        ));

        // The rear gun is cloned from frontGun4 with only a new id, a name and graphics (WpnRearT3
        // instead of WpnFrontT3) passed in, so its other values are not listed here.
        registrator.PrototypesDb.Add(frontGun4.CloneWithNewId(
            BattleShipResearchIds.FleetParts.Gun4Rear,
            ModTranslation.Get("Heavy Artillery IV (Rear)"),
            new Mafi.Core.Fleet.FleetEntityGfx(
                "Assets/Base/Ships/BattleShip/Icons/Gun4.png",
                "WpnRearT3"
            )
        ));

        // Armor part costing 400 Steel + 200 Aluminum. It is offered in the hull-upgrade groups of
        // both hulls after ArmorT1 and ArmorT2.
        registrator.PrototypesDb.Add(new Mafi.Core.Fleet.UpgradeHullProto(
            BattleShipResearchIds.FleetParts.ArmorT3,
            ModTranslation.Get("Reinforced Armor III"),
            Ids.Products.Steel.ToAssetValue(400, prototypesDb) +
            Ids.Products.Aluminum.ToAssetValue(200, prototypesDb),
            new Mafi.Core.Fleet.UpgradableIntProto(1500),
            new Mafi.Core.Fleet.UpgradableIntProto(35),
            new Mafi.Core.Fleet.FleetEntityGfx(
                "Assets/Base/Ships/BattleShip/Icons/Armor2.png")
        ));

        // Bridge parts carry a ship prefab as well as an icon, here the BattleShipT3 model. Both
        // hulls' radar groups list this part after BridgeT3.
        registrator.PrototypesDb.Add(new Mafi.Core.Fleet.FleetBridgePartProto(
            BattleShipResearchIds.FleetParts.BridgeT4,
            Mafi.Core.Prototypes.Proto.CreateStr(
                BattleShipResearchIds.FleetParts.BridgeT4,
                ModTranslation.Get("Advanced Command Bridge"),
                ModTranslation.Get("Equipped with the most advanced radar system and command equipment, providing maximum detection range.")
            ),
            Ids.Products.MechanicalParts.ToAssetValue(400, prototypesDb) +
            Ids.Products.Electronics3.ToAssetValue(900, prototypesDb) +
            Ids.Products.Aluminum.ToAssetValue(1200, prototypesDb),
            vision: new Mafi.Core.Fleet.UpgradableIntProto(3000),
            hitChanceBonus: new Mafi.Core.Fleet.UpgradableIntProto(3),
            crewNeeded: 45,
            graphics: new Mafi.Core.Fleet.FleetBridgePartProto.Gfx(
                "Assets/Base/Ships/BattleShip/BattleShipT3.prefab",
                "Assets/Base/Ships/BattleShip/Icons/Ship3.png"
            )
        ));

        // The 80 quantity belongs to the second fuel tank tier, which both hulls' fuel tank groups
        // list after FuelTankT1.
        registrator.PrototypesDb.Add(new Mafi.Core.Fleet.FleetFuelTankPartProto(
            BattleShipResearchIds.FleetParts.FuelTankT2,
            ModTranslation.Get("Mega Fuel Tank"),
            Ids.Products.Steel.ToAssetValue(600, prototypesDb) +
            Ids.Products.Aluminum.ToAssetValue(100, prototypesDb),
            80.Quantity(),
            new Mafi.Core.Fleet.FleetEntityGfx(
                "Assets/Base/Ships/BattleShip/Icons/Engine1.png")
        ));
    }

    /// <summary>
    /// Rebuilds the Patrol hull in two steps. It first clears the hull prototype and any group
    /// prototypes under the patrol naming patterns, then defines the hull again with the extended
    /// part lists.
    /// </summary>
    private void ReplacePatrolHull(
        ProtoRegistrator registrator,
        Mafi.Core.Prototypes.ProtosDb prototypesDb)
    {
        // The hull prototype itself is removed first. If it is absent, SafeRemove returns false
        // and the method carries on.
        SafeRemove(prototypesDb, Ids.Fleet.Hulls.Patrol);

        // Tries indexes 0 to 19 for each of the five group kinds. Group prototypes at index 20 or
        // above are left in the database.
        for (int i = 0; i < 20; i++)
        {
            // Engine, radar and fuel tank groups use the bare name at index 0 and a suffix after
            // that. For example, i = 0 gives PatrolHullEngineUpgradeGroup and i = 2 gives
            // PatrolHullEngineUpgradeGroup_2.
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                "PatrolHullEngineUpgradeGroup" + (i > 0 ? "_" + i : "")));
            // Guns and hull-upgrade groups always carry the index, so i = 0 gives
            // PatrolHullGunsGroup_0.
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                $"PatrolHullGunsGroup_{i}"));
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                $"PatrolHullHullUpgradesGroup_{i}"));
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                "PatrolHullRadarUpgradeGroup" + (i > 0 ? "_" + i : "")));
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                "PatrolHullFuelTankUpgradeGroup" + (i > 0 ? "_" + i : "")));
        }

        // Patrol layout has one front weapon slot, one rear weapon slot and two hull-upgrade
        // slots. Every group lists the base tiers followed by this mod's part. Both weapon groups
        // also pass a graphics name (WpnFrontT0, WpnRearT0), which the Battleship group does not.
        registrator.FleetEntityHullProtoBuilder
            .Start("Patrol ship", Ids.Fleet.Hulls.Patrol)
            .SetBattlePriority(20)
            .SetHitChanceWeight(9)
            .SetExtraRoundsToEscape(5)
            .SetHullHp(1000)
            .SetHullValue(Mafi.Core.Economy.AssetValue.Empty)
            .SetHullGraphics(new Mafi.Core.Fleet.FleetEntityHullProto.Gfx(
                "Assets/Unity/UserInterface/Ship/PatrolHull512x128.png",
                57.Percent(),
                42.Percent()))
            .AddEngineUpgradeGroup(
                Ids.Fleet.Engines.EngineT1,
                Ids.Fleet.Engines.EngineT2,
                Ids.Fleet.Engines.EngineT3,
                BattleShipResearchIds.FleetParts.EngineT4)
            .AddWeaponsGroup(1, true,
                new Mafi.Core.Fleet.FleetEntityPartProto.ID[]
                {
                    Ids.Fleet.Weapons.Gun1,
                    Ids.Fleet.Weapons.Gun2,
                    Ids.Fleet.Weapons.Gun3,
                    BattleShipResearchIds.FleetParts.Gun4
                },
                "WpnFrontT0")
            .AddWeaponsGroup(1, false,
                new Mafi.Core.Fleet.FleetEntityPartProto.ID[]
                {
                    Ids.Fleet.Weapons.Gun1Rear,
                    Ids.Fleet.Weapons.Gun2Rear,
                    Ids.Fleet.Weapons.Gun3Rear,
                    BattleShipResearchIds.FleetParts.Gun4Rear
                },
                "WpnRearT0")
            .AddHullUpgradesGroup(2,
                Ids.Fleet.Armor.ArmorT1,
                Ids.Fleet.Armor.ArmorT2,
                BattleShipResearchIds.FleetParts.ArmorT3)
            .AddRadarUpgradeGroup(
                Ids.Fleet.Bridges.BridgeT1,
                Ids.Fleet.Bridges.BridgeT2,
                Ids.Fleet.Bridges.BridgeT3,
                BattleShipResearchIds.FleetParts.BridgeT4)
            .AddFuelTankUpgradeGroup(
                Ids.Fleet.FuelTanks.FuelTankT1,
                BattleShipResearchIds.FleetParts.FuelTankT2)
            .BuildAndAdd();
    }

    /// <summary>
    /// Same procedure as ReplacePatrolHull, using the Battleship hull id and the Battleship
    /// group-name prefixes.
    /// </summary>
    private void ReplaceBattleShipHull(
        ProtoRegistrator registrator,
        Mafi.Core.Prototypes.ProtosDb prototypesDb)
    {
        SafeRemove(prototypesDb, Ids.Fleet.Hulls.Battleship);

        // Same 0 to 19 range and naming rules as the patrol loop. Engine, radar and fuel tank
        // groups use bare names at index 0; guns and hull-upgrade groups always use indexed names.
        for (int i = 0; i < 20; i++)
        {
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                "BattleshipHullEngineUpgradeGroup" + (i > 0 ? "_" + i : "")));
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                $"BattleshipHullGunsGroup_{i}"));
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                $"BattleshipHullHullUpgradesGroup_{i}"));
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                "BattleshipHullRadarUpgradeGroup" + (i > 0 ? "_" + i : "")));
            SafeRemove(prototypesDb, new Mafi.Core.Prototypes.Proto.ID(
                "BattleshipHullFuelTankUpgradeGroup" + (i > 0 ? "_" + i : "")));
        }

        // Every group removed above is rebuilt; this hull has front weapons only.
        registrator.FleetEntityHullProtoBuilder
            .Start("Battleship", Ids.Fleet.Hulls.Battleship)
            .SetBattlePriority(40)
            .SetHitChanceWeight(20)
            .SetExtraRoundsToEscape(15)
            .SetHullHp(4000)
            .SetHullValue(Mafi.Core.Economy.AssetValue.Empty)
            .SetHullGraphics(new Mafi.Core.Fleet.FleetEntityHullProto.Gfx(
                "Assets/Unity/UserInterface/Ship/BattleshipHull512x128.png",
                100.Percent(),
                21.Percent()))
            .AddEngineUpgradeGroup(
                Ids.Fleet.Engines.EngineT1,
                Ids.Fleet.Engines.EngineT2,
                Ids.Fleet.Engines.EngineT3,
                BattleShipResearchIds.FleetParts.EngineT4)
            .AddWeaponsGroup(6, true,
                new Mafi.Core.Fleet.FleetEntityPartProto.ID[]
                {
                    Ids.Fleet.Weapons.Gun1,
                    Ids.Fleet.Weapons.Gun2,
                    Ids.Fleet.Weapons.Gun3,
                    BattleShipResearchIds.FleetParts.Gun4
                })
            .AddHullUpgradesGroup(4,
                Ids.Fleet.Armor.ArmorT1,
                Ids.Fleet.Armor.ArmorT2,
                BattleShipResearchIds.FleetParts.ArmorT3)
            .AddRadarUpgradeGroup(
                Ids.Fleet.Bridges.BridgeT1,
                Ids.Fleet.Bridges.BridgeT2,
                Ids.Fleet.Bridges.BridgeT3,
                BattleShipResearchIds.FleetParts.BridgeT4)
            .AddFuelTankUpgradeGroup(
                Ids.Fleet.FuelTanks.FuelTankT1,
                BattleShipResearchIds.FleetParts.FuelTankT2)
            .BuildAndAdd();
    }
}
