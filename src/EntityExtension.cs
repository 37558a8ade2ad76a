/*
 * Wraps the framework's EntityComponent with one Show method per game entity kind. Each public
 * Show call picks a logic type, an entity group and priority 90, then funnels into the private
 * ShowEntity. ShowEntity looks up the entity data table row by the data's TypeId, prefixes the
 * asset name with a folder chosen from the logic type, and shows the entity under the data's Id.
 * GenerateSerialId hands out the ids that callers put into that data.
 */
using System;
using GameFramework;
using GameFramework.DataTable;
using GameFramework.Entity;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace BurgerIdle
{
    public static class EntityExtension
    {
         public const string CustomerGroup = "Customer";
         public const string Group_Path = "Path";
         /// <summary>
         /// Shared counter for GenerateSerialId; it only ever decreases, so the ids it hands out
         /// start at -1.
         /// </summary>
         static int s_SerialId = 0;

        public const string HamburgGroup = "HamburgGroup";

         public const string Group_Background = "BackgroundGroup";

        /// <summary>
        /// Returns without showing anything when data is null or the data table has no row for
        /// data.TypeId; both cases only log a warning.
        /// </summary>
        private static void ShowEntity(this EntityComponent entityComponent, Type logicType, string entityGroup, int priority, EntityData data)
        {
            if (data == null)
            {
                Log.Warning("Data is invalid.");
                return;
            }

            IDataTable<DREntity> dtEntity = GameEntry.DataTable.GetDataTable<DREntity>();
            DREntity drEntity = dtEntity.GetDataRow(data.TypeId);
            if (drEntity == null)
            {
                Log.Warning("Can not load entity id '{0}' from data table.", data.TypeId.ToString());
                return;
            }
            string pathType = GetPathByLogicType(logicType);
            // Example: a Boss whose row AssetName is 'X' loads 'Boss/X'; a logic type with no
            // folder uses 'X' unchanged.
            string assetName = pathType == null ? drEntity.AssetName	 : pathType + drEntity.AssetName;
            entityComponent.ShowEntity(data.Id, logicType, AssetUtility.GetEntityAsset(assetName), entityGroup, priority, data);
        }

        /// <summary>
        /// Returns 'Item/' for HamBurgResourceBase, any type whose direct base is
        /// HamBurgResourceBase, Plate and Flag; 'Boss/' for Boss; null for every other type.
        /// </summary>
        public static string GetPathByLogicType(Type type)
        {
            string str = null;
            if ((type.Equals(typeof(HamBurgResourceBase))|| type.BaseType.Equals(typeof(HamBurgResourceBase))) || type.Equals(typeof(Plate))|| type.Equals(typeof(Flag)))
            {
                str = "Item/";
            }
            else if (type.Equals(typeof(Boss)))
            {
                str = "Boss/";
            }
            return str;
        }

        public static void ShowGameBackground(this EntityComponent entityComponent, GameBackgroundData data)
        {
            entityComponent.ShowEntity(typeof(GameBackground), Group_Background, 90, data);
        }

 
        public static void ShowPlate(this EntityComponent entityComponent, PlateData data)
        {
            entityComponent.ShowEntity(typeof(Plate), HamburgGroup, 90, data);
        }

        public static void ShowHamburgResource(this EntityComponent entityComponent, HamburgResourceDataBase data)
        {
            entityComponent.ShowEntity(GetHamburgResourceType(data.TypeId), HamburgGroup, 90, data);
        }

        public static void ShowCustomer(this EntityComponent entityComponent, CustomerData data)
        {
            // Set on the data before the shared ShowEntity call, which passes the same data object
            // on to the framework.
            data.UseNativePosition = true;
            entityComponent.ShowEntity(typeof(Customer), CustomerGroup, 90, data);
        }

        public static void ShowBoss(this EntityComponent entityComponent, BossData data)
        {
            data.UseNativePosition = true;
            entityComponent.ShowEntity(typeof(Boss), CustomerGroup,  90, data);
        }


        /// <summary>
        /// Maps the two bun type ids to their own logic classes; every other id falls back to
        /// HamBurgResourceBase.
        /// </summary>
        private static Type GetHamburgResourceType(int typeId)
        {
            switch (typeId)
            {
                case Constant.EntityData.HamburgBottom:
                    return typeof(HamburgBottom);
                case Constant.EntityData.HamburgTop:
                    return typeof(HamburgTop);
                default:
                    return typeof(HamBurgResourceBase);
            }
        }
        
        public static void ShowPlateHamburgRes(this EntityComponent entityComponent, HamburgResourceDataBase data)
        {
            entityComponent.ShowEntity(GetHamburgResourceType(data.TypeId), HamburgGroup, 90, data);
        }

        public static void ShowFlag(this EntityComponent entityComponent, FlagData data)
        {
            entityComponent.ShowEntity(typeof(Flag), HamburgGroup, 90, data);
        }

        /// <summary>
        /// Pre-decrement: the first call returns -1, then -2, and so on; the static counter is
        /// shared by all callers and is never reset here.
        /// </summary>
        public static int GenerateSerialId(this EntityComponent entityComponent)
        {
            return --s_SerialId;
        }
    }
}
