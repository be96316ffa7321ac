/*
 * Fills the customer collection grid each time the panel opens. Old cells are destroyed, then
 * cells are added in three groups. Unlocked customers come first, in the key order of
 * PlayerCustomerData. Locked customers whose level is already reached come next, then the rest.
 * The two locked groups are each sorted by the revenue_level of their level 1 data, lowest first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CustomerCollePanel : MonoBehaviour
{
    public Transform customerContent; //interior_content

    public UIAction uiAction;
    public Animator animator;

    void Awake()
    {
        // Rebuilding on every open keeps the grid in step with customers unlocked since the last
        // visit; no second callback is given.
        uiAction.SetAction(() =>
        {
            InitCustomerCollePanel();
            animator.SetTrigger("OnTrigger");

        }, null);
    }

    public void InitCustomerCollePanel()
    {
        DStore.Utils.DestoryAllChildren(customerContent);

        List<int> tempList = new List<int>();
        GameObject customerColleItem;

        // 已經解鎖的心靈客人都要放在最前面0
        if (UserManager.Instance.PlayerCustomerData.Count > 0)
        {
            // Cells appear in the order they are instantiated, which is how unlocked customers end
            // up first.
            foreach (int player_customerId in UserManager.Instance.PlayerCustomerData.Keys)
            {
                customerColleItem = Instantiate(AssetManager.Instance.GetPrefab("CustomerCollectionItem"), customerContent, false);
                customerColleItem.name = "CustomerCollectionItem_" + player_customerId;
                customerColleItem.GetComponent<CustomerColleItem>().customerId = player_customerId;
                customerColleItem.GetComponent<CustomerColleItem>().InitCustomerColleItem(CustomerColleItem.CustomerColleType.UNLOCK);
            }
        }

        // 已達成解鎖條件的客人放第二個，條件的客人放第二個1
        tempList = UserManager.Instance.GetCustomerlockButReachLv();
        // Subtracting the two levels gives the comparison: levels 3 and 7 return -4, so the level
        // 3 customer comes first. List.Sort is not stable, so customers with equal levels may come
        // in any order.
        tempList.Sort((int a, int b) =>
        {
            return DataManager.Instance.GetCustomerDataById(a).GetLevelDataByLv(1).revenue_level - DataManager.Instance.GetCustomerDataById(b).GetLevelDataByLv(1).revenue_level;
        });

        if (tempList.Count > 0)
        {
            for (int i = 0; i < tempList.Count; i++)
            {
                customerColleItem = Instantiate(AssetManager.Instance.GetPrefab("CustomerCollectionItem"), customerContent, false);
                customerColleItem.name = "CustomerCollectionItem_" + tempList[i];
                customerColleItem.GetComponent<CustomerColleItem>().customerId = tempList[i];
                customerColleItem.GetComponent<CustomerColleItem>().InitCustomerColleItem(CustomerColleItem.CustomerColleType.LOCK_REACH_LV);
            }
        }

        // 未解鎖且未到達解鎖等級，最後2
        tempList = UserManager.Instance.GetCustomerlockAndNotReachLv();
        // Same ascending order by level for the customers not yet reachable.
        tempList.Sort((int a, int b) =>
        {
            return DataManager.Instance.GetCustomerDataById(a).GetLevelDataByLv(1).revenue_level - DataManager.Instance.GetCustomerDataById(b).GetLevelDataByLv(1).revenue_level;
        });

        if (tempList.Count > 0)
        {
            for (int i = 0; i < tempList.Count; i++)
            {
                customerColleItem = Instantiate(AssetManager.Instance.GetPrefab("CustomerCollectionItem"), customerContent, false);
                customerColleItem.name = "CustomerCollectionItem_" + tempList[i];
                customerColleItem.GetComponent<CustomerColleItem>().customerId = tempList[i];
                customerColleItem.GetComponent<CustomerColleItem>().InitCustomerColleItem(CustomerColleItem.CustomerColleType.LOCK_NOT_REACH_LV);
            }
        }
    }
}
