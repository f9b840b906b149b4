/*
 * An input command asking for one battleship stat to change by a signed amount, named by ship
 * entity id and StatModificationType. It writes itself to a blob and reads itself back in the same
 * way as the fuel command: static entry points register the instance and queue the field work
 * through delegates created in the static constructor. Base data comes first, then ShipId, the
 * modification type and the amount.
 */
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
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
using Mafi.Core.Entities.Static;
using Mafi.Core.Products;
using Mafi.Core.Prototypes;
using Mafi.Base;
using Mafi.Localization;
using System;
using UnityEngine;

namespace BattleShipFuelMod
{
    [GenerateSerializer(false, null, 0)]
    public class BattleShipStatModificationCmd : InputCommand
    {
        public readonly EntityId ShipId;
        public readonly StatModificationType ModificationType;
        public readonly int Amount;
        private static Action<object, BlobWriter> s_serializeDataDelayedAction;
        private static Action<object, BlobReader> s_deserializeDataDelayedAction;

        public BattleShipStatModificationCmd(EntityId shipId, StatModificationType type, int amount)
        {
            ShipId = shipId;
            ModificationType = type;
            Amount = amount;
        }

        public static void Serialize(BattleShipStatModificationCmd value, BlobWriter writer)
        {
            if (writer.TryStartClassSerialization<BattleShipStatModificationCmd>(value))
                writer.EnqueueDataSerialization(value, BattleShipStatModificationCmd.s_serializeDataDelayedAction);
        }

        protected override void SerializeData(BlobWriter writer)
        {
            base.SerializeData(writer);
            EntityId.Serialize(this.ShipId, writer);
            // The enum is stored as its int value, so reordering StatModificationType members
            // would change what stored commands mean.
            writer.WriteInt((int) this.ModificationType);
            writer.WriteInt(this.Amount);
        }

        public static BattleShipStatModificationCmd Deserialize(BlobReader reader)
        {
            BattleShipStatModificationCmd statModCmd;
            if (reader.TryStartClassDeserialization<BattleShipStatModificationCmd>(out statModCmd))
                reader.EnqueueDataDeserialization(statModCmd, BattleShipStatModificationCmd.s_deserializeDataDelayedAction);
            return statModCmd;
        }

        protected override void DeserializeData(BlobReader reader)
        {
            base.DeserializeData(reader);
            reader.SetField<BattleShipStatModificationCmd>(this, "ShipId", EntityId.Deserialize(reader));
            // Casts the stored int back to the enum without any range check, so an unknown number
            // becomes an undefined member.
            reader.SetField<BattleShipStatModificationCmd>(this, "ModificationType", (StatModificationType) reader.ReadInt());
            reader.SetField<BattleShipStatModificationCmd>(this, "Amount", reader.ReadInt());
        }

        static BattleShipStatModificationCmd()
        {
            // Each delegate casts the queued object back to this type to reach the protected data
            // methods.
            BattleShipStatModificationCmd.s_serializeDataDelayedAction = (obj, writer) => ((BattleShipStatModificationCmd) obj).SerializeData(writer);
            BattleShipStatModificationCmd.s_deserializeDataDelayedAction = (obj, reader) => ((BattleShipStatModificationCmd) obj).DeserializeData(reader);
        }
    }
}
