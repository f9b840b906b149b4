// Stand-in for the host game's assemblies: prototypes and their database, the registrator,
// products and assets, entities (a battleship docked at a shipyard), buffers, input commands
// and research nodes, each keeping what is done to it so it can be read back.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Mafi.Core.Buildings.Shipyard;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Economy;
using Mafi.Core.Entities;
using Mafi.Core.Fleet;
using Mafi.Core.Prototypes;
using Mafi.Core.Products;
using Mafi.Serialization;

namespace Mafi.Core
{
    public readonly record struct Quantity(int Value)
    {
        public bool IsPositive => Value > 0;

        public static Quantity operator +(Quantity a, Quantity b) => new(a.Value + b.Value);

        public override string ToString() => Value.ToString();
    }
}

namespace Mafi.Core.Prototypes
{
    public class Proto
    {
        public readonly record struct ID(string Value)
        {
            public override string ToString() => Value;
        }

        public readonly record struct Str(string Name, string Description);

        public ID Id { get; }
        public Str Strings { get; }

        public Proto(ID id, Str strings)
        {
            Id = id;
            Strings = strings;
        }

        public static Str CreateStr(ID id, string name, string description) => new(name, description);
    }

    /// <summary>Protos by id: Add refuses an id already present, RemoveOrThrow an absent one.</summary>
    public sealed class ProtosDb
    {
        private readonly Dictionary<Proto.ID, Proto> m_protos = new();

        public T Add<T>(T proto) where T : Proto
        {
            if (!m_protos.TryAdd(proto.Id, proto))
                throw new InvalidOperationException($"Proto '{proto.Id}' is already registered.");
            return proto;
        }

        public bool TryGetProto<T>(Proto.ID id, [NotNullWhen(true)] out T? proto) where T : Proto
        {
            proto = m_protos.GetValueOrDefault(id) as T;
            return proto != null;
        }

        public T GetOrThrow<T>(Proto.ID id) where T : Proto =>
            TryGetProto(id, out T? proto) ? proto : throw new InvalidOperationException($"No {typeof(T).Name} '{id}' is registered.");

        public void RemoveOrThrow(Proto.ID id)
        {
            if (!m_protos.Remove(id))
                throw new InvalidOperationException($"Proto '{id}' is not registered.");
        }
    }
}

namespace Mafi.Core.Mods
{
    public sealed record ModManifest(string Id);

    public interface IConfig { }

    public sealed class ModJsonConfig
    {
        public ModJsonConfig(IMod mod) { }
    }

    public interface IMod
    {
        ModManifest Manifest { get; }
        ModJsonConfig JsonConfig { get; }
        bool IsUiOnly { get; }
        Option<IConfig> ModConfig { get; }
        void RegisterPrototypes(ProtoRegistrator registrator);
        void RegisterDependencies(DependencyResolverBuilder depBuilder, ProtosDb protosDb, bool wasLoaded);
        void EarlyInit(DependencyResolver resolver);
        void Initialize(DependencyResolver resolver, bool gameWasLoaded);
        void MigrateJsonConfig(VersionSlim fromVersion, Collections.Dict<string, object> json);
    }

    public interface IModData
    {
        void RegisterData(ProtoRegistrator registrator);
    }

    public sealed class ProtoRegistrator
    {
        public ProtoRegistrator(ProtosDb prototypesDb)
        {
            PrototypesDb = prototypesDb;
            FleetEntityHullProtoBuilder = new FleetEntityHullProtoBuilder(prototypesDb);
        }

        public ProtosDb PrototypesDb { get; }
        public FleetEntityHullProtoBuilder FleetEntityHullProtoBuilder { get; }

        public void RegisterData<T>() where T : IModData, new() => new T().RegisterData(this);
    }
}

namespace Mafi.Core.Products
{
    public class ProductProto : Proto
    {
        public new readonly record struct ID(string Value)
        {
            public static implicit operator Proto.ID(ID id) => new(id.Value);

            public static void Serialize(ID id, BlobWriter writer) => writer.WriteString(id.Value);

            public static ID Deserialize(BlobReader reader) => new(reader.ReadString());

            public override string ToString() => Value;
        }

        public ProductProto(ID id, Str strings) : base(id, strings) => Id = id;

        public new ID Id { get; }

        public ProductQuantity WithQuantity(Quantity quantity) => new(this, quantity);
    }

    public readonly record struct ProductQuantity(ProductProto Product, Quantity Quantity);

    public enum CreateReason { Other }

    public class ProductBuffer
    {
        public ProductBuffer(Quantity capacity, ProductProto product)
        {
            Capacity = capacity;
            Product = product;
        }

        public ProductProto Product { get; }
        public Quantity Capacity { get; }
        public Quantity Quantity { get; set; }
    }
}

namespace Mafi.Core.Buildings.Storages
{
    public interface ILogisticsBufferReadOnly
    {
        ProductProto Product { get; }
        Quantity Quantity { get; }
        Quantity Capacity { get; }
    }

    public class LogisticsBuffer : ProductBuffer, ILogisticsBufferReadOnly
    {
        public LogisticsBuffer(Quantity capacity, ProductProto product, bool isInput) : base(capacity, product) { }
    }
}

namespace Mafi.Core.Economy
{
    public sealed class AssetValue
    {
        public static readonly AssetValue Empty = new(ImmutableArray<ProductQuantity>.Empty);

        public AssetValue(ImmutableArray<ProductQuantity> products) => Products = products;

        public ImmutableArray<ProductQuantity> Products { get; }

        public static AssetValue operator +(AssetValue a, AssetValue b) => new(a.Products.AddRange(b.Products));
    }

    public interface IAssetTransactionManager
    {
        void StoreProduct(ProductQuantity productQuantity, CreateReason reason);
    }

    /// <summary>Keeps the total stored back of each product.</summary>
    public sealed class AssetTransactionManager : IAssetTransactionManager
    {
        public Dictionary<ProductProto, Quantity> Stored { get; } = new();

        public void StoreProduct(ProductQuantity productQuantity, CreateReason reason) =>
            Stored[productQuantity.Product] = Stored.GetValueOrDefault(productQuantity.Product) + productQuantity.Quantity;
    }
}

namespace Mafi.Core.Entities
{
    public readonly record struct EntityId(int Value)
    {
        public static void Serialize(EntityId id, BlobWriter writer) => writer.WriteInt(id.Value);

        public static EntityId Deserialize(BlobReader reader) => new(reader.ReadInt());

        public override string ToString() => Value.ToString();
    }

    public sealed record EntityContext(IAssetTransactionManager AssetTransactionManager);

    public abstract class Entity
    {
        protected Entity(EntityId id, EntityContext context)
        {
            Id = id;
            Context = context;
        }

        public EntityId Id { get; }
        public EntityContext Context { get; }
    }

    public sealed class EntitiesManager
    {
        private readonly Dictionary<EntityId, Entity> m_entities = new();

        public void Add(Entity entity) => m_entities.Add(entity.Id, entity);

        public bool TryGetEntity<T>(EntityId id, [NotNullWhen(true)] out T? entity) where T : Entity
        {
            entity = m_entities.GetValueOrDefault(id) as T;
            return entity != null;
        }
    }
}

namespace Mafi.Core.Entities.Ships
{
    public abstract class Ship : Entity
    {
        protected Ship(EntityId id, EntityContext context) : base(id, context) { }

        public Option<Shipyard> AssignedDock { get; set; }
        public bool IsDocked => AssignedDock.ValueOrNull != null;
    }
}

namespace Mafi.Core.World
{
    public class BattleShip : Entities.Ships.Ship
    {
        private ProductBuffer m_fuelBuffer;

        public BattleShip(EntityId id, EntityContext context, ProductBuffer fuelBuffer, FleetEntity fleetEntity)
            : base(id, context)
        {
            m_fuelBuffer = fuelBuffer;
            FleetEntity = fleetEntity;
        }

        public ProductBuffer FuelBuffer => m_fuelBuffer;
        public FleetEntity FleetEntity { get; }
    }
}

namespace Mafi.Core.Buildings.Shipyard
{
    public class Shipyard
    {
        private ILogisticsBufferReadOnly m_fuelBuffer;

        public Shipyard(ILogisticsBufferReadOnly fuelBuffer) => m_fuelBuffer = fuelBuffer;

        public ILogisticsBufferReadOnly FuelBuffer => m_fuelBuffer;
    }
}

namespace Mafi.Core.Input
{
    public abstract class InputCommand
    {
        public bool HasResult { get; private set; }
        public string? ResultError { get; private set; }

        protected virtual void SerializeData(BlobWriter writer) { }

        protected virtual void DeserializeData(BlobReader reader) { }

        public void SetResultError(string error)
        {
            HasResult = true;
            ResultError = error;
        }

        public void SetResultSuccess() => HasResult = true;
    }

    public interface ICommandProcessor<T> : IAction<T> where T : InputCommand { }

    /// <summary>Hands each command to the processor of its type at once, and keeps it.</summary>
    public sealed class InputScheduler
    {
        private readonly DependencyResolver m_resolver;
        private readonly List<InputCommand> m_scheduled = new();

        public InputScheduler(DependencyResolver resolver) => m_resolver = resolver;

        public IReadOnlyList<InputCommand> Scheduled => m_scheduled;

        public void ScheduleInputCmd<T>(T cmd) where T : InputCommand
        {
            m_scheduled.Add(cmd);
            // The processor runs during this call. In the game, scheduled commands are queued and
            // processed later by the simulation.
            m_resolver.Resolve<ICommandProcessor<T>>().Invoke(cmd);
        }
    }
}

namespace Mafi.Core.Research
{
    public sealed class ResearchNodeProto : Proto
    {
        public new readonly record struct ID(string Value)
        {
            public static implicit operator Proto.ID(ID id) => new(id.Value);

            public override string ToString() => Value;
        }

        public ResearchNodeProto(ID id, Str strings, ImmutableArray<Proto> unlocks) : base(id, strings) => Unlocks = unlocks;

        public ImmutableArray<Proto> Unlocks { get; }
    }
}

// Namespaces that the mod imports without using a type from them.
namespace Mafi.Core.Buildings.Harbors { internal static class Anchor { } }
namespace Mafi.Core.Factory.Transports { internal static class Anchor { } }
namespace Mafi.Core.Entities.Dynamic { internal static class Anchor { } }
namespace Mafi.Core.Entities.Static { internal static class Anchor { } }
namespace Mafi.Core.Simulation { internal static class Anchor { } }
namespace Mafi.Core.Game { internal static class Anchor { } }
namespace Mafi.Core.Unlocks { internal static class Anchor { } }
namespace Mafi.Core.Buildings.ResearchCenter { internal static class Anchor { } }
namespace Mafi.Unity.UiLibrary { internal static class Anchor { } }
namespace Mafi.Unity.UserInterface { internal static class Anchor { } }
