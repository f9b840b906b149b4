/*
 * Carries out fuel replacement commands for battleships. Invoke checks, in order, that the ship
 * exists, that the requested product exists and that the ship is docked, and sets an error on the
 * first check that fails. When all three pass, ChangeShipFuel moves any fuel left in the ship's
 * buffer into the shared assets. It then uses reflection to swap the ship's private fuel buffer
 * for one of the same capacity holding the new product. If the ship has an assigned shipyard whose
 * fuel buffer holds a different product, that buffer's contents are stored and the buffer is
 * swapped in the same way.
 */
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Entities.Static;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Core.World;
using Mafi.Core.Buildings.Shipyard;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Economy;
using Mafi.Core.Input;
using Mafi.Core.Simulation;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Entities.Ships;
using Mafi.Serialization;
using Mafi.Base;
using Mafi.Localization;
using System;
using System.Reflection;
using UnityEngine;
using HarmonyLib;

namespace BattleShipFuelMod
{
    /// <summary>
    /// Registered as a global dependency so the command system can resolve it as the processor for
    /// this command type.
    /// </summary>
    [GlobalDependency(RegistrationMode.AsEverything, false, false)]
    public class BattleShipReplaceFuelCmdProcessor : ICommandProcessor<BattleShipReplaceFuelCmd>, IAction<BattleShipReplaceFuelCmd>
    {
        private readonly EntitiesManager m_entitiesManager;
        private readonly ProtosDb m_protosDb;

        public BattleShipReplaceFuelCmdProcessor(EntitiesManager entitiesManager, ProtosDb protosDb)
        {
            m_entitiesManager = entitiesManager;
            m_protosDb = protosDb;
        }

        public void Invoke(BattleShipReplaceFuelCmd cmd)
        {
            if (!m_entitiesManager.TryGetEntity(cmd.ShipId, out BattleShip ship))
            {
                cmd.SetResultError($"Failed to find battleship with id {cmd.ShipId}.");
            }
            else if (!m_protosDb.TryGetProto<ProductProto>(cmd.FuelId, out ProductProto newFuelProto))
            {
                cmd.SetResultError($"Failed to find product with id {cmd.FuelId}.");
            }
            else if (!ship.IsDocked)
            {
                cmd.SetResultError("BattleShip must be docked to change fuel.");
            }
            else
            {
                ChangeShipFuel(ship, newFuelProto);
                cmd.SetResultSuccess();
            }
        }

        private void ChangeShipFuel(BattleShip ship, ProductProto newFuel)
        {
            // 1. 获取船舶当前的燃料类型和数量
            ProductProto oldFuel = ship.FuelBuffer.Product;
            // The quantity is read here because step 4 replaces the buffer object that holds it.
            Quantity oldFuelQuantity = ship.FuelBuffer.Quantity;

            // 2. 检查是否需要更换
            if (oldFuel.Id.Equals(newFuel.Id))
            {
                Mafi.Log.Info("[BSFuelMod] Fuel type is the same, no change needed");
                return;
            }

            IAssetTransactionManager assetTransactionManager = ship.Context.AssetTransactionManager;

            // 3. 将旧燃料储存回资产系统
            if (oldFuelQuantity.IsPositive)
            {
                // Runs only for a positive quantity; an empty tank stores nothing.
                assetTransactionManager.StoreProduct(oldFuel.WithQuantity(oldFuelQuantity), CreateReason.Other);
            }

            // 4. 反射修改船舶的fuel buffer类型
            var fuelBufferField = typeof(BattleShip).GetField("m_fuelBuffer", BindingFlags.NonPublic | BindingFlags.Instance);
            // The private field is found by name; if it is not found, the ship's buffer is left as
            // it is.
            if (fuelBufferField != null)
            {
                // Keeps the old capacity and changes only the product.
                var newFuelBuffer = new ProductBuffer(ship.FuelBuffer.Capacity, newFuel);
                fuelBufferField.SetValue(ship, newFuelBuffer);
            }

            // 5. 处理dock中的物流buffer（如果船只停靠）
            Shipyard dock = ship.AssignedDock.ValueOrNull;
            if (dock != null)
            {
                var dockFuelBufferField = typeof(Shipyard).GetField("m_fuelBuffer", BindingFlags.NonPublic | BindingFlags.Instance);
                if (dockFuelBufferField != null)
                {
                    var dockFuelBuffer = (ILogisticsBufferReadOnly)dockFuelBufferField.GetValue(dock);
                    // A dock buffer that already holds the new product is left as it is.
                    if (dockFuelBuffer != null && !dockFuelBuffer.Product.Id.Equals(newFuel.Id))
                    {
                        // 储存dock里的旧燃料
                        Quantity dockFuelQty = dockFuelBuffer.Quantity;
                        if (dockFuelQty.IsPositive)
                        {
                            assetTransactionManager.StoreProduct(dockFuelBuffer.Product.WithQuantity(dockFuelQty), CreateReason.Other);
                        }

                        // 创建新的LogisticsBuffer
                        var logisticsBufferType = AccessTools.TypeByName("Mafi.Core.Buildings.Storages.LogisticsBuffer");
                        if (logisticsBufferType != null)
                        {
                            // The buffer type is resolved by its full name and built with the dock
                            // buffer's capacity, the new product and false; Activator throws if no
                            // constructor matches these arguments.
                            var newDockBuffer = Activator.CreateInstance(logisticsBufferType, dockFuelBuffer.Capacity, newFuel, false);
                            dockFuelBufferField.SetValue(dock, newDockBuffer);
                        }
                    }
                }
            }

            Mafi.Log.Info($"[BSFuelMod] Battleship fuel changed to {newFuel.Id}");
        }
    }
}
