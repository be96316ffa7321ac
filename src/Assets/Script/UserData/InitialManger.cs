using System.Collections.Generic;
using UnityEngine;
using static GameData;

/// <summary>
/// Fills the fields of the player's data that the server does not send ([NonSerialized] ones)
/// from the data tables: a worker's stats and skills, a placement's shelf.
/// </summary>
public class InitialManger {

    static InitialManger instance = null;
    public static InitialManger Instance {
        get {
            if (instance == null) {
                instance = new InitialManger();
            }
            return instance;
        }
    }

    // Worker: table values, stats at its level, skills its promotion has opened
    public void WorkerDataInit(OwnWorkerData data) {
        FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById(data.worker_id);

        data.worker_name = LanguageManager.GetName(data.worker_id);
        data.worker_rate = workerData.worker_rate;
        data.worker_salary = workerData.worker_salary;     // salary id (DataManager.GetWorkerLevelSalary)
        data.zodiac = workerData.zodiac;
        data.zodiac_type = workerData.zodiac_type;

        int grow = data.worker_level - 1;
        data.worker_sp = Mathf.FloorToInt(workerData.initial_spd + workerData.grow_spd * grow);
        data.worker_int = Mathf.FloorToInt(workerData.initial_int + workerData.grow_int * grow);
        data.worker_fri = Mathf.FloorToInt(workerData.initial_fri + workerData.grow_fri * grow);

        data.worker_skill = new List<int>();
        foreach (FileData.WorkerPromotionData promotion in workerData.arrayData) {
            if (promotion.promotion_level <= data.promotion) {
                data.worker_skill.Add(promotion.worker_skill);
            }
        }
    }

    // Every placement of the store, on the floors and in the stockpile
    public PlayerPlacement PlayerPlacementDataInit(PlayerPlacement data) {
        foreach (FloorData floor in data.floor) {
            foreach (Placement placement in floor.placement) {
                PlacementInit(placement);
            }
        }
        foreach (Placement placement in data.stockpile) {
            PlacementInit(placement);
        }
        return data;
    }

    // Placement: its shelf and shelf type; a wall's length (grids) and the shift to its middle (world units)
    public void PlacementInit(Placement data) {
        data.shelfData = DataManager.Instance.GetShelfDataById(data.shelf_id);

        data.shelfTypeData = null;
        foreach (FileData.ShelfTypeData typeData in DataManager.Instance.GetShelfTypeData()) {
            if (typeData.shelf_type == data.shelfData.shelf_type) {
                data.shelfTypeData = typeData;
                break;
            }
        }

        data.wallSize = Mathf.Max(data.shelfData.shelf_width, data.shelfData.shelf_height);
        data.offset = data.wallSize * ConfigManager.GetData("store_grid_width").AsFloat / 2f;
    }
}
