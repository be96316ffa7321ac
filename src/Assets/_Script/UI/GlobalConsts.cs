/*
 * Gathers shared values in one static class: bounds for where things may appear, keys for saved
 * settings and data, resource folder prefixes, scene tags and object names, and the two tutorial
 * action codes. Nothing here computes anything; other code reads these members directly. The const
 * members are fixed at compile time, while the static ones start with the shown values but any
 * caller can reassign them at run time.
 */
using UnityEngine;

public static class GlobalConsts
{
    /// <summary>
    /// The appearance area is horizontally symmetric at plus and minus 3.6 but vertically offset,
    /// with the top at 4.0 and the bottom at -3.4, so it is 7.2 wide and 7.4 tall.
    /// </summary>
    public static float APPEARANCE_TOP_LIMIT = 4.0f;
    public static float APPEARANCE_BUTTOM_LIMIT = -3.4f;
    public static float APPEARANCE_LEFT_LIMIT = -3.6f;
    public static float APPEARANCE_RIGHT_LIMIT = 3.6f;


    //save data
    public const string SAVE_ACCOUNT = "Account";
    public const string SAVE_ACCOUNT_DISPLAY = "AccountDisplay";
    public const string SAVE_PASSWORD = "Password";
    public const string SAVE_LANGUAGE = "LanguageKind";
    public const string SAVE_CHAT = "Chat_";
    public const string SAVE_CHAT_PAGE = "Chat_Page_";
    /// <summary>
    /// These keys are static fields, not const, so unlike those above they are set when the class
    /// is first initialised, can be reassigned, and cannot serve as compile-time constants such as
    /// switch case labels.
    /// </summary>
    public static string SETTING_MUSIC_SWITCH = "MusicSwitch";
    public static string SETTING_SOUND_SWITCH = "SoundSwitch";
    public static string SETTING_POWERSAVING_SWITCH = "PowerSavingSwitch";
    public static string SETTING_TEST_SWITCH = "TestSwitch";
    public static string NOTICE_NEW_CUSTOMER_NEED = "CustomerNeed";
    public static string NOTIFICATION = "Notice_";
    public static string NEW_ANNOUNCE_DATE = "AnnounceDate";
    public static string SAVE_CUSTOMER = "Customer";
    public static string NOTICE_NEW_EVENT = "Event_";
    public static string UNLOCK = "Unlock_";
    public static string SAVE_BINGO = "Bingo";
    public static string SAVE_NEW = "New_";

    //const name
    public const string NAME_SCREEN_MASK = "ScreenMask";
    public const string NAME_COMMON_BOX = "CommonBox";

    //path
    public const string PATH_UI_ROOT = "Prefabs/UI/";
    /// <summary>
    /// Each path ends in a slash, so a file name can be appended directly; the buff icon folder
    /// sits inside the icon folder.
    /// </summary>
    public const string PATH_UI_STORE = "Prefabs/Store/UI/";
    public const string PATH_TEXTURE_UI = "Textures/UI/";
    public const string PATH_TEXTURE_ICON = "Textures/Icon/";
    public const string PATH_TEXTURE_BUFF_ICON = "Textures/Icon/BuffIcon/";
    public const string PATH_TEXTURE_BUTTON = "Textures/Button/";

    //const name
    public const string TAG_STORE_UNTAGGED = "Untagged";
    /// <summary>
    /// Tag strings must match the project's defined tags character for character, since Unity
    /// compares tags exactly; Untagged above is Unity's built-in default tag.
    /// </summary>
    public const string TAG_STORE_SHELF = "shelf";
    public const string TAG_STORE_CHECKOUT_COUNTER = "checkout";
    public const string TAG_STORE_WALL = "wall";
    public const string TAG_STORE_WALL_CROSS = "wallCross";
    public const string TAG_STORE_WALL_NAV = "wallNav";
    public const string TAG_STORE_FLOOR = "floor";
    public const string TAG_STORE_OCUPY = "ocupy";
    public const string TAG_STORE_EXIT = "exit";
    public const string TAG_STORE_ENTRY = "entry";
    public const string TAG_STORE_WARESTORE = "wareStore";
    public const string NAME_STORE_MANAGER = "StoreManager";
    public const string NAME_STORE_CHECKOUT_TARGET = "CheckoutTarget";
    public const string NAME_STORE_CHECKOUT_QUEUE = "CheckoutQueue";
    public const string NAME_STORE_EMPLOYEES = "Employees";
    public const string NAME_STORE_CUSTOMERS = "Customers";
    public const string NAME_STORE_CANVAS = "StoreCanvas";
    public const string NAME_PANEL_WORKER = "WorkerPanel";
    public const string NAME_PANEL_SHELF = "ShelfPanel";
    public const string NAME_PANEL_EDIT = "EditPanel";
    public const string NAME_PANEL_WORKER_DETAIL = "WorkerDetailPanel";
    public const string NAME_PANEL_SLOT = "SlotPanel";
    public const string NAME_PANEL_MEMGAME = "MemgamePanel";
    public const string NAME_PANEL_MEMGAME_CONTENT = "MemgameContentPanel";
    public const string NAME_PANEL_BINGO = "BingoPanel";

    // 1:action is talk, 2:action is click button
    public static int TUTORIAL_ACTION_TALK = 1;
    public static int TUTORIAL_ACTION_CLICK = 2;
}
