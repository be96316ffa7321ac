// Where GotoManager.Goto(int) jumps to: the goto_type of a quest type (FileData.QuestTypeFileData)
// and the id of a FileData.GoToTypeData row. 0 is no jump.
public enum GotoTypeInfo
{
    PRODUCT_PLACEMENT = 1,  // place goods (store edit mode)
    SHELF_MGT = 2,          // shelf catalogue
    WORKER_MGT = 3,         // worker list
    BUY_BUF = 4,            // buy buffs
    SHELF_UPGRADE = 5,      // shelf upgrade list
    ROULETTE = 6,           // lucky roulette
    RARE = 7,               // decoration gacha
    SHOP = 8,               // shop
    STREET_FATE = 9,        // fate street
    FREE_SEND = 10,         // send free gifts
    PROFILE = 11,           // own profile
    FREIND_STORE = 12       // own friend shop
}
