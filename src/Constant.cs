/*
 * Constants grouped in nested classes so call sites read as Constant.Group.Name. They cover layer
 * names and ids, sound table ids, asset load priorities, entity type ids, procedure data keys,
 * purchase product ids, setting keys, and design sizes in world units. Only the Layer ids are
 * computed at run time; everything else is a compile-time const.
 */
using UnityEngine;
namespace BurgerIdle
{
    public static class Constant
    {
        public static class Layer
        {
            public const string DefaultLayerName = "Default";
            public const string UILayerName = "UI";
            public const string TargetableObjectLayerName = "Targetable Object";
            
            /// <summary>
            /// NameToLayer returns -1 for a name that is not defined in the project's layer
            /// settings. These static readonly ids are resolved once, when Layer is first used.
            /// </summary>
            public static readonly int DefaultLayerId = UnityEngine.LayerMask.NameToLayer(DefaultLayerName);
            public static readonly int UILayerId = UnityEngine.LayerMask.NameToLayer(UILayerName);
            public static readonly int TargetableObjectLayerId = UnityEngine.LayerMask.NameToLayer(TargetableObjectLayerName);
        }

        /// <summary>
        /// Each value must equal an Id in the sound data table, because callers pass these numbers
        /// in place of asset names.
        /// </summary>
        public class Sound
        {
            //表格Id
            public const int GotDiamond = 1;
            public const int GotCoin = 2;
            public const int MakingTimeChanged = 3;
            public const int MaterialUnlock = 4;
            public const int ButtonTap = 5;
            public const int FormOpen = 6;
            public const int SceneUnlock = 7;
            public const int LevelUp = 8;
            public const int PSCUpgrade = 9;
            public const int WorkStationUnlock = 10;
            public const int TaskCoin = 11;
        }

        /// <summary>
        /// Priorities attached to asset load requests by category. Config, data table and
        /// dictionary assets share 100, so they rank equally with one another, while scenes get 0.
        /// </summary>
        public static class AssetPriority
        {
            public const int ConfigAsset = 100;
            public const int DataTableAsset = 100;
            public const int DictionaryAsset = 100;
            public const int FontAsset = 50;
            public const int MusicAsset = 20;
            public const int SceneAsset = 0;
            public const int SoundAsset = 30;
            public const int UIFormAsset = 50;
            public const int UISoundAsset = 30;
            public const int CommonAsset = 90;
        }
        /// <summary>
        /// Entity type ids. Values 1 to 18 cover conveyor parts, background, flag, markers and
        /// status objects. The three-digit and five-digit values are ingredients, bun tops and the
        /// plate, and 30 to 34 are customer types.
        /// </summary>
        public static class EntityData
        {
            //传送带类型
            public const int HorizontalBeltTypeId = 1;
            public const int VerticalBeltTypeId = 2;
            public const int GearTypeId = 3;

            public const int HorizontalLeftTypeId = 4;
            public const int HorizontalRightTypeId = 5;
            public const int VerticalTopTypeId = 6;
            public const int VerticalBottomTypeId = 7;
            
            public const int HorizontalConveyorTypeId = 8;
            public const int VerticalConveyorTypeId = 9;

            public const int WayPathTypeId = 10;

            public const int GameBackground_1 = 12;
            public const int FlagId = 13;
            public const int BurgerPointId = 14;
            public const int Burger_Status = 15;
            
            public const int Crazy_Status = 16;
            public const int CurrentTarget = 17;
            
            public const int UpgradeCont = 18;
            
            /// <summary>
            /// 汉堡底部
            /// </summary>
            public const int HamburgBottom = 100;
            
            /// <summary>
            /// 牛肉饼
            /// </summary>
            public const int Beef = 10301;
            /// <summary>
            /// 洋葱
            /// </summary>
            public const int Onion =  20302;
            /// <summary>
            /// 西红柿
            /// </summary>
            public const int Tomato = 20301;
            /// <summary>
            /// 鸡蛋
            /// </summary>
            public const int Egg = 10101;
            /// <summary>
            /// 芝士
            /// </summary>
            public const int Cheese =20101;
            /// <summary>
            /// 培根
            /// </summary>
            public const int Bacon = 10201;
            public const int CheeseA =20102;
            public const int Cucumber = 20202;
            /// <summary>
            /// 生菜
            /// </summary>
            public const int Lettuce = 20201;
            public const int Mushroom = 20203;

            /// <summary>
            /// 汉堡顶部
            /// </summary>
            public const int HamburgTop = 101;
            
            /// <summary>
            /// 盘子
            /// </summary>
            public const int Plate = 102;

            public const int CrackHamburgTop = 201;
            public const int ButterHamburgTop = 301;
            public const int WheatHamburgTop = 401;
            public const int CuiPiHamburgTop = 501;
            public const int AdvHamburgTop1 = 90001;
            public const int AdvHamburgTop2 = 90011;
            public const int AdvHamburgTop3= 90021;
            public const int AdvHamburgTop4 =90031;
            public const int AdvHamburgTop5 =90041;
            public const int AdvHamburgTop6 =90051;
            public const int AdvHamburgTop7 = 90061;
            public const int AdvHamburgTop8 =90071;
            public const int PuddingHamburgTop = 601;
            public const int FarmerTop =701;
            public const int BunTop = 801;

            public const int Sausage = 10202;
            public const int Ham = 10302;
            
            public const int ShortCustomer = 30;
            public const int TallCustomer = 34;

            /// <summary>
            /// The VIP customer ids 31 to 33 sit between the short customer id 30 and the tall
            /// customer id 34.
            /// </summary>
            public const int VipCustomer1 = 31;
            public const int VipCustomer2 = 32;
            public const int VipCustomer3 = 33;
        }

        /// <summary>
        /// Keys for values handed from one procedure to the next. Writer and reader must use the
        /// same string.
        /// </summary>
        public static class ProcedureData
        {
            //SystemManager,MainScene传递下一个场景Id
            public const string NextSceneId = "NextSceneId";
            
            /// <summary>
            /// 正常模式挑战模式
            /// </summary>
            public const string GameMode = "GameMode";
        }

        public static class ProductId
        {
            /// <summary>
            /// Purchase product id strings, compared as exact text, so any change in spelling makes
            /// the id a different product.
            /// </summary>
            public const string NPGiftPId = "burger.tapper.freshgift.1";
            public const string NPGiftDiamondPId = "burger.tapper.freshgift.2";
            public const string NoAdPid = "burger.tapper.freshgift.3";
            public const string Diamond1PId = "burger.tapper.diamond.1";
            public const string Diamond2PId = "burger.tapper.diamond.2";
            public const string Diamond3PId = "burger.tapper.diamond.3";
            public const string Diamond4PId = "burger.tapper.diamond.4";
            public const string LobbyPId = "burger.tapper.manager.1";
            public const string DutyPId = "burger.tapper.manager.2";
            
        }
        
        /// <summary>
        /// Keys for stored settings. SoundGroupMuted and SoundGroupVolume hold a {0} placeholder:
        /// formatting SoundGroupMuted with Music gives Setting.MusicMuted, which is the same text
        /// as MusicMuted.
        /// </summary>
        public static class Setting
        {
            public const string Language = "Setting.Language";
            public const string QualityLevel = "Setting.QualityLevel";
            public const string SoundGroupMuted = "Setting.{0}Muted";
            public const string SoundGroupVolume = "Setting.{0}Volume";
            public const string MusicMuted = "Setting.MusicMuted";
            public const string MusicVolume = "Setting.MusicVolume";
            public const string SoundMuted = "Setting.SoundMuted";
            public const string SoundVolume = "Setting.SoundVolume";
            public const string UISoundMuted = "Setting.UISoundMuted";
            public const string UISoundVolume = "Setting.UISoundVolume";
        }

        /// <summary>
        /// Design resolution in pixels, plus conveyor part sizes in world units. At 100 px per unit
        /// the 1080 by 1920 frame spans 10.8 by 19.2 units, and one 2.0-unit conveyor cell spans
        /// 200 design pixels.
        /// </summary>
        public static class Size
        {
            public const float DesignWidth = 1080.0f;
            public const float DesignHeight = 1920.0f;
            public const float PxPerUnit = 100f;
            //一格转送带
            public const float CellWidth = 2.0f;
            //横向传送带
            public const float HorizontalConveyorHeight = 2.0f;
            //横向送带
            public const float HorizontalBeltHeight = 1.24f;
            //起点
            public const float HorizontalLeftWidth = 0.15f;
            public const float HorizontalLeftHeight = 1.42f;

            //终点
            public const float HorizontalRightWidth = 0.15f;
            public const float HorizontalRightHeight = 1.42f;
            //齿轮
            public const float GearWidth = 0.3f;
            public const float GearHeight = 0.3f;
            //竖向传送带
            public const float VerticalConveyorWidth = 1.64f;
            //竖向送带
            public const float VerticalBeltWidth = 1.64f;
            //竖向送带顶部
            public const float VerticalTopWidth = 1.64f;
            public const float VerticalTopHeight = 0.08f;
            //竖向送带底部
            public const float VerticalBottomWidth = 1.64f;
            public const float VerticalBottomHeight = 0.26f;
        }
    }
}
