/*
 * Runs the mod from the console. It builds a Host with one docked battleship, opens a
 * TravelingFleetInspector on it and prints every label and button in the inspector's panels. Each
 * caption to click is then matched to a button and clicked. After each click it reports the newest
 * command in the scheduler's list and the state of the ship, its dock and the returned assets, so
 * the effect of each click can be read off. The mod is disposed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mafi.Core.Buildings.Shipyard;
using Mafi.Core.Economy;
using Mafi.Core.Input;
using Mafi.Core.World;
using Mafi.Unity.Ui.Inspectors;
using Mafi.Unity.UiToolkit.Component;
using Mafi.Unity.UiToolkit.Library;

namespace Example
{
    /// <summary>
    /// Plays the host: loads the mod, opens the fleet inspector on a docked battleship, prints the
    /// mod's panel and clicks the buttons whose captions are given (all, once each, when none is).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new Host();
            BattleShip ship = host.AddShip();
            var inspector = new TravelingFleetInspector(host.Ui, ship);

            Console.WriteLine("Panel added by the mod:");
            // Walks each panel's whole tree in pre-order, so nested labels and buttons print in
            // layout order; components of any other type are not printed.
            foreach (UiComponent component in inspector.Panels.SelectMany(Host.Descendants))
            {
                if (component is Label label)
                    Console.WriteLine($"  Label: {label.Text}");
                else if (component is ButtonText button)
                    Console.WriteLine($"  Button: [{button.Text}]");
            }
            List<ButtonText> buttons = Host.Buttons(inspector);
            // Prints the starting state. With AddShip's defaults this is ship Diesel 150/400, dock
            // Diesel 200/500, nothing returned, tank capacity 400 and crew needed 20.
            PrintShip(ship);

            // A live view of the scheduler's list. Its Count is read before and after each click
            // to tell whether that click scheduled a command.
            IReadOnlyList<InputCommand> scheduled = host.Ui.InputScheduler.Scheduled;
            // With no arguments, every button is clicked once in panel order. With arguments, each
            // caption is clicked as often as it appears, in the order given.
            foreach (string caption in args.Length > 0 ? args : buttons.Select(b => b.Text.Value))
            {
                // Matching is exact and case-sensitive. If two buttons share a caption, only the
                // first in panel order is ever clicked.
                ButtonText? button = buttons.FirstOrDefault(b => b.Text.Value == caption);
                if (button == null)
                {
                    Console.WriteLine($"> Unknown button: {caption}");
                    continue;
                }
                int before = scheduled.Count;
                Console.WriteLine($"> Click [{caption}]");
                button.Click();
                // Only the newest command is shown, so if one click schedules several, the earlier
                // ones are not printed. A null ResultError is printed as success.
                Console.WriteLine(scheduled.Count == before
                    ? "  No command was scheduled."
                    : $"  {scheduled[^1].GetType().Name}: {scheduled[^1].ResultError ?? "success"}");
                PrintShip(ship);
            }

            host.Mod.Dispose();
        }

        private static void PrintShip(BattleShip ship)
        {
            // The cast holds because Host.AddShip gives each ship an AssetTransactionManager; a
            // ship whose context holds another implementation would throw InvalidCastException
            // here.
            var assets = (AssetTransactionManager)ship.Context.AssetTransactionManager;
            // ValueOrNull gives null for an undocked ship, which skips the dock line below.
            Shipyard? dock = ship.AssignedDock.ValueOrNull;
            Console.WriteLine($"  Ship fuel: {ship.FuelBuffer.Product.Id} {ship.FuelBuffer.Quantity}/{ship.FuelBuffer.Capacity}");
            if (dock != null)
                Console.WriteLine($"  Dock fuel: {dock.FuelBuffer.Product.Id} {dock.FuelBuffer.Quantity}/{dock.FuelBuffer.Capacity}");
            // Stored keeps a running total per product, so several returns of the same product
            // print as one summed entry.
            Console.WriteLine("  Returned to assets: " + (assets.Stored.Count == 0
                ? "nothing"
                : string.Join(", ", assets.Stored.Select(p => $"{p.Key.Id} {p.Value}"))));
            Console.WriteLine($"  Fuel tank capacity: {ship.FleetEntity.FuelTankCapacity}; crew needed: {ship.FleetEntity.CrewNeeded.GetValue()}");
        }
    }
}
