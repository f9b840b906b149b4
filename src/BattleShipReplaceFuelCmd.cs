/*
 * An input command that names a battleship by entity id and the product it should burn as fuel,
 * and can write itself to a blob and be read back. Serialize and Deserialize register the instance
 * with the writer or reader and queue the field work through two static delegates that the static
 * constructor sets up. SerializeData and DeserializeData must handle the fields in the same order:
 * base data, then ShipId, then FuelId.
 */
using Mafi;
using Mafi.Core;
using Mafi.Core.Entities;
using Mafi.Core.Products;
using Mafi.Serialization;
using Mafi.Core.World;
using Mafi.Core.Entities.Ships;
using Mafi.Core.Economy;
using Mafi.Core.Factory.Transports;
using Mafi.Core.Entities.Dynamic;
using Mafi.Core.Entities.Static;
using Mafi.Core.Prototypes;
using Mafi.Core.Buildings.Shipyard;
using Mafi.Core.Buildings.Storages;
using Mafi.Core.Input;
using Mafi.Core.Simulation;
using Mafi.Base;
using Mafi.Localization;
using System;
using UnityEngine;

namespace BattleShipFuelMod
{
    [GenerateSerializer(false, null, 0)]
    public class BattleShipReplaceFuelCmd : InputCommand
    {
        public readonly EntityId ShipId;
        public readonly ProductProto.ID FuelId;
        private static Action<object, BlobWriter> s_serializeDataDelayedAction;
        private static Action<object, BlobReader> s_deserializeDataDelayedAction;

        public BattleShipReplaceFuelCmd(EntityId shipId, ProductProto.ID fuelId)
        {
            ShipId = shipId;
            FuelId = fuelId;
        }

        public static void Serialize(BattleShipReplaceFuelCmd value, BlobWriter writer)
        {
            // Field data is queued only when the writer starts a record for this instance; the
            // queued delegate writes it later.
            if (writer.TryStartClassSerialization<BattleShipReplaceFuelCmd>(value))
                writer.EnqueueDataSerialization(value, BattleShipReplaceFuelCmd.s_serializeDataDelayedAction);
        }

        protected override void SerializeData(BlobWriter writer)
        {
            // Base fields are written first, and DeserializeData reads them first, so the two
            // orders stay matched.
            base.SerializeData(writer);
            EntityId.Serialize(this.ShipId, writer);
            ProductProto.ID.Serialize(this.FuelId, writer);
        }

        public static BattleShipReplaceFuelCmd Deserialize(BlobReader reader)
        {
            BattleShipReplaceFuelCmd replaceFuelCmd;
            if (reader.TryStartClassDeserialization<BattleShipReplaceFuelCmd>(out replaceFuelCmd))
                reader.EnqueueDataDeserialization(replaceFuelCmd, BattleShipReplaceFuelCmd.s_deserializeDataDelayedAction);
            return replaceFuelCmd;
        }

        protected override void DeserializeData(BlobReader reader)
        {
            base.DeserializeData(reader);
            // The fields are readonly, so they are assigned by name; these strings must match the
            // field names exactly.
            reader.SetField<BattleShipReplaceFuelCmd>(this, "ShipId", EntityId.Deserialize(reader));
            reader.SetField<BattleShipReplaceFuelCmd>(this, "FuelId", Mafi.Core.Products.ProductProto.ID.Deserialize(reader));
        }

        static BattleShipReplaceFuelCmd()
        {
            // The queue holds plain objects, so each delegate casts back to this type to reach the
            // protected data methods.
            BattleShipReplaceFuelCmd.s_serializeDataDelayedAction = (obj, writer) => ((BattleShipReplaceFuelCmd) obj).SerializeData(writer);
            BattleShipReplaceFuelCmd.s_deserializeDataDelayedAction = (obj, reader) => ((BattleShipReplaceFuelCmd) obj).DeserializeData(reader);
        }
    }
}
