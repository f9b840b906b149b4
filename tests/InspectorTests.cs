/*
 * Checks the panel the mod adds to the fleet inspector. Its buttons issue the mod's commands, its
 * fuel buttons schedule nothing for an undocked ship, and its texts come from the German language
 * file. Dispose removes the mod's constructor patch but leaves another Harmony patch on the same
 * constructor. Because the host and its patches are shared across the process, the dispose test
 * initializes the mod again in its finally block so later tests still get the panel.
 */
using System.Linq;
using Example;
using HarmonyLib;
using Mafi.Base;
using Mafi.Core.Fleet;
using Mafi.Core.Research;
using Mafi.Core.World;
using Mafi.Unity.Ui.Inspectors;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;
using Xunit;

namespace BattleShipFuelMod.Tests
{
    public class InspectorTests
    {
        private static readonly Host s_host = TestHost.Shared;

        /// <summary>
        /// Single fails the test when no button, or more than one, carries the caption.
        /// </summary>
        private static ButtonText Button(TravelingFleetInspector inspector, string caption) =>
            Host.Buttons(inspector).Single(b => b.Text.Value == caption);

        /// <summary>
        /// Counts calls to the other mod's postfix across the process; the postfix is only patched
        /// in within one test, so the expected count there is 1.
        /// </summary>
        private static int s_otherModCalls;

        public static void OtherModPostfix() => s_otherModCalls++;

        [Fact]
        public void PanelButtonsChangeTheShipUntilDispose()
        {
            BattleShip ship = s_host.AddShip();
            var inspector = new TravelingFleetInspector(s_host.Ui, ship);
            // The mod's patch adds exactly one panel to a new inspector.
            Assert.Single(inspector.Panels);

            Button(inspector, "Heavy Oil").Click();
            Button(inspector, "Fuel Capacity +30").Click();
            Button(inspector, "Crew -3").Click();

            // The three clicks have the same effects as the commands in CommandTests: Heavy Oil
            // fuel, 430 capacity and 17 crew.
            Assert.Equal(Ids.Products.HeavyOil, ship.FuelBuffer.Product.Id);
            Assert.Equal(430, ship.FleetEntity.FuelTankCapacity.Value);
            Assert.Equal(17, ship.FleetEntity.CrewNeeded.GetValue());

            // Another mod's patch on the same constructor outlives this mod's Dispose.
            var otherMod = new Harmony("other.mod");
            // The constructor is patched under another Harmony id before Dispose, so the test can
            // check that only this mod's patch is removed.
            otherMod.Patch(typeof(TravelingFleetInspector).GetConstructors()[0],
                postfix: new HarmonyMethod(typeof(InspectorTests).GetMethod(nameof(OtherModPostfix))));
            s_host.Mod.Dispose();
            try
            {
                // With the mod disposed the inspector gets no panel, while the other postfix still
                // runs once.
                Assert.Empty(new TravelingFleetInspector(s_host.Ui, ship).Panels);
                Assert.Equal(1, s_otherModCalls);
            }
            finally
            {
                // Removing the other patch and initializing the mod again restores the shared host
                // for later tests, even when an assert above fails.
                otherMod.UnpatchAll(otherMod.Id);
                s_host.Mod.Initialize(s_host.Resolver, false);
            }
        }

        [Fact]
        public void FuelButtonsScheduleNothingForAShipNotDocked()
        {
            BattleShip ship = s_host.AddShip(docked: false);
            var inspector = new TravelingFleetInspector(s_host.Ui, ship);
            // The count is read first because earlier tests on the shared host have already
            // scheduled commands.
            int scheduled = s_host.Ui.InputScheduler.Scheduled.Count;

            // The first three buttons are the fuel buttons, in the order Diesel, Heavy Oil,
            // Hydrogen that the language test lists.
            foreach (ButtonText button in Host.Buttons(inspector).Take(3))
                button.Click();

            Assert.Equal(scheduled, s_host.Ui.InputScheduler.Scheduled.Count);
            Assert.Equal(Ids.Products.Diesel, ship.FuelBuffer.Product.Id);
        }

        [Fact]
        public void LanguageFileTranslatesPartsAndButtonsAndMissingKeysStayEnglish()
        {
            s_host.ProtosDb.TryGetProto(BattleShipResearchIds.FleetParts.EngineT4, out FleetEnginePartProto? engine);
            s_host.ProtosDb.TryGetProto(BattleShipResearchIds.Research.SuperchargedEngine, out ResearchNodeProto? node);
            var inspector = new TravelingFleetInspector(s_host.Ui, s_host.AddShip());

            // Keys in the German file rename both the part and its research node, while the
            // description has no German entry and stays English.
            Assert.Equal(("Kompressormotor", "Kompressormotor"), (engine!.Strings.Name, node!.Strings.Name));
            Assert.StartsWith("Uses advanced supercharging", engine.Strings.Description);
            // Only the Diesel caption is translated; the other buttons keep their English text.
            Assert.Equal(new[] { "Dieselkraftstoff", "Heavy Oil", "Hydrogen", "Fuel Capacity +30", "Crew -3" },
                Host.Buttons(inspector).Select(b => b.Text.Value));
            // The label is searched among all descendants of the panels, not only their direct
            // children.
            Assert.Contains(inspector.Panels.SelectMany(Host.Descendants).OfType<Label>(), l => l.Text.Value == "Werte \"ändern\"");
        }
    }
}
