/*
 * Runs one persistent queue that sends game requests one at a time and keeps an estimate of server
 * time. Callers build a GameRequest, add it with PushRequest and call StartSend. A single
 * coroutine then sends the head of the list, and the success or failure callback removes it before
 * the next request starts. Success replies pass through ErrorHandle for error dialogs and then
 * GameResponseParser for data. Server time is reset from response headers and advanced each fixed
 * step, so Now tracks it between replies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class DNetworkManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; later copies destroy their GameObject, so all callers share one
    /// queue.
    /// </summary>
    private static DNetworkManager instance = null;

    private List<GameRequest> listRequest;
    private GameResponseParser responseParser;

    private bool isRunning;

    private Queue<string> listWebSocketRequest;


    /// <summary>
    /// Seconds counted since the last UpdateServerTime, and Now is ServerTime plus this value. For
    /// example, a server time of 12:00:00 followed by 90 s of fixed steps reads 12:01:30.
    /// </summary>
    private static double TimePassSeconds;
    private static DateTime ServerTime;

    public static bool IsInit
    {
        get
        { return instance != null; }
    }
    public static DNetworkManager Instance { get { return instance; } }

    public static DateTime Now { get { return ServerTime.AddSeconds(TimePassSeconds); } }

    public bool IsRunning { get { return isRunning; } }

    private void Awake()
    {
        if (instance == null)
        {
            listRequest = new List<GameRequest>();
            listWebSocketRequest = new Queue<string>();
            responseParser = new GameResponseParser();
            instance = this;
            isRunning = false;
            // Until a reply carries a server-time header, Now follows the device clock.
            UpdateServerTime(System.DateTime.Now);
            Debug.Log("DNetworkManager Awake Finish");
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
    }

    public static void UpdateServerTime(DateTime date)
    {
        TimePassSeconds = 0;
        ServerTime = date;
    }

    private void FixedUpdate()
    {
        // Advances Now by each fixed step between server replies.
        TimePassSeconds += Time.fixedUnscaledDeltaTime;
    }

    /// <summary>
    /// Starts the loop only when it is idle; a call during a run does nothing, but a request pushed
    /// just before is still sent because the loop rechecks the list. InfoManager's get and unlock
    /// infos are cleared only when a new run starts.
    /// </summary>
    public void StartSend()
    {
        Debug.Log("isRunning : " + isRunning);

        if (isRunning == false)
        {
            if (InfoManager.Instance != null)
            {
                InfoManager.Instance.ClearGetInfos();
                InfoManager.Instance.ClearUnlockInfos();
            }
            else
            {
                Debug.Log("InfoManager null");
            }

            StartCoroutine(Send());
        }
    }

    private System.Collections.IEnumerator Send()
    {
        isRunning = true;
        int retry_times = 0;
        // Requests pushed during a run are picked up here; the run ends only when the list is
        // empty.
        while (listRequest.Count > 0)
        {
            GameRequest request = listRequest[0];

            bool bMask = request.bMask;
            if (UIManager.Instance != null)
            {
                UIManager.Instance.SetWaitingRequest(bMask);
            }

            // Both callbacks remove the head of listRequest, so after a normal reply or failure
            // the head has changed.
            yield return StartCoroutine(request.SendRequest((data, errorAction, beforeCompleteAction) => SuccessCallback(data, errorAction, beforeCompleteAction), (responseCode) => FailCallback(responseCode)));
            // The head is still the same request only if neither callback removed it; in that case
            // the loop waits and sends it again. The wait doubles with each retry and is capped at
            // 30 s: 2, 4, 8, 16, then 30, since 2^5 = 32. retry_times is not reset within a run.
            if (listRequest.Count > 0 && request == listRequest[0])
            {
                retry_times++;
                int waitSeconds = Mathf.Min(30, Mathf.FloorToInt(Mathf.Pow(2, retry_times)));
                Debug.Log("Wait " + waitSeconds + " sec");
                yield return new WaitForSeconds(waitSeconds);
            }
        }
        if (UIManager.Instance != null)
        {
            UIManager.Instance.SetWaitingRequest(false);
        }
        isRunning = false;
    }

    public DNetworkManager PushRequest(GameRequest request)
    {
        listRequest.Add(request);
        return this;
    }

    /// <summary>
    /// The revenue payload is computed at call time and then queued. callback runs only when the
    /// reply carries no error code, after ShowGetItem(false).
    /// </summary>
    public void CalculateRevenue(Action callback = null)
    {
        SimpleJSON.JSONObject jsonObject = new SimpleJSON.JSONObject();
        Revenue.RevenueCalculateData revenueData = RevenueManager.Instance.RevenueCalculate();
        
        jsonObject["revenue"] = revenueData.GetJson();
            
        Debug.Log("calculateRevenue data : " + jsonObject.ToString());
        
        GeneralPostRequest request = new GeneralPostRequest("login/calculateRevenue", jsonObject.ToString());
        request.SetCompleteAction(() =>
        {
            UIManager.Instance.ShowGetItem(false);
            if (callback != null)
                callback();
        });
        PushRequest(request).StartSend();
    }

    /// <summary>
    /// Feeds JSON received outside the request queue to the same parser, without passing it through
    /// ErrorHandle.
    /// </summary>
    public void ParseData(string rawData)
    {
        var N = SimpleJSON.JSON.Parse(rawData);
        responseParser.Parse(N);
    }

    #region callback

    /// <summary>
    /// Returns the error index from ErrorHandle, or 0 for success, and GameRequest keeps this as
    /// its errorCode. beforeCompleteAction runs only on success and before parsing, while the
    /// parser also runs for error replies. The head is removed even if parsing throws, so a bad
    /// reply does not stall the queue.
    /// </summary>
    public int SuccessCallback(string data, UnityEngine.Events.UnityAction errorAction, UnityEngine.Events.UnityAction beforeCompleteAction)
    {
        int responseCode = 0;
        Debug.Log("Request Success : " + listRequest.Count + "\n" + data);
        try
        {
            var N = SimpleJSON.JSON.Parse(data);
            if (N != null)
            {
                responseCode = ErrorHandle.OnError(N, errorAction);
            }
            if (responseCode == 0 && beforeCompleteAction != null)
            {
                beforeCompleteAction();
            }
            responseParser.Parse(N);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
        }
        listRequest.RemoveAt(0);
        Debug.Log("Request Success : " + listRequest.Count);

        return responseCode;
    }

    /// <summary>
    /// Shows the HTTP error dialog and drops the head, so this path does not resend the request.
    /// </summary>
    public void FailCallback(long responseCode)
    {
        Debug.LogError("responseCode : " + responseCode + " , Request Fail : " + listRequest.Count);
        ErrorHandle.OnResponseError(responseCode);
        listRequest.RemoveAt(0);
    }

    #endregion

    /// <summary>
    /// Removes a request from anywhere in the list, such as one queued but not yet sent, and logs
    /// whether it was found.
    /// </summary>
    public void RemoveRequest(GameRequest request)
    {
        bool bSuccess = listRequest.Remove(request);
        Debug.Log("RemoveRequest : " + bSuccess);
    }
}
