using System.Collections.Generic;
using UnityEngine;

// The "StoreManager" object of the Store scene. DSceneManager hands it the store to show once the scene is
// loaded: the player's own (InitGame(UserManager)) or a friend's (InitGame(FriendData)). It lays out the floor,
// puts up the walls, fills the store HUD and lets the workers and customers in.
public class StoreManager : MonoBehaviour
{
    public StoreLayoutManager layoutManager;
    public AIManager aiManager;
    public StoreMainUI storeMainUI;
    public CameraDrag cameraDrag;
    public int floor = 1;

    private string playerId;
    private GameData.PlayerPartyData partyData;

    public void InitGame(UserManager user)
    {
        InitGame(user.playerId, user.PlacementData, user.PlayerPartyData);
    }

    public void InitGame(GameData.FriendData friend)
    {
        InitGame(friend.playerId, friend.placement, friend.party);
    }

    private void InitGame(string _playerId, GameData.PlayerPlacement placementData, GameData.PlayerPartyData _partyData)
    {
        Debug.Log("StoreManager InitGame : " + _playerId);
        playerId = _playerId;
        partyData = _partyData;

        GameData.FloorData floorData = placementData.GetPlacementByFloor(floor);
        Dictionary<int, GameData.Placement> dataList = new Dictionary<int, GameData.Placement>();
        foreach (GameData.Placement data in floorData.placement)
        {
            dataList[data.placement_id] = data;
        }

        layoutManager.InitData(placementData, floor);
        layoutManager.SetupScene(floor, dataList, floorData.open_grid);
        layoutManager.UpdateWallObject(dataList);
        layoutManager.UpdateDegree(cameraDrag.AngleY);

        storeMainUI.InitData(playerId);
        aiManager.characterSpawnOn();
    }

    // Is this store the player's own (only the owner may edit it)
    public bool IsMe()
    {
        return UserManager.Instance.IsMe(playerId);
    }

    public GameData.PlayerPartyData GetPartyData()
    {
        return IsMe() ? UserManager.Instance.PlayerPartyData : partyData;   // the own party as it is now
    }
}
