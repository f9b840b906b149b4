/*
 * Carries out stat modification commands. Invoke looks up the battleship and reports an error if
 * it is missing; otherwise it calls ModifyStat and reports success. ModifyStat adds the amount to
 * the fleet entity's fuel capacity, or adds it to the crew requirement with a floor of 5. The crew
 * change goes through ModifyUpgradableIntDirectly, which uses reflection to add to the
 * UpgradableInt's BonusValue, either through its public property or through its backing field.
 */
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Entities.Static;
using Mafi.Core.Fleet;
using Mafi.Core.Input;
using Mafi.Serialization;
using Mafi.Core.World;
using Mafi.Core.Entities.Ships;
using Mafi.Core.Economy;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Simulation;
using Mafi.Core.Buildings.Shipyard;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Base;
using Mafi.Localization;
using System;
using System.Reflection;
using UnityEngine;

namespace BattleShipFuelMod
{
    [GlobalDependency(RegistrationMode.AsEverything, false, false)]
    public class BattleShipStatModificationCmdProcessor : ICommandProcessor<BattleShipStatModificationCmd>, IAction<BattleShipStatModificationCmd>
    {
        private readonly EntitiesManager m_entitiesManager;

        public BattleShipStatModificationCmdProcessor(EntitiesManager entitiesManager)
        {
            m_entitiesManager = entitiesManager;
        }

        public void Invoke(BattleShipStatModificationCmd cmd)
        {
            if (!m_entitiesManager.TryGetEntity(cmd.ShipId, out BattleShip ship))
            {
                cmd.SetResultError($"Failed to find battleship with id {cmd.ShipId}.");
            }
            else
            {
                // Success is set whatever ModifyStat does, even when it changes nothing or logs an
                // error.
                ModifyStat(ship, cmd.ModificationType, cmd.Amount);
                cmd.SetResultSuccess();
            }
        }

        private void ModifyStat(BattleShip ship, StatModificationType type, int amount)
        {
            FleetEntity fleetEntity = ship.FleetEntity;
            Mafi.Log.Info($"[BSFuelMod] Start modifying {type} for ship {ship.Id}, amount: {amount}");

            // Only the two listed members are handled; any other value falls through with no
            // change.
            switch (type)
            {
                case StatModificationType.FuelCapacity:
                    Mafi.Log.Info($"[BSFuelMod] Current fuel capacity: {fleetEntity.FuelTankCapacity}");
                    // The signed int is turned into a Quantity and handed to AddFuelCapacity as
                    // is, so negative amounts are passed on.
                    fleetEntity.AddFuelCapacity(amount.Quantity());
                    Mafi.Log.Info($"[BSFuelMod] New fuel capacity: {fleetEntity.FuelTankCapacity}");
                    break;


                case StatModificationType.CrewNeeded:
                    Mafi.Log.Info($"[BSFuelMod] Current crew needed: {fleetEntity.CrewNeeded.GetValue()}");
                    int currentCrew = fleetEntity.CrewNeeded.GetValue();
                    int actualAmount = amount;

                    // This clamps the result at 5. With 8 current and -6 asked, 8-6=2 is below 5,
                    // so the change becomes 5-8=-3. With 3 current and -1 asked, the change
                    // becomes +2, which raises the requirement to 5.
                    if (currentCrew + amount < 5)
                    {
                        actualAmount = 5 - currentCrew;
                    }

                    // The clamp can cancel the change entirely, for example when the current value
                    // is 5 and the amount is negative.
                    if (actualAmount != 0)
                    {
                        // 使用反射直接修改BonusValue
                        ModifyUpgradableIntDirectly(fleetEntity.CrewNeeded, actualAmount);
                        Mafi.Log.Info($"[BSFuelMod] New crew needed: {fleetEntity.CrewNeeded.GetValue()}");
                    }
                    else
                    {
                        Mafi.Log.Info($"[BSFuelMod] No change needed for crew");
                    }
                    break;
            }

            Mafi.Log.Info($"[BSFuelMod] Finished modifying {type} by {amount} for ship {ship.Id}");
        }

        private void ModifyUpgradableIntDirectly(UpgradableInt upgradable, int amount)
        {
            try
            {
                Mafi.Log.Info($"[BSFuelMod] Trying to modify UpgradableInt, current value: {upgradable.GetValue()}");

                // 尝试找到BonusValue属性
                PropertyInfo bonusProp = upgradable.GetType().GetProperty("BonusValue", BindingFlags.Public | BindingFlags.Instance);
                if (bonusProp != null)
                {
                    // Unboxes as int; any type mismatch or setter failure throws and is caught
                    // below.
                    int currentBonus = (int)bonusProp.GetValue(upgradable);
                    Mafi.Log.Info($"[BSFuelMod] Found BonusValue property, current bonus: {currentBonus}");
                    bonusProp.SetValue(upgradable, currentBonus + amount);
                    Mafi.Log.Info($"[BSFuelMod] New value after modification: {upgradable.GetValue()}");
                }
                else
                {
                    // 如果没有BonusValue属性，尝试直接修改<BonusValue>k__BackingField
                    FieldInfo backingField = upgradable.GetType().GetField("<BonusValue>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (backingField != null)
                    {
                        int currentBonus = (int)backingField.GetValue(upgradable);
                        Mafi.Log.Info($"[BSFuelMod] Found <BonusValue>k__BackingField, current: {currentBonus}");
                        backingField.SetValue(upgradable, currentBonus + amount);
                        Mafi.Log.Info($"[BSFuelMod] New value after modification: {upgradable.GetValue()}");
                    }
                    else
                    {
                        Mafi.Log.Error($"[BSFuelMod] Could not find BonusValue property or backing field");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller carries on and the command
                // still reports success.
                Mafi.Log.Error($"[BSFuelMod] ModifyUpgradableIntDirectly failed: {ex}");
            }
        }
    }
}
