/*
 * Mod entry point. It loads translations, registers the fleet and research prototypes once per
 * prototype database, registers two command processors for new games, and installs a Harmony
 * postfix on the traveling-fleet inspector constructor. The postfix adds a panel with three fuel
 * buttons and two stat buttons. Clicks read the inspector's current entity and schedule
 * BattleShipReplaceFuelCmd or BattleShipStatModificationCmd through the UI input scheduler instead
 * of changing the ship directly. The Harmony instance is held in a static field so Dispose can
 * remove the patches made under its id.
 */
using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Mafi;
using Mafi.Base;
using Mafi.Core.Game;
using Mafi.Core.Mods;
using Mafi.Core.Products;
using Mafi.Core.World;
using Mafi.Localization;
using Mafi.Unity.Ui;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace BattleShipFuelMod
{
    /// <summary>
    /// Implements IDisposable only so the Harmony patches can be removed when the mod is disposed.
    /// </summary>
    public sealed class BattleShipFuelMod : IMod, IDisposable
    {
        /// <summary>
        /// Shared by all instances and created in Initialize. A later Initialize replaces it, but
        /// every instance uses the same id, so unpatching by that id covers all of them.
        /// </summary>
        private static Harmony? harmony;
        /// <summary>
        /// Static guard so prototypes are registered once per prototype database (each game has its
        /// own), even if the mod is constructed again. It is set only after both RegisterData calls
        /// succeed.
        /// </summary>
        private static Mafi.Core.Prototypes.ProtosDb? _registeredProtosDb;

        public ModManifest Manifest { get; set; }
        /// <summary>
        /// A new ModJsonConfig wrapper around this mod is built on every read of the property.
        /// </summary>
        public ModJsonConfig JsonConfig => new(this);
        public bool IsUiOnly => false;
        public Option<IConfig> ModConfig => Option<IConfig>.None;

        /// <summary>
        /// Loads translations as soon as the mod is constructed, so ModTranslation can be used
        /// before Initialize. A failure is only logged, and construction still succeeds.
        /// </summary>
        public BattleShipFuelMod(ModManifest manifest)
        {
            Manifest = manifest;
            Log.Info("[BSFuelMod] 构造完成");

            try
            {
                // Translations are looked up in the folder that holds this mod's assembly.
                string modPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location)!;
                ModTranslation.Initialize(modPath);
                Log.Info("[BSFuelMod] Translation system initialized in constructor");
            }
            catch (Exception ex)
            {
                Log.Error($"[BSFuelMod] Translation initialization failed - {ex}");
            }
        }

        public void EarlyInit(DependencyResolver resolver) {}

        /// <summary>
        /// Loads translations again from the same folder and then patches the inspector. Any
        /// exception is logged and the method returns normally, so a failed patch leaves the mod
        /// running without its inspector panel.
        /// </summary>
        public void Initialize(DependencyResolver resolver, bool gameWasLoaded)
        {
            Log.Info("[BSFuelMod] Initialize 开始");

            try
            {
                // Initialize translation system
                string modPath = Path.GetDirectoryName(
                    Assembly.GetExecutingAssembly().Location)!;
                ModTranslation.Initialize(modPath);
                Log.Info("[BSFuelMod] Translation system initialized");
                // The id given here is the one Dispose unpatches by.
                harmony = new Harmony("BattleShipFuelMod");

                // Patch TravelingFleetInspector constructor
                var inspectorType = AccessTools.TypeByName(
                    "Mafi.Unity.Ui.Inspectors.TravelingFleetInspector");
                // The inspector type is resolved at runtime by its full name. If it cannot be
                // found, only an error is logged and no patch is applied.
                if (inspectorType != null)
                {
                    // Takes the first public instance constructor. If the type has none, the
                    // indexer throws and the outer catch logs the exception.
                    var ctor = inspectorType.GetConstructors(
                        BindingFlags.Public | BindingFlags.Instance)[0];
                    // The postfix runs after each call of the patched constructor and receives the
                    // new inspector as __instance.
                    harmony.Patch(
                        original: ctor,
                        postfix: new HarmonyMethod(
                            typeof(BattleShipFuelMod).GetMethod(
                                nameof(TravelingFleetInspector_Ctor_Postfix))!)
                    );
                    Log.Info("[BSFuelMod] Patched TravelingFleetInspector constructor");
                }
                else
                {
                    Log.Error("[BSFuelMod] Cannot find TravelingFleetInspector type");
                }

                // Logged even when the type was not found, because the else branch does not
                // return.
                Log.Info("[BSFuelMod] Harmony patch complete");
            }
            catch (Exception ex)
            {
                Log.Error($"[BSFuelMod] 初始化失败 - {ex}");
            }

            Log.Info("[BSFuelMod] Initialize 完成");
        }

        /// <summary>
        /// After a failure, a later call with the same database runs both registrations again. For
        /// example, if BattleShipResearchData throws, the retry still skips the fleet parts,
        /// because BattleShipFleetData's own guard already holds this database.
        /// </summary>
        public void RegisterPrototypes(ProtoRegistrator registrator)
        {
            if (_registeredProtosDb == registrator.PrototypesDb)
            {
                Log.Info("[BSFuelMod] 已注册，跳过");
                return;
            }

            try
            {
                // RegisterData receives only the type. BattleShipFleetData then applies its own
                // static guard in addition to this one.
                registrator.RegisterData<BattleShipFleetData>();
                registrator.RegisterData<BattleShipResearchData>();
                _registeredProtosDb = registrator.PrototypesDb;
                Log.Info("[BSFuelMod] 注册成功");
            }
            catch (Exception ex)
            {
                Log.Error("[BSFuelMod] 注册失败：" + ex);
            }
        }

        /// <summary>
        /// For a loaded game (wasLoaded true), nothing is registered. Otherwise both processors are
        /// exposed under every interface they implement.
        /// </summary>
        public void RegisterDependencies(
            DependencyResolverBuilder depBuilder,
            Mafi.Core.Prototypes.ProtosDb protosDb,
            bool wasLoaded)
        {
            if (wasLoaded)
                return;

            depBuilder.RegisterDependency<BattleShipReplaceFuelCmdProcessor>()
                      .AsAllInterfaces();
            depBuilder.RegisterDependency<BattleShipStatModificationCmdProcessor>()
                      .AsAllInterfaces();
        }

        public void MigrateJsonConfig(
            VersionSlim fromVersion,
            Mafi.Collections.Dict<string, object> json)
        {
        }

        /// <summary>
        /// Removes every patch applied under this Harmony id and clears the field. Calling it
        /// again, or before Initialize, does nothing because of the null-conditional call.
        /// </summary>
        public void Dispose()
        {
            harmony?.UnpatchAll(harmony.Id);
            harmony = null;
        }

        // Harmony postfix for TravelingFleetInspector constructor
        public static void TravelingFleetInspector_Ctor_Postfix(object __instance)
        {
            // Harmony fills __instance by parameter name, and GetMethod(name) in Initialize finds
            // only public methods, so this must stay public static with that parameter name.
            Log.Info("[BSFuelMod] TravelingFleetInspector_Ctor_Postfix called");

            // Use reflection to get Context and Entity properties
            try
            {
                // Members are found by reflection on the runtime type. A missing Context or Entity
                // property ends in a logged error, and the inspector is left without the panel.
                var type = __instance.GetType();
                var contextProp = type.GetProperty("Context", 
                    BindingFlags.Public | BindingFlags.Instance);
                
                if (contextProp == null)
                {
                    Log.Error("[BSFuelMod] Cannot find Context property");
                    return;
                }

                // The as cast turns a Context of any other type into null, which is handled by the
                // same branch as an unset value.
                var context = contextProp.GetValue(__instance) as UiContext;
                if (context == null)
                {
                    Log.Error("[BSFuelMod] Context is null");
                    return;
                }

                var entityProp = type.GetProperty("Entity",
                    BindingFlags.Public | BindingFlags.Instance);
                
                if (entityProp == null)
                {
                    Log.Error("[BSFuelMod] Cannot find Entity property");
                    return;
                }

                // The entity is read on each button click, not now, so the buttons act on whatever
                // the inspector holds at that moment. The cast to BattleShip also happens at click
                // time.
                Func<BattleShip?> getEntity = () => (BattleShip?)entityProp.GetValue(__instance);

                // Create UI controls
                var rootColumn = new Column(null, null)
                {
                    column => column.Gap(3.pt())
                };

                // Fuel type selection
                var fuelHeader = new Row(2.pt())
                {
                    new Label(ModTranslation.Loc("Fuel Type")).AlignSelfCenter()
                };
                // Layout is a fuel header, the fuel buttons row, a stat header and the stat
                // buttons row, stacked in a column with a 3 pt gap.
                rootColumn.Add(fuelHeader.AlignSelfCenter());

                var fuelRow = new Row(3.pt());

                // Diesel
                var dieselBtn = new ButtonText(ModTranslation.Loc("Diesel"), () =>
                {
                    // Each fuel button passes only its product id. SwitchFuel checks the ship and
                    // its docking state when the click happens.
                    SwitchFuel(getEntity(), context, Mafi.Base.Ids.Products.Diesel);
                });
                // The three fuel buttons each get a 50 pt minimum width.
                dieselBtn.MinWidth(50.pt());

                // Heavy Oil
                var heavyOilBtn = new ButtonText(ModTranslation.Loc("Heavy Oil"), () =>
                {
                    SwitchFuel(getEntity(), context, Mafi.Base.Ids.Products.HeavyOil);
                });
                heavyOilBtn.MinWidth(50.pt());

                // Hydrogen
                var hydrogenBtn = new ButtonText(ModTranslation.Loc("Hydrogen"), () =>
                {
                    SwitchFuel(getEntity(), context, Mafi.Base.Ids.Products.Hydrogen);
                });
                hydrogenBtn.MinWidth(50.pt());

                fuelRow.Add(dieselBtn);
                fuelRow.Add(heavyOilBtn);
                fuelRow.Add(hydrogenBtn);
                rootColumn.Add(fuelRow.AlignSelfCenter());

                // Stat modification section
                var statHeader = new Row(2.pt())
                {
                    new Label(ModTranslation.Loc("Stat Modification")).AlignSelfCenter()
                };
                rootColumn.Add(statHeader.AlignSelfCenter());

                // The stat buttons pass amount 30 for FuelCapacity and -3 for CrewNeeded, and that
                // amount goes unchanged into the scheduled command.
                var statRow = new Row(3.pt());
                
                // Fuel Capacity +30 button
                AddStatButton(statRow, getEntity, context, StatModificationType.FuelCapacity,
                    ModTranslation.Get("Fuel Capacity +30"), 30);
                
                // Crew -3 button
                AddStatButton(statRow, getEntity, context, StatModificationType.CrewNeeded,
                    ModTranslation.Get("Crew -3"), -3);

                rootColumn.Add(statRow.AlignSelfCenter());

                // Get the UiComponent type from assembly
                Type? uiComponentType = AccessTools.TypeByName("Mafi.Unity.UiToolkit.Component.UiComponent");
                // UiComponent is resolved by name so that the AddPanel lookup can require an exact
                // UiComponent[] parameter.
                if (uiComponentType == null)
                {
                    Log.Error("[BSFuelMod] Cannot find UiComponent type");
                    return;
                }

                // Find AddPanel method - search in the type's hierarchy
                MethodInfo? addPanelMethod = type.GetMethod("AddPanel", 
                    BindingFlags.Public | BindingFlags.Instance,
                    null,
                    new Type[] { uiComponentType.MakeArrayType() },
                    null);

                // Walks up the base classes one at a time and stops at the first type that yields
                // a public instance AddPanel(UiComponent[]).
                if (addPanelMethod == null)
                {
                    // Try to find in base classes
                    Type? currentType = type.BaseType;
                    while (currentType != null)
                    {
                        addPanelMethod = currentType.GetMethod("AddPanel", 
                            BindingFlags.Public | BindingFlags.Instance,
                            null,
                            new Type[] { uiComponentType.MakeArrayType() },
                            null);
                        if (addPanelMethod != null)
                        {
                            Log.Info($"[BSFuelMod] Found AddPanel in base class {currentType.Name}");
                            break;
                        }
                        currentType = currentType.BaseType;
                    }
                }

                // If no AddPanel is found, the built controls are dropped and only an error is
                // logged.
                if (addPanelMethod != null)
                {
                    // Create array of UiComponent
                    Array panelArray = Array.CreateInstance(uiComponentType, 1);
                    panelArray.SetValue(rootColumn.AlignSelfCenter(), 0);
                    // The parameter needs a real UiComponent[], so the array is created with that
                    // element type rather than as object[]. Wrapping it in object[] passes it as
                    // the single argument.
                    addPanelMethod.Invoke(__instance, new object[] { panelArray });
                    Log.Info("[BSFuelMod] Fuel and stat panels added to battleship inspector");
                }
                else
                {
                    Log.Error("[BSFuelMod] Cannot find AddPanel method");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"[BSFuelMod] Adding fuel panel failed - {ex}");
            }
        }

        private static void AddStatModifierPanel(
            Column parent,
            Func<BattleShip?> getEntity,
            UiContext context,
            StatModificationType type,
            string label,
            int defaultAmount)
        {
            var btn = new ButtonText(
                label.AsLoc(),
                () => ModifyShipStat(getEntity(), context, type, defaultAmount));
            parent.Add(btn.AlignSelfCenter());
        }

        /// <summary>
        /// Adds one button to the stat row. Clicking it schedules a change of defaultAmount for the
        /// entity the inspector holds at that moment. The label is already translated by the caller
        /// and is only wrapped with AsLoc here.
        /// </summary>
        private static void AddStatButton(
            Row parent,
            Func<BattleShip?> getEntity,
            UiContext context,
            StatModificationType type,
            string label,
            int defaultAmount)
        {
            // Minimum width is 75 pt, compared with 50 pt for the fuel buttons.
            var btn = new ButtonText(
                label.AsLoc(),
                () => ModifyShipStat(getEntity(), context, type, defaultAmount))
                .MinWidth(75.pt());
            parent.Add(btn);
        }

        /// <summary>
        /// Checks on the UI side before scheduling. With no ship, or a ship that is not docked, it
        /// logs an error and schedules nothing. The fuel change itself happens wherever the
        /// scheduled command is processed, not in this method.
        /// </summary>
        private static void SwitchFuel(BattleShip? ship, UiContext context, ProductProto.ID fuelId)
        {
            try
            {
                if (ship == null)
                {
                    Log.Error("[BSFuelMod] Ship is null");
                    return;
                }
                
                if (!ship.IsDocked)
                {
                    Log.Error("[BSFuelMod] BattleShip must be docked to switch fuel");
                    return;
                }

                // The command carries only the ship's Id and the fuel product id, not the ship
                // object.
                context.InputScheduler.ScheduleInputCmd(new BattleShipReplaceFuelCmd(ship.Id, fuelId));
                Log.Info($"[BSFuelMod] Scheduled fuel change command for ship {ship.Id} to {fuelId}");
            }
            catch (Exception ex)
            {
                Log.Error($"[BSFuelMod] Switching fuel failed - {ex}");
            }
        }

        /// <summary>
        /// Unlike SwitchFuel, there is no docking check, so any non-null ship gets a command with
        /// the given type and amount. For example, the Crew button schedules CrewNeeded with -3.
        /// </summary>
        private static void ModifyShipStat(
            BattleShip? ship, 
            UiContext context, 
            StatModificationType type, 
            int amount)
        {
            try
            {
                if (ship == null)
                {
                    Log.Error("[BSFuelMod] Ship is null");
                    return;
                }

                context.InputScheduler.ScheduleInputCmd(
                    new BattleShipStatModificationCmd(ship.Id, type, amount));
                Log.Info($"[BSFuelMod] Scheduled stat modification for ship {ship.Id}: {type} +{amount}");
            }
            catch (Exception ex)
            {
                Log.Error($"[BSFuelMod] Modifying stat failed - {ex}");
            }
        }
    }
}
