// Stand-in for the host game's assemblies: fleet part and hull protos, the hull builder and the
// fleet entity of a ship. The parts only keep the stats they are given.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Mafi.Core.Economy;
using Mafi.Core.Prototypes;

namespace Mafi.Core.Fleet
{
    public record FleetEntityGfx(string IconPath, string? SlotName = null);

    public sealed record UpgradableIntProto(int Value);

    public class FleetEntityPartProto : Proto
    {
        public new readonly record struct ID(string Value)
        {
            public static implicit operator Proto.ID(ID id) => new(id.Value);

            public override string ToString() => Value;
        }

        public FleetEntityPartProto(ID id, Str strings, AssetValue value, int crewNeeded, FleetEntityGfx graphics)
            : base(id, strings)
        {
            Value = value;
            CrewNeeded = crewNeeded;
            Graphics = graphics;
        }

        public AssetValue Value { get; }
        public int CrewNeeded { get; }
        public FleetEntityGfx Graphics { get; }
    }

    public sealed class FleetEnginePartProto : FleetEntityPartProto
    {
        public FleetEnginePartProto(ID id, Str strings, AssetValue value, Fix32 accelerationKmDayD,
            int enginePowerKW, Quantity fuelTankCapacity, int crewNeeded, FleetEntityGfx graphics)
            : base(id, strings, value, crewNeeded, graphics)
        {
            AccelerationKmDayD = accelerationKmDayD;
            EnginePowerKW = enginePowerKW;
            FuelTankCapacity = fuelTankCapacity;
        }

        public Fix32 AccelerationKmDayD { get; }
        public int EnginePowerKW { get; }
        public Quantity FuelTankCapacity { get; }
    }

    public sealed class FleetWeaponProto : FleetEntityPartProto
    {
        public new readonly record struct ID(string Value)
        {
            public static implicit operator FleetEntityPartProto.ID(ID id) => new(id.Value);
            public static implicit operator Proto.ID(ID id) => new(id.Value);

            public override string ToString() => Value;
        }

        public FleetWeaponProto(ID id, string name, AssetValue value, int hp, int feVsBuildings, int armourVsFe,
            int modulesVsFe, Percent hitChance, Percent enemyHitChance, int crewNeeded, FleetEntityGfx graphics)
            : base(id, new Str(name, ""), value, crewNeeded, graphics)
        {
            Hp = hp;
            FeVsBuildings = feVsBuildings;
            ArmourVsFe = armourVsFe;
            ModulesVsFe = modulesVsFe;
            HitChance = hitChance;
            EnemyHitChance = enemyHitChance;
        }

        public int Hp { get; }
        public int FeVsBuildings { get; }
        public int ArmourVsFe { get; }
        public int ModulesVsFe { get; }
        public Percent HitChance { get; }
        public Percent EnemyHitChance { get; }

        public FleetWeaponProto CloneWithNewId(ID id, string name, FleetEntityGfx graphics) =>
            new(id, name, Value, Hp, FeVsBuildings, ArmourVsFe, ModulesVsFe, HitChance, EnemyHitChance, CrewNeeded, graphics);
    }

    public sealed class UpgradeHullProto : FleetEntityPartProto
    {
        public UpgradeHullProto(ID id, string name, AssetValue value, UpgradableIntProto hp, UpgradableIntProto armor,
            FleetEntityGfx graphics)
            : base(id, new Str(name, ""), value, 0, graphics)
        {
            Hp = hp;
            Armor = armor;
        }

        public UpgradableIntProto Hp { get; }
        public UpgradableIntProto Armor { get; }
    }

    public sealed class FleetBridgePartProto : FleetEntityPartProto
    {
        public sealed record Gfx(string PrefabPath, string IconPath) : FleetEntityGfx(IconPath);

        public FleetBridgePartProto(ID id, Str strings, AssetValue value, UpgradableIntProto vision,
            UpgradableIntProto hitChanceBonus, int crewNeeded, Gfx graphics)
            : base(id, strings, value, crewNeeded, graphics)
        {
            Vision = vision;
            HitChanceBonus = hitChanceBonus;
        }

        public UpgradableIntProto Vision { get; }
        public UpgradableIntProto HitChanceBonus { get; }
    }

    public sealed class FleetFuelTankPartProto : FleetEntityPartProto
    {
        public FleetFuelTankPartProto(ID id, string name, AssetValue value, Quantity capacity, FleetEntityGfx graphics)
            : base(id, new Str(name, ""), value, 0, graphics) => Capacity = capacity;

        public Quantity Capacity { get; }
    }

    /// <summary>One upgrade group of a hull: its slots and the parts that fit them, lowest tier first.</summary>
    public sealed class FleetPartsGroupProto : Proto
    {
        public FleetPartsGroupProto(ID id, int slots, bool isFront, ImmutableArray<FleetEntityPartProto> parts)
            : base(id, new Str(id.Value, ""))
        {
            Slots = slots;
            IsFront = isFront;
            Parts = parts;
        }

        public int Slots { get; }
        public bool IsFront { get; }
        public ImmutableArray<FleetEntityPartProto> Parts { get; }
    }

    public sealed class FleetEntityHullProto : Proto
    {
        public new readonly record struct ID(string Value)
        {
            public static implicit operator Proto.ID(ID id) => new(id.Value);

            public override string ToString() => Value;
        }

        public sealed record Gfx(string IconPath, Percent Width, Percent Height);

        public FleetEntityHullProto(ID id, Str strings) : base(id, strings) { }

        public int BattlePriority { get; internal set; }
        public int HitChanceWeight { get; internal set; }
        public int ExtraRoundsToEscape { get; internal set; }
        public int HullHp { get; internal set; }
        public AssetValue HullValue { get; internal set; } = AssetValue.Empty;
        public Gfx? Graphics { get; internal set; }
        public ImmutableArray<FleetPartsGroupProto> Groups { get; internal set; }
    }

    /// <summary>
    /// Builds a hull and adds it with its groups. Group ids are the hull id, the kind and "Group";
    /// engine, radar and fuel-tank groups add "_i" after the first, guns and hull upgrades always.
    /// </summary>
    public sealed class FleetEntityHullProtoBuilder
    {
        private readonly ProtosDb m_protosDb;

        public FleetEntityHullProtoBuilder(ProtosDb protosDb) => m_protosDb = protosDb;

        public State Start(string name, FleetEntityHullProto.ID id) =>
            new(m_protosDb, new FleetEntityHullProto(id, new Proto.Str(name, "")));

        public sealed class State
        {
            private readonly ProtosDb m_protosDb;
            private readonly FleetEntityHullProto m_hull;
            private readonly List<FleetPartsGroupProto> m_groups = new();
            private readonly Dictionary<string, int> m_groupCounts = new();

            internal State(ProtosDb protosDb, FleetEntityHullProto hull)
            {
                m_protosDb = protosDb;
                m_hull = hull;
            }

            public State SetBattlePriority(int value) { m_hull.BattlePriority = value; return this; }
            public State SetHitChanceWeight(int value) { m_hull.HitChanceWeight = value; return this; }
            public State SetExtraRoundsToEscape(int value) { m_hull.ExtraRoundsToEscape = value; return this; }
            public State SetHullHp(int value) { m_hull.HullHp = value; return this; }
            public State SetHullValue(AssetValue value) { m_hull.HullValue = value; return this; }
            public State SetHullGraphics(FleetEntityHullProto.Gfx graphics) { m_hull.Graphics = graphics; return this; }

            public State AddEngineUpgradeGroup(params FleetEntityPartProto.ID[] parts) =>
                AddGroup("EngineUpgrade", false, 1, true, parts);

            public State AddWeaponsGroup(int slots, bool isFront, FleetEntityPartProto.ID[] parts, string? slotName = null) =>
                AddGroup("Guns", true, slots, isFront, parts);

            public State AddHullUpgradesGroup(int slots, params FleetEntityPartProto.ID[] parts) =>
                AddGroup("HullUpgrades", true, slots, true, parts);

            public State AddRadarUpgradeGroup(params FleetEntityPartProto.ID[] parts) =>
                AddGroup("RadarUpgrade", false, 1, true, parts);

            public State AddFuelTankUpgradeGroup(params FleetEntityPartProto.ID[] parts) =>
                AddGroup("FuelTankUpgrade", false, 1, true, parts);

            /// <summary>Every part must be registered already.</summary>
            private State AddGroup(string kind, bool alwaysIndexed, int slots, bool isFront, FleetEntityPartProto.ID[] parts)
            {
                int index = m_groupCounts.GetValueOrDefault(kind);
                m_groupCounts[kind] = index + 1;
                string id = $"{m_hull.Id}{kind}Group" + (alwaysIndexed || index > 0 ? "_" + index : "");
                m_groups.Add(new FleetPartsGroupProto(new Proto.ID(id), slots, isFront,
                    parts.Select(p => m_protosDb.GetOrThrow<FleetEntityPartProto>(p)).ToImmutableArray()));
                return this;
            }

            public FleetEntityHullProto BuildAndAdd()
            {
                m_hull.Groups = m_groups.ToImmutableArray();
                m_protosDb.Add(m_hull);
                m_groups.ForEach(g => m_protosDb.Add(g));
                return m_hull;
            }
        }
    }

    /// <summary>The fleet entity of a ship: its fuel tank capacity and crew needed.</summary>
    public class FleetEntity
    {
        public FleetEntity(Quantity fuelTankCapacity, int crewNeeded)
        {
            FuelTankCapacity = fuelTankCapacity;
            CrewNeeded = new UpgradableInt(crewNeeded);
        }

        public Quantity FuelTankCapacity { get; private set; }
        public UpgradableInt CrewNeeded { get; }

        public void AddFuelCapacity(Quantity quantity) => FuelTankCapacity += quantity;
    }

    public class UpgradableInt
    {
        private readonly int m_baseValue;

        public UpgradableInt(int baseValue) => m_baseValue = baseValue;

        public int BonusValue { get; private set; }

        public int GetValue() => m_baseValue + BonusValue;
    }
}
