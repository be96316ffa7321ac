/*
 * TestRequest sends a body-less GET to the game server's "test" path. EventRequest keeps the event
 * data given to its constructor, serializes it with JsonUtility only when InitRequest runs, and
 * posts it to "api/posts".
 */
using UnityEngine;

public class TestRequest : GameRequest
{

    public TestRequest()
    {

    }

    public sealed override UnityEngine.Networking.UnityWebRequest InitRequest()
    {
        string url = IPConsts.IP_GAME_SERVER + "test";
        return UnityEngine.Networking.UnityWebRequest.Get(url);
    }
}

public class EventRequest : GameRequest
{
    GameData.EventData eventData;
    public EventRequest(GameData.EventData data)
    {
        this.eventData = data;
    }
    public sealed override UnityEngine.Networking.UnityWebRequest InitRequest()
    {
        return UnityEngine.Networking.UnityWebRequest.Post(IPConsts.IP_GAME_SERVER + "api/posts", JsonUtility.ToJson(eventData));
    }
}
