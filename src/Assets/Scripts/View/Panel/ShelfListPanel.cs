/*
 * Lists every placed shelf across all floors as ShelfListItem rows, with a row of type toggles for
 * filtering. Placements are gathered from each floor and sorted by SortingScore, so those whose
 * next-level materials are all owned come first and lower levels lead within each group. Each row
 * is given the floor number found by searching the floors. InitShelfListPanel builds the full list
 * and the toggles when the UI action fires. Turning a toggle on rebuilds the list for that type
 * or, for ALL_SHELF_TAG, for every placement whose type code is "shelf".
 */
using UnityEngine;
using UnityEngine.UI;
using static FileData;
using static GameData;
using DStore;
using System.Collections.Generic;

public class ShelfListPanel : MonoBehaviour
{
    [Header("Panel")]
    public Transform shelfListContent;
    public Transform typeToggleContent;
    public ScrollRect shelfScrollRect;

    /// <summary>
    /// Type value given to the all-types toggle; SetShelfListPanel tests for it before comparing
    /// shelf_type.
    /// </summary>
    private const int ALL_SHELF_TAG = 100000;

    [Header("Animation")]
    public UIAction uiAction;
    public Animator generalUIAnimator;

    void Awake()
    {
        // Each time the action fires, the list is rebuilt from current data before the animation
        // is triggered.
        uiAction.SetAction(() =>
        {
            InitShelfListPanel();
            generalUIAnimator.SetTrigger("OnTrigger");
        }, null);
    }


    public void InitShelfListPanel()
    {
        Utils.DestoryAllChildren(shelfListContent);
        List<FloorData> floorList = UserManager.Instance.PlacementData.floor;

        List<Placement> placementList = new List<Placement>();
        for (int i = 0; i < floorList.Count; i++)
        {
            placementList.AddRange(floorList[i].placement);
        }
        // Ascending score: ready shelves score 10000 plus their level, others 20000 plus their
        // level. Example: a ready level 3 shelf (10003) sorts before an unready level 1 shelf
        // (20001).
        placementList.Sort((a, b) =>
        {
            int av = SortingScore(a);
            int bv = SortingScore(b);

            return av - bv;
        });

        for (int i = 0; i < placementList.Count; i++)
        {
            // Only placements whose type code is "shelf" get rows; all others are skipped.
            if (placementList[i].shelfTypeData.shelf_type_code == "shelf")
            {
                GameObject newItem = Instantiate(AssetManager.Instance.GetPrefab("ShelfListItem"), shelfListContent, false);
                newItem.name = "ShelfListItem";

                // The floor is found by searching every floor's list; if no floor contains the
                // placement, 0 is used, and if several do, the last match wins.
                int floor = 0;
                foreach (FloorData floorData in floorList)
                {
                    if (floorData.placement.Contains(placementList[i]))
                    {
                        floor = floorData.floor_number;
                    }
                }

                newItem.GetComponent<ShelfListItem>().InitShelfListItem(floor, placementList[i]);
            }
        }

        Utils.DestoryAllChildren(typeToggleContent);
        ShelfTypeData[] shelfTypeData = DataManager.Instance.GetShelfTypeData();
        // The all toggle is created with isOn true; its listener is attached before isOn is set,
        // so the change can invoke SetShelfListPanel for the all type.
        InitShelfTypeToggle(ALL_SHELF_TAG, LanguageManager.GetText("shelfui_info_all"), true);
        foreach (ShelfTypeData type in shelfTypeData)
        {
            if (type.shelf_type_code == "shelf")
                InitShelfTypeToggle(type.shelf_type, LanguageManager.GetName(type.shelf_type));
        }

        // In ScrollRect, a vertical normalized position of 1 is the top.
        shelfScrollRect.verticalNormalizedPosition = 1;
    }

    private void InitShelfTypeToggle(int type, string name, bool isAll = false)
    {
        GameObject _shelfTypeToggle = Instantiate(AssetManager.Instance.GetPrefab("TypeToggle"), typeToggleContent, false);
        _shelfTypeToggle.transform.Find("TypeText").GetComponent<Text>().text = name;
        _shelfTypeToggle.transform.Find("HintImage").gameObject.SetActive(false);
        // The lambda captures type and this toggle, so each toggle rebuilds the list for its own
        // type.
        _shelfTypeToggle.GetComponent<Toggle>().onValueChanged.AddListener(a =>
        {
            SetShelfListPanel(type, _shelfTypeToggle.GetComponent<Toggle>());
        });
        // The shared ToggleGroup keeps only one type toggle on at a time.
        _shelfTypeToggle.GetComponent<Toggle>().group = typeToggleContent.GetComponent<ToggleGroup>();
        _shelfTypeToggle.GetComponent<Toggle>().isOn = isAll;
    }

    private void SetShelfListPanel(int type, Toggle toggle)
    {
        // onValueChanged fires both for the toggle turning off and for the one turning on; only
        // the one turning on rebuilds.
        if (toggle.isOn)
        {
            AudioSourceManager.Instance.PlaySoundClick();
            shelfScrollRect.verticalNormalizedPosition = 1;
            Utils.DestoryAllChildren(shelfListContent);

            List<FloorData> floorList = UserManager.Instance.PlacementData.floor;

            List<Placement> placementList = new List<Placement>();
            for (int i = 0; i < floorList.Count; i++)
            {
                placementList.AddRange(floorList[i].placement);
            }
            placementList.Sort((a, b) =>
            {
                int av = SortingScore(a);
                int bv = SortingScore(b);

                return av - bv;
            });

            for (int i = 0; i < placementList.Count; i++)
            {
                // The all branch uses the same "shelf" type-code filter as InitShelfListPanel; the
                // other branch matches on shelf_type alone.
                if (type == ALL_SHELF_TAG)
                {
                    if (placementList[i].shelfTypeData.shelf_type_code == "shelf")
                    {
                        GameObject newItem = Instantiate(AssetManager.Instance.GetPrefab("ShelfListItem"), shelfListContent, false);
                        newItem.name = "ShelfListItem";

                        int floor = 0;
                        foreach (FloorData floorData in floorList)
                        {
                            if (floorData.placement.Contains(placementList[i]))
                            {
                                floor = floorData.floor_number;
                            }
                        }

                        newItem.GetComponent<ShelfListItem>().InitShelfListItem(floor, placementList[i]);

                    }
                }
                else if (placementList[i].shelfTypeData.shelf_type == type)
                {
                    int floor = 0;
                    foreach (FloorData floorData in floorList)
                    {
                        if (floorData.placement.Contains(placementList[i]))
                        {
                            floor = floorData.floor_number;
                        }
                    }

                    GameObject newItem = Instantiate(AssetManager.Instance.GetPrefab("ShelfListItem"), shelfListContent, false);
                    newItem.name = "ShelfListItem";
                    newItem.GetComponent<ShelfListItem>().InitShelfListItem(floor, placementList[i]);

                }
            }
        }
    }

    /// <summary>
    /// Lower scores sort earlier. The score starts at 20000 plus the current level and drops by
    /// 10000 when every material for the next level is owned; an empty requirement list counts as
    /// ready. Coins and the level cap play no part.
    /// </summary>
    private int SortingScore(Placement placement)
    {
        int score = 20000;

        score += placement.shelf_level;

        bool enoughNeed = true;
        List<ShelfNeedData> shelfNeedData = placement.shelfData.GetNeedData(placement.shelf_level + 1);
        for (int i = 0; i < shelfNeedData.Count; i++)
        {
            int count = UserManager.Instance.GetOwnQuantity(shelfNeedData[i].shelf_item);
            if (count < shelfNeedData[i].shelf_count)
            {
                enoughNeed = false;
            }
        }

        if (enoughNeed)
        {
            score -= 10000;
        }

        return score;
    }
}
