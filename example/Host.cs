/*
 * Builds a small world the mod runs in and gives helpers to fill and inspect it. The constructor
 * puts the base game's protos into one ProtosDb before the mod adds its own. It hands that
 * database and the entities manager to the dependency builder, and builds the resolver only after
 * the mod has registered its dependencies, so EarlyInit, Initialize and the input scheduler all
 * resolve from the finished set. AddShip puts battleships with fresh ids into the same entities
 * manager. Descendants and Buttons walk an inspector's UI tree to reach what its panels hold.
 */
using System.Collections.Generic;
using System.Linq;
using Mafi;
using Mafi.Base;
using Mafi.Core.Buildings.Shipyard;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Economy;
using Mafi.Core.Entities;
using Mafi.Core.Fleet;
using Mafi.Core.Input;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.World;
using Mafi.Unity.Ui;
using Mafi.Unity.Ui.Inspectors;
using Mafi.Unity.UiToolkit.Component;

namespace Example
{
    /// <summary>
    /// Does the host game's part: registers the base game's protos, then starts the mod in the
    /// host's order: constructor, RegisterPrototypes, RegisterDependencies, EarlyInit, Initialize.
    /// </summary>
    public sealed class Host
    {
        public readonly ProtosDb ProtosDb = new();
        public readonly EntitiesManager Entities = new();
        public readonly BattleShipFuelMod.BattleShipFuelMod Mod;
        public readonly DependencyResolver Resolver;
        public readonly UiContext Ui;
        /// <summary>
        /// Next id for AddShip. It starts at 1 and grows by one per ship, so each ship made by one
        /// Host gets its own id.
        /// </summary>
        private int m_nextEntityId = 1;

        public Host()
        {
            var registrator = new ProtoRegistrator(ProtosDb);
            // Base protos go in first, so they are already in the database when the mod's
            // RegisterPrototypes runs.
            registrator.RegisterData<BaseGameData>();
            var depBuilder = new DependencyResolverBuilder();
            depBuilder.RegisterInstance(Entities);
            depBuilder.RegisterInstance(ProtosDb);

            Mod = new BattleShipFuelMod.BattleShipFuelMod(new ModManifest("BattleShipFuelMod"));
            Mod.RegisterPrototypes(registrator);
            Mod.RegisterDependencies(depBuilder, ProtosDb, false);
            // Built after RegisterDependencies so that it includes whatever the mod registered;
            // EarlyInit, Initialize and the scheduler all take this one resolver.
            Resolver = depBuilder.BuildResolver();
            Mod.EarlyInit(Resolver);
            Mod.Initialize(Resolver, false);
            // Made last. Commands from the UI go through a scheduler over the same resolver, so
            // they reach the processors registered with it.
            Ui = new UiContext(new InputScheduler(Resolver));
        }

        /// <summary>
        /// Uses GetOrThrow, so an id that is not registered, or that is registered as another proto
        /// type, throws instead of returning null.
        /// </summary>
        public ProductProto Product(ProductProto.ID id) => ProtosDb.GetOrThrow<ProductProto>(id);

        /// <summary>
        /// A battleship holding 150 of 400 diesel, crew needed 20, with its own asset manager; when
        /// docked, its shipyard's buffer holds 200 of 500 of the dock fuel (diesel unless given).
        /// </summary>
        public BattleShip AddShip(bool docked = true, ProductProto.ID? dockFuel = null)
        {
            ProductProto diesel = Product(Ids.Products.Diesel);
            // Each ship gets its own AssetTransactionManager, so whatever is stored back through
            // this ship's context can be read for that ship alone, as Program.PrintShip does.
            var ship = new BattleShip(
                new EntityId(m_nextEntityId++),
                new EntityContext(new AssetTransactionManager()),
                new ProductBuffer(400.Quantity(), diesel) { Quantity = 150.Quantity() },
                new FleetEntity(400.Quantity(), 20));
            if (docked)
                ship.AssignedDock = new Shipyard(new LogisticsBuffer(500.Quantity(),
                    Product(dockFuel ?? Ids.Products.Diesel), false) { Quantity = 200.Quantity() });
            // Added to the shared entities manager, so a lookup by this ship's id there finds it.
            Entities.Add(ship);
            return ship;
        }

        /// <summary>
        /// Pre-order, depth first: the component comes before its children, and each child's whole
        /// subtree comes before the next child.
        /// </summary>
        public static IEnumerable<UiComponent> Descendants(UiComponent component) =>
            component.Children.SelectMany(Descendants).Prepend(component);

        /// <summary>
        /// Keeps the Descendants order across all panels, and Program relies on that order when it
        /// clicks every button.
        /// </summary>
        public static List<ButtonText> Buttons(TravelingFleetInspector inspector) =>
            inspector.Panels.SelectMany(Descendants).OfType<ButtonText>().ToList();
    }
}
