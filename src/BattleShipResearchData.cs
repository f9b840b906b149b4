/*
 * Registers five battleship research nodes with the proto registrator by calling one registration
 * helper for each node, in a fixed order, with the same registrator.
 */
using Mafi.Base;
using Mafi.Core.Mods;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Core.Fleet;
using Mafi.Core.Unlocks;
using Mafi.Core.Buildings.ResearchCenter;
using Mafi.Unity.UiLibrary;
using Mafi.Unity.UserInterface;

namespace BattleShipFuelMod
{
    public partial class BattleShipResearchData : IModData
    {
        public void RegisterData(ProtoRegistrator registrator)
        {
            RegisterSuperchargedEngine(registrator);
            RegisterReinforcedArmor(registrator);
            RegisterAdvancedRadar(registrator);
            RegisterUltraHeavyWeapons(registrator);
            RegisterMegaFuelTank(registrator);
        }
    }
}
