/*
 * Holds the identifiers shared by the mod's battleship research: five research node ids and the
 * fleet part and weapon ids those nodes refer to.
 */
using Mafi.Base;
using Mafi.Core.Prototypes;
using Mafi.Core.Research;
using Mafi.Core.Fleet;

namespace BattleShipFuelMod
{
    public static class BattleShipResearchIds
    {
        public static class Research
        {
            /// <summary>
            /// Research ids are made through the base game's CreateId helper, while the fleet ids
            /// below are built directly from their strings.
            /// </summary>
            public static readonly ResearchNodeProto.ID SuperchargedEngine = Mafi.Base.Ids.Research.CreateId("SuperchargedEngine");
            public static readonly ResearchNodeProto.ID ReinforcedArmor = Mafi.Base.Ids.Research.CreateId("ReinforcedArmor");
            public static readonly ResearchNodeProto.ID AdvancedRadar = Mafi.Base.Ids.Research.CreateId("AdvancedRadar");
            public static readonly ResearchNodeProto.ID UltraHeavyWeapons = Mafi.Base.Ids.Research.CreateId("UltraHeavyWeapons");
            public static readonly ResearchNodeProto.ID MegaFuelTank = Mafi.Base.Ids.Research.CreateId("MegaFuelTank");
        }

        public static class FleetParts
        {
            public static readonly FleetEntityPartProto.ID EngineT4 = new FleetEntityPartProto.ID("EngineT4");
            public static readonly FleetEntityPartProto.ID ArmorT3 = new FleetEntityPartProto.ID("ArmorT3");
            public static readonly FleetEntityPartProto.ID BridgeT4 = new FleetEntityPartProto.ID("BridgeT4");
            /// <summary>
            /// The two gun ids are weapon ids, a different type from the part ids around them, so
            /// they are used wherever a weapon proto is expected.
            /// </summary>
            public static readonly FleetWeaponProto.ID Gun4 = new FleetWeaponProto.ID("Gun4");
            public static readonly FleetWeaponProto.ID Gun4Rear = new FleetWeaponProto.ID("Gun4Rear");
            public static readonly FleetEntityPartProto.ID FuelTankT2 = new FleetEntityPartProto.ID("FuelTankT2");
        }
    }
}
