/*
 * Holds game-wide constants and a few static fields that every scene shares. These are integer
 * message ids, scene and object names, item rareness, boost, quest, achievement and helper keys, a
 * timer and box counts, unboxing state numbers, the latest finger raycast hit and the finger input
 * delegates. Nothing here runs on its own: other code reads the constants and reads or writes the
 * static fields. Subscribers on the UniRx MessageBroker match the message ids against
 * MessageBase.id, as ServiceUnityAds does with MSG_START_AD, so publishers and listeners are
 * linked only by equal numbers. Static fields start out null or zero and keep their last value
 * across scene loads.
 */
using UnityEngine;

/// <summary>
/// General data class about Game Rules
/// </summary>
public class ServiceShareData
{
    /// <summary>
    /// Null until some code assigns it. Because it is static it outlives the scene that set it, so
    /// code in a later scene may read a value left over from an earlier one.
    /// </summary>
    public static RoomState roomState;
    /// <summary>
    /// Static reference to a camera component. Once its scene unloads, the component is destroyed
    /// and Unity's overloaded == makes the field compare equal to null, even though the field
    /// itself was never cleared, so readers should test it before use.
    /// </summary>
    public static CameraBehaviour Camera;
#region MSG_TYPES
    /// <summary>
    /// Ids are compared by value only, so a new id must not reuse any number that subscribers on
    /// the same stream already filter on. The ids fall into loose ranges: 1001 upward for general
    /// and room messages, 2001 for unboxing and quests, 3001 for slots, 4001 for bubble-up, 5043
    /// upward for store, gold box and house buying, 6000 for map, and 9000 for scene change.
    /// Nothing enforces these ranges, and 1050 is not used anywhere in this list.
    /// </summary>
    public const int MSG_POST_LOAD = 1001;
    public const int MSG_CLICK_AREA = 1002;
    public const int MSG_ROOM_STORAGE = 1003;
    public const int MSG_ROOM_STORE = 1004;
    public const int MSG_ROOM_MAIN = 1005;
    public const int MSG_STORAGE_OPEN = 1006;
    public const int MSG_STORAGE_ITEMS = 1007;
    public const int MSG_STORE_BUY = 1008;
    public const int MSG_STORE_SELL = 1009;
    public const int MSG_STORE_COLLECTIONS = 1010;
    public const int MSG_CHOSE_COLLECTION_PAGE = 1011;
    public const int MSG_BUY_COLLECTION_CONFIRMED = 1012;
    public const int MSG_SELL_ITEM_CHOSEN = 1013;
    public const int MSG_SELL_ITEM_CONFIRMED = 1014;
    public const int MSG_STORAGE_COLLECTION_CLICKED = 1015;
    public const int MSG_ROOM_MODEL_VALUES_CHANGED = 1016;
    public const int MSG_COLLECTION_CLAIMED = 1017;
    public const int MSG_UPDATE_REWARDS = 1018;
    public const int MSG_PLAYER_COMMAND_GO = 1019;
    public const int MSG_ROOM_DIALOGUE = 1020;
    public const int MSG_ROOM_DOG = 1021;
    public const int MSG_ROOM_HIDE_ADDITIONAL = 1022;
    public const int MSG_ROOM_CAMERA_MOVE = 1023;
    public const int MSG_QUESTS_COMPLETED = 1024;
    public const int MSG_ROOM_ACHIEVEMNET = 1025;
    public const int MSG_ROOM_CUSTOMIZATION = 1026;
    public const int MSG_CALL = 1027;
    public const int MSG_FRIENDS = 1028;
    public const int MSG_AUCTION = 1029;
    public const int MSG_SETTINGS = 1030;
    public const int MSG_CHARACTER_CUSTOMIZATION = 1031;
    public const int MSG_ROOM_TV_WATCHING = 1032;
    public const int MSG_UPDATE_MAIN_MODEL_VALUES = 1033;
    public const int MSG_CLOSE_WHEEL = 1034;
    public const int MSG_WHEEL_OF_FORTUNE = 1035;
    public const int MSG_TUTORIAL = 1036;
    public const int MSG_START_AD = 1037;
    public const int MSG_AD_WATCHED = 1038;
    public const int MSG_DRONE_POWER_BOOST = 1039;
    public const int MSG_AD_READY = 1040;
    public const int MSG_MY_ITEM_PREVIEW = 1041;
    public const int MSG_STORE = 1042;
    public const int MSG_NEXT_REWARD_PREVIEW = 1043;
    public const int MSG_FRIENDS_PANEL_OPEN = 1044;
    public const int MSG_FRIENDS_PANEL_UPDATE = 1045;
    public const int MSG_LEVEL_UP = 1046;
    public const int MSG_LEVEL_UP_PREVIEW = 1047;
    public const int MSG_FACEBOOK_LOGGEDIN = 1048;
    public const int MSG_FRIENDS_PANEL_REVEAL_ITEM = 1049;
    public const int MSG_REWARD_UPDATE = 1051;
    public const int MSG_SOFT_CURRENCY_PREVIEW = 1052;
    public const int MSG_HARD_CURRENCY_PREVIEW = 1053;
    public const int MSG_IDLE_ITEMS_PREVIEW = 1054;
    public const int MSG_HELPER_PREVIEW = 1055;
    public const int MSG_ROOM_SWAP_SPRITE_ANCHOR = 1056;
    public const int MSG_ROOM_SITTING_INTERACT = 1057;
    public const int MSG_ROOM_OBSERVE_INTERACT = 1058;
    public const int MSG_ROOM_DRINK_INTERACT = 1059;
    public const int MSG_ROOM_WEAPONS_INTERACT = 1060;
    public const int MSG_ROOM_DANCE_INTERACT = 1061;
	
	/// <summary>
	/// This value, 1172, sits far past the other room interaction ids, so search the whole list
	/// before picking a new number to keep it from being taken twice.
	/// </summary>
	public const int MSG_ROOM_GAME_INTERACT = 1172;
	
    public const int MSG_ROOM_BUBBLE_UP_INTERACT = 1062;
    public const int MSG_ROOM_SLOTS_INTERACT = 1063;
    public const int MSG_ROOM_SET_SCALE = 1064;
    public const int MSG_ROOM_DEFAULT_POSITION_ANCHOR = 1065;
    public const int MSG_ROOM_SET_CONFRIM_REWARD = 1066;
    public const int MSG_ROOM_CLICK_REWARD = 1067;
    public const int MSG_ROOM_FLY_CURRENCY = 1068;
    public const int MSG_RECYCLE_ITEMS = 1069;
    public const int MSG_NOTIFICATION_RECYCLE = 1070;
    public const int MSG_NOTIFICATION_COLLECTION = 1071;
    public const int MSG_ROOM_ADD_POINTS_GIRL = 1072;
    public const int MSG_SET_CUSTOMIZE_ITEM = 1073;
    public const int MSG_SHOW_BAR_CUSTOMIZE = 1074;
    public const int MSG_REMOVE_CUSTOMIZE_ITEM = 1075;
    public const int MSG_REWARD_FIRST_PLASEMENT = 1076;
    public const int MSG_SHOW_ITEM = 1077;
    public const int MSG_FRIENDS_PANEL_CLOSE = 1078;
    public const int MSG_STORAGE_UPDATE = 1079;
    public const int MSG_UPGRADE = 1080;
    public const int MSG_HARDWARE_BACK = 1081;
    public const int MSG_ROOM_TRANSFORMATION_ITEM = 1082;
    public const int MSG_NOTIFICATION_STORAGE = 1083;
    public const int MSG_FACEBOOK_LOGOUT = 1084;
    public const int MSG_ROOM_UNLOCK_ITEMS = 1085;
    public const int MSG_GIRL_CLAIMED = 1086;
    public const int MSG_GIRL_NOTIFICATION = 1087;
    public const int MSG_ROOM_BREAK_UP = 1088;
    public const int MSG_PLAYER_MOVE = 1089;
    public const int MSG_ROOM_CUTSCENE = 1090;
    public const int MSG_STORAGE_CLOSE = 1091;
    public const int MSG_NOTIFICATION_ACHIEVEMENT = 1092;
    public const int MSG_NOTIFICATION_QUESTS = 1093;
    public const int MSG_QUESTS = 1094;
    public const int MSG_RECYCLE = 1095;
    public const int MSG_RECYCLE_OPEN = 1096;
    public const int MSG_RECYCLE_NOT_AVAILABLE = 1097;
    public const int MSG_READY_TO_TAP = 1098;
    public const int MSG_CUSTOMIZE_PLACED = 1099;
    public const int MSG_STORE_NOT_AVAILABLE = 1100;
    public const int MSG_RECYCLE_SPEED = 1101;
    public const int MSG_START_LONG_TAP_REWARD = 1102;
    public const int MSG_START_LONG_TAP_CHAR = 1102;
	public const int MSG_BLOCK_EVERY_BUTTON = 1103;
    public const int MSG_LEVEL_INFO = 1104;
    public const int MSG_STORAGE_CANCEL = 1105;
    public const int MSG_PLAYER_CANCEL_INTERACTION = 1106;
    public const int MSG_ROOM_DESTROY_REWARD = 1107;
    public const int MSG_ROOM_SHOW_STICKERS_LIST = 1108;
    public const int MSG_ROOM_SHOP_BAR_OPEN = 1109;
    public const int MSG_ROOM_SHOP_BAR_CLOSE = 1110;
    public const int MSG_LOCK_PLAYER_CONTROL = 1111;
    public const int MSG_OPEN_WHEEL_WINDOW = 1112;
    
    //GOLD BOX
    public const int MSG_COLLECTION_BUY     = 5044;
	/// <summary>
	/// Gold box ids skip 5047 and 5048, so those numbers are free in this list.
	/// </summary>
	public const int MSG_STORE_BUY_GOLDBOX  = 5045;
    public const int MSG_STORE_CLOSE_GOLDBOX = 5046;
    public const int MSG_GOLDBOX_ITEMS_PREVIEW = 5049;
    /// <summary>
    /// Scene change stands alone at 9000, away from every other range here.
    /// </summary>
    public const int CHANGE_SCENE           = 9000;

    //BUY NEW HOUSE
    public const int MSG_BUY_NEW_HOUSE          = 5050;
    public const int MSG_BUY_NEW_HOUSE_YES      = 5051;
    public const int MSG_BUY_NEW_HOUSE_NO       = 5052;
    public const int MSG_STORE_HARD_CURRENCY_ADDED = 5053;
    public const int MSG_STORE_ACTIVE_BUTTONS = 5054;
    //UNBOXING SPECIFIC
    public const int MSG_BOOST = 2001;
    /// <summary>
    /// Unboxing ids run 2001 to 2007 and then resume at 2013, because the quest ids below take 2009
    /// to 2012. That leaves 2008 as the only free number in the 2001 to 2015 span.
    /// </summary>
    public const int MSG_REVEAL_ITEM = 2002;
    public const int MSG_START_TAPPING = 2003;
    public const int MSG_UMODEL_READY = 2004;
    public const int MSG_EFFECT = 2005;
    public const int MSG_ACHIEVEMENT_GOTTEN = 2006;
    public const int MSG_GOTO_UNBOXING_ANIMATION = 2007;
    public const int MSG_FORCE_STOP_TAPPING = 2013;
    public const int MSG_TRACK_SWIPES = 2014;
    public const int MSG_OPENBOX_ITEMS = 2015;


    //QUEST
    public const int MSG_QUEST_DATA_UPDATED = 2009;

    //QUEST
    public const int MSG_NEW_QUESTS_ASSIGNED = 2010;
    public const int MSG_REQUEST_NEW_QUESTS = 2011;
    public const int MSG_QUEST_OPEN_CHEST = 2012;

    //SLOTS SPECIFIC
    public const int MSG_REEL_SPINNED = 3001;
    /// <summary>
    /// Slot ids run 3001 to 3007 without gaps. MSG_ACHIEVEMENT here is a separate number from
    /// MSG_ACHIEVEMENT_GOTTEN (2006) and MSG_ROOM_ACHIEVEMNET (1025), so listening for one does not
    /// catch the others.
    /// </summary>
    public const int MSG_SPIN_END = 3002;
    public const int MSG_CELL_DATA = 3003;
    public const int MSG_BTN_SPIN = 3004;
    public const int MSG_CASINO_SLOTS = 3005;
    public const int MSG_ACHIEVEMENT = 3006;
    public const int MSG_SLOTS_WON = 3007;
    //BUBBLEUP SPECIFIC
    public const int MSG_BUBBLE_DEAD = 4001;
    /// <summary>
    /// Bubble-up ids are only 4001 and 4002, so the rest of the 4000 range is free.
    /// </summary>
    public const int MSG_BUBBLE_COIN = 4002;
	
	//STORE && UNBOXING && special widget
    //AUCTION
    public const int MSG_SCROLL_TO_POSITION         = 5043;
	
    //MAP
    public const int MSG_MAP_HIGHLIGH_HOME_0 = 6000;
    public const int MSG_MAP_HIGHLIGH_HOME_1 = 6001;
    public const int MSG_MAP_HIGHLIGH_HOME_2 = 6002;
    public const int MSG_MAP_HIGHLIGH_HOME_3 = 6003;
    public const int MSG_MAP_HIGHLIGH_HOME_4 = 6004;
    public const int MSG_MAP_HIGHLIGH_CASINO = 6005;
    public const int MSG_MAP_HIGHLIGH_STORE = 6006;
    public const int MSG_MAP_HIGHLIGH_AUCTION = 6007;
    public const int MSG_MAP_HIGHLIGH_FRIENDS = 6008;
    public const int MSG_MAP_HIGHLIGH_ACHIV = 6009;
    public const int MSG_MAP_HIGHLIGH_SETTINGS = 60010;
#endregion

    #region CONSTS
    //SCENES
    public const string SCENE_ROOM = "Room";
    /// <summary>
    /// Scene names are plain strings and any lookup by them is exact, so renaming a scene asset
    /// means changing the matching string here too.
    /// </summary>
    public const string SCENE_UNBOXING = "Unboxing";
    public const string SCENE_SLOTS = "Slots";
    public const string SCENE_MAP = "Map";
    public const string SCENE_BUBBLEUP = "BubbleUp";
    public const string SCENE_USER_TRAVEL = "UserTravelTest";
    public const string SCENE_VISIT_ROOM = "VisitRoom";
    //GAME OBJECTS
    public const string SG_MODEL_MAIN = "SG_MODEL_MAIN";
    public const string SG_MODEL_UNBOXING = "SG_MODEL_UNBOXING";
    public const string SG_MODEL_BOX_SPAWNER = "SG_MODEL_BOX_SPAWNER";
    //ITEM RARENESS
    public const string RARENESS_COMMON = "common";
    public const string RARENESS_RARE = "rare";
    //BOOSTS
    public const string BOOST_RAGE = "rage";
    public const string BOOST_DYNAMITE = "dynamite";
    public const string BOOST_JACKHAMMER = "jackhammer";
    public const string BOOST_HAMMER = "hammer";
    //TIMER 14400 == 4 hours
    public const int TIME_REFRESH_BOXES = 14400;
    //BOXES AMOUNT
    public const int BOXES_AMOUNT_FIRST_HOUSE = 15;
    public const int BOXES_AMOUNT_INCREMENT_PER_HOUSE = 5;
    //DOG TYPES
    public const string DG_TYPE_LOW = "low";
    public const string DG_TYPE_MEDIUM = "medium";
    public const string DG_TYPE_HIGH = "high";
    //QUESTS
    //containers
    public const string QUEST_CONTAINER_TYPE_CARDBOARD = "containeroftypecardboard";
    public const string QUEST_CONTAINER_TYPE_WOOD = "containeroftypewood";
    public const string QUEST_CONTAINER_TYPE_METAL = "containeroftypemetal";
    public const string QUEST_CONTAINER_TYPE_STONE = "containeroftypestone";
    public const string QUEST_CONTAINER_TYPE_SILVER = "containeroftypesilver";
    //boost
    public const string QUEST_UPGRADE_BOOST = "upgradeboost";
    public const string QUEST_USE_BOOST_RAGE = "usedboostrage";
    public const string QUEST_USE_BOOST_DYNAMITE = "usedboostdynamite";
    public const string QUEST_USE_BOOST_JACKHAMMER = "usedboostjackhammer";
    public const string QUEST_USE_BOOST_HAMMER = "usedboosthammer";
    //other
    public const string QUEST_EXPERIENCE = "experience";
    public const string QUEST_BUBBLE_UP_HEGHT = "bubbleupheight";
    public const string QUEST_BUBBLE_UP_GOLD = "bubbleupgold";
    public const string QUEST_GIRLFRIEND_CONVERSATION = "girlfriendconversation";
    public const string QUEST_EARN_CURRENCY = "earncurrency";
    public const string QUEST_SLOT_SPIN = "slotspin";
    public const string QUEST_RECYCLE_ITEMS = "recycleitems";
    public const string QUEST_CUSTOMIZE = "customize";
    //ACHIEVEMENTS
    //containers
    public const string ACHIEVEMENT_CONTAINER_TYPE_CARDBOARD = "achcontaineroftypecardboard";
    public const string ACHIEVEMENT_CONTAINER_TYPE_WOOD = "achcontaineroftypewood";
    public const string ACHIEVEMENT_CONTAINER_TYPE_METAL = "achcontaineroftypemetal";
    public const string ACHIEVEMENT_CONTAINER_TYPE_STONE = "achcontaineroftypestone";
    public const string ACHIEVEMENT_CONTAINER_TYPE_GOLD = "achcontaineroftypegold";
    public const string ACHIEVEMENT_CONTAINER_TYPE_SILVER = "achcontaineroftypesilver";
    //upgrades
    public const string ACHIEVEMENT_UPGRADE_BOOST_RAGE = "achupgradeboostrage";
    public const string ACHIEVEMENT_UPGRADE_BOOST_DYNAMITE = "achupgradeboostdynamite";
    public const string ACHIEVEMENT_UPGRADE_BOOST_JACKHAMMER = "achupgradeboostjackhammer";
    public const string ACHIEVEMENT_UPGRADE_BOOST_HAMMER = "achupgradeboosthammer";
    public const string ACHIEVEMENT_UPGRADE_TAP_ACTIVE = "achupgradetapactive";
    //heqpers(upgrades)
    public const string ACHIEVEMENT_UPGRADE_HELPER_GIRL = "achupgradehelpergirl";
    public const string ACHIEVEMENT_UPGRADE_HELPER_GRANDPA = "achupgradehelpergrandpa";
    public const string ACHIEVEMENT_UPGRADE_HELPER_GARDENER = "achupgradehelpergardener";
    public const string ACHIEVEMENT_UPGRADE_HELPER_UNICORN = "achupgradehelperunicorn";
    public const string ACHIEVEMENT_UPGRADE_HELPER_ALIEN = "achupgradehelperalien";
    public const string ACHIEVEMENT_UPGRADE_HELPER_FIGHTER = "achupgradehelperfighter";
    //boost
    public const string ACHIEVEMENT_USE_BOOST_RAGE = "achuseboostrage";
    public const string ACHIEVEMENT_USE_BOOST_DYNAMITE = "achuseboostdynamite";
    public const string ACHIEVEMENT_USE_BOOST_JACKHAMMER = "achuseboostjackhammer";
    public const string ACHIEVEMENT_USE_BOOST_HAMMER = "achuseboosthammer";
    //other
    public const string ACHIEVEMENT_EXPERIENCE = "achexperience";
    public const string ACHIEVEMENT_BUBBLE_UP_HEIGHT = "achbubbleupheight";
    public const string ACHIEVEMENT_BUBBLE_UP_COINS = "achbubbleupcoins";
    public const string ACHIEVEMENT_EARN_CURRENCY = "achearncurrency";
    public const string ACHIEVEMENT_SLOT_SPIN = "achslotspin";
    public const string ACHIEVEMENT_SLOTS_EARN = "achslotsearn";
    public const string ACHIEVEMENT_TAPS_AMOUNT = "achtapsamount";
    public const string ACHIEVEMENT_DAMAGE_DONE = "achdamagedone";
    public const string ACHIEVEMENT_GIRLS_CLAIM = "achgirlsclaim";
    public const string ACHIEVEMENT_BEST_GIRL_CONVERSATION = "achbestgirlconversation";
    public const string ACHIEVEMENT_WORST_GIRL_CONVERSATION = "achworstgirlconversation";
    public const string ACHIEVEMENT_ITEMS_SENDED_TO_FRIENDS = "achitemssendedtofriends";
    public const string ACHIEVEMENT_DAYS_IN_GAME = "achdaysingame";
    public const string ACHIEVEMENT_OPEND_HELPERS = "achopendhelpers";
    public const string ACHIEVEMENT_DAYS_NOT_IN_GAME = "achdaysnotingame";
    public const string ACHIEVEMENT_CLAIMED_COLLECTIONS = "achclaimedcollections";
    public const string ACHIEVEMENT_PRESENT_FROM_DRONE = "achpresentfromdron";
    public const string ACHIEVEMENT_QUESTS_DONE = "achquestsdone";
    public const string ACHIEVEMENT_RECYCLE_ITEMS = "achrecycleitems";
    //HELPERS
    public const string HELPER_GIRL = "girl";
    public const string HELPER_GRANDPA = "grandpa";
    public const string HELPER_GARDENER = "gardener";
    public const string HELPER_UNICORN = "unicorn";
    public const string HELPER_ALIEN = "alien";
    public const string HELPER_FIGHTER = "fighter";
    //UNBOXING SPECIFIC
    public const int UNBOXING_SELECTION_STATE = 0;
    public const int UNBOXING_BOX_TAPPING_STATE = 1;    
    public const int UNBOXING_BOX_OPENING_STATE = 2;    
    public const int UNBOXING_UPGRADING_STATE = 3;
    //RAYCAST HITS
    public static string gameObjectNameUnderFinger;
    public static string gameObjectTagUnderFinger;
    public static Vector3 pointUnderFinger;
    public static GameObject gameObjectUnderFinger;
    //INPUT ACTIONS
    public static System.Action<Lean.Touch.LeanFinger> OnFinger;
    public static System.Action<Lean.Touch.LeanFinger> OnFingerDown;
    public static System.Action<Lean.Touch.LeanFinger> OnFingerTap;
    public static System.Action<Lean.Touch.LeanFinger> OnFingerUp;
    #endregion
}    
