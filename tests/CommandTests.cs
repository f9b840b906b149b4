/*
 * Runs the mod's two input commands through the shared test host against a newly added battleship
 * and checks the results: switching fuel, changing fuel capacity and crew, rejecting bad input,
 * and a blob round trip. Each test adds its own ship and targets it by id. The asserts imply that
 * a new ship starts with 150 Diesel, a 400 tank and 20 crew. Commands go through Run, which relies
 * on the scheduler finishing each command before it returns.
 */
using Example;
using Mafi.Base;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Economy;
using Mafi.Core.Entities;
using Mafi.Core.Input;
using Mafi.Core.Products;
using Mafi.Core.World;
using Mafi.Serialization;
using Xunit;

namespace BattleShipFuelMod.Tests
{
    public class CommandTests
    {
        private static readonly Host s_host = TestHost.Shared;

        /// <summary>
        /// Hands the command to the host's scheduler and requires a result on return, so a command
        /// left queued fails here rather than in a later assert. The command is returned so callers
        /// can read ResultError, which is null on success.
        /// </summary>
        private static T Run<T>(T cmd) where T : InputCommand
        {
            s_host.Ui.InputScheduler.ScheduleInputCmd(cmd);
            Assert.True(cmd.HasResult);
            return cmd;
        }

        /// <summary>
        /// Casts to the concrete manager to read Stored, the product quantities moved into storage;
        /// the cast throws if the context holds another implementation.
        /// </summary>
        private static AssetTransactionManager Assets(BattleShip ship) => (AssetTransactionManager)ship.Context.AssetTransactionManager;

        /// <summary>
        /// The null-forgiving ValueOrNull only holds for a docked ship; on an undocked ship this
        /// throws, so the undocked tests never call it.
        /// </summary>
        private static ILogisticsBufferReadOnly DockBuffer(BattleShip ship) => ship.AssignedDock.ValueOrNull!.FuelBuffer;

        [Fact]
        public void FuelSwitchStoresOldFuelAndReplacesShipAndDockBuffers()
        {
            BattleShip ship = s_host.AddShip();

            Assert.Null(Run(new BattleShipReplaceFuelCmd(ship.Id, Ids.Products.HeavyOil)).ResultError);

            // The ship now has a new, empty Heavy Oil buffer of capacity 400.
            Assert.Equal((Ids.Products.HeavyOil, 0, 400), (ship.FuelBuffer.Product.Id, ship.FuelBuffer.Quantity.Value, ship.FuelBuffer.Capacity.Value));
            // The dock likewise gets a LogisticsBuffer for Heavy Oil, empty, with capacity 500.
            Assert.IsType<LogisticsBuffer>(DockBuffer(ship));
            Assert.Equal((Ids.Products.HeavyOil, 0, 500), (DockBuffer(ship).Product.Id, DockBuffer(ship).Quantity.Value, DockBuffer(ship).Capacity.Value));
            // 350 matches the ship's 150 Diesel plus a dock buffer of 200, all moved into storage.
            Assert.Equal(350, Assets(ship).Stored[s_host.Product(Ids.Products.Diesel)].Value);
        }

        [Fact]
        public void StatCommandsChangeFuelCapacityAndCrew()
        {
            BattleShip ship = s_host.AddShip();

            Assert.Null(Run(new BattleShipStatModificationCmd(ship.Id, StatModificationType.FuelCapacity, 30)).ResultError);
            Assert.Null(Run(new BattleShipStatModificationCmd(ship.Id, StatModificationType.CrewNeeded, -3)).ResultError);

            // Two separate commands on the same ship: 400 + 30 gives 430 and 20 - 3 gives 17.
            Assert.Equal(430, ship.FleetEntity.FuelTankCapacity.Value);
            Assert.Equal(17, ship.FleetEntity.CrewNeeded.GetValue());
        }

        [Fact]
        public void CommandsRoundTripThroughBlobs()
        {
            // Both commands go into one blob back to back and are read back in the same order. The
            // reader is sequential, so swapping the Deserialize calls would misread the bytes.
            var writer = new BlobWriter();
            BattleShipReplaceFuelCmd.Serialize(new BattleShipReplaceFuelCmd(new EntityId(7), Ids.Products.Hydrogen), writer);
            BattleShipStatModificationCmd.Serialize(new BattleShipStatModificationCmd(new EntityId(8), StatModificationType.CrewNeeded, -3), writer);

            var reader = new BlobReader(writer.ToArray());
            BattleShipReplaceFuelCmd fuel = BattleShipReplaceFuelCmd.Deserialize(reader);
            BattleShipStatModificationCmd stat = BattleShipStatModificationCmd.Deserialize(reader);

            Assert.Equal((new EntityId(7), Ids.Products.Hydrogen), (fuel.ShipId, fuel.FuelId));
            // The ids and the negative amount must come back unchanged.
            Assert.Equal((new EntityId(8), StatModificationType.CrewNeeded, -3), (stat.ShipId, stat.ModificationType, stat.Amount));
        }

        [Fact]
        public void RejectedCommandsSayWhyAndChangeNothing()
        {
            BattleShip undocked = s_host.AddShip(docked: false);
            var unknownShip = new EntityId(999);

            // Both commands reject an unknown ship, with its number in the message.
            Assert.Equal("Failed to find battleship with id 999.", Run(new BattleShipReplaceFuelCmd(unknownShip, Ids.Products.Diesel)).ResultError);
            Assert.Equal("Failed to find battleship with id 999.", Run(new BattleShipStatModificationCmd(unknownShip, StatModificationType.FuelCapacity, 30)).ResultError);
            // Water fails the product lookup although the ship is also undocked, so the product
            // check runs before the dock check. A known fuel then reaches the dock check.
            Assert.Equal("Failed to find product with id Water.", Run(new BattleShipReplaceFuelCmd(undocked.Id, new ProductProto.ID("Water"))).ResultError);
            Assert.Equal("BattleShip must be docked to change fuel.", Run(new BattleShipReplaceFuelCmd(undocked.Id, Ids.Products.HeavyOil)).ResultError);

            // None of the rejected commands touched the ship: it still holds 150 Diesel and
            // nothing went to storage.
            Assert.Equal((Ids.Products.Diesel, 150), (undocked.FuelBuffer.Product.Id, undocked.FuelBuffer.Quantity.Value));
            Assert.Empty(Assets(undocked).Stored);
        }

        [Fact]
        public void SameFuelChangesNothing()
        {
            BattleShip ship = s_host.AddShip();
            // The buffers are captured before the command so the asserts can check identity, not
            // just contents.
            ProductBuffer buffer = ship.FuelBuffer;
            ILogisticsBufferReadOnly dockBuffer = DockBuffer(ship);

            Assert.Null(Run(new BattleShipReplaceFuelCmd(ship.Id, Ids.Products.Diesel)).ResultError);

            // Choosing the fuel already in use keeps both buffer instances and the 150 Diesel, and
            // stores nothing.
            Assert.Same(buffer, ship.FuelBuffer);
            Assert.Same(dockBuffer, DockBuffer(ship));
            Assert.Equal(150, buffer.Quantity.Value);
            Assert.Empty(Assets(ship).Stored);
        }

        [Fact]
        public void DockBufferThatHoldsTheNewFuelIsLeftAlone()
        {
            // The dock starts with a Hydrogen buffer, so switching the ship to Hydrogen must keep
            // that buffer and its 200 units; only the ship's 150 Diesel goes to storage.
            BattleShip ship = s_host.AddShip(dockFuel: Ids.Products.Hydrogen);
            ILogisticsBufferReadOnly dockBuffer = DockBuffer(ship);

            Run(new BattleShipReplaceFuelCmd(ship.Id, Ids.Products.Hydrogen));

            Assert.Equal(Ids.Products.Hydrogen, ship.FuelBuffer.Product.Id);
            Assert.Same(dockBuffer, DockBuffer(ship));
            Assert.Equal(200, dockBuffer.Quantity.Value);
            Assert.Equal(150, Assets(ship).Stored[s_host.Product(Ids.Products.Diesel)].Value);
        }

        [Fact]
        public void CrewNeededNeverGoesBelowFive()
        {
            BattleShip ship = s_host.AddShip();

            // 20 - 16 would be 4, which is raised to the floor of 5; a further -3 from 5 stays at
            // 5, so the floor also holds on repeated cuts.
            Run(new BattleShipStatModificationCmd(ship.Id, StatModificationType.CrewNeeded, -16));
            Assert.Equal(5, ship.FleetEntity.CrewNeeded.GetValue());
            Run(new BattleShipStatModificationCmd(ship.Id, StatModificationType.CrewNeeded, -3));
            Assert.Equal(5, ship.FleetEntity.CrewNeeded.GetValue());
        }
    }
}
