/*
 * Base class for one HTTP call to the game server and its hooks. Subclasses build the
 * UnityWebRequest in InitRequest, and DNetworkManager runs SendRequest as a coroutine. SendRequest
 * adds the shared headers, sends the request and updates the static token, cookie and server time
 * from the response. It then reports to the manager's success or failure callback, and the
 * completion hooks run according to the error code that callback returns.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class GameRequest
{
    /// <summary>
    /// Shared by every request: sent as game-token when non-empty, and replaced whenever a reply
    /// carries a new game-token header.
    /// </summary>
    public static string token = string.Empty;
    /// <summary>
    /// Holds the last set-cookie header value and is sent back as Cookie exactly as received.
    /// </summary>
    public static string cookie = string.Empty;
    public static DateTime announceUpdate = DateTime.MinValue;
    /// <summary>
    /// Passed to UIManager.SetWaitingRequest while this request is the head of the queue.
    /// </summary>
    public bool bMask = true;
    /// <summary>
    /// When false, POST requests are sent unchunked with the jsonurl content type.
    /// </summary>
    public bool bChunkedTransfer = false;

    /// <summary>
    /// beforeCompleteAction runs before parsing and only on success, and completeAction runs after
    /// parsing, also only on success. errorAction fires from the error dialog when the code is
    /// positive, and finishAction runs after any reply with a status of 200–399.
    /// </summary>
    private UnityAction beforeCompleteAction;
    private UnityAction completeAction;
    private UnityAction<int> errorAction;
    private UnityAction finishAction;

    /// <summary>
    /// Error index from the success callback, 0 when the reply had no error; the errorAction
    /// wrapper reads it later.
    /// </summary>
    public int errorCode;

    public GameRequest()
    {
    }

    /// <summary>
    /// Every concrete request must override this; the base version throws.
    /// </summary>
    public virtual UnityWebRequest InitRequest()
    {
        throw new System.NotSupportedException("Need Override This");
    }

    public UnityAction BeforeCompleteAction
    {
        set { beforeCompleteAction = value; }
    }

    public UnityAction CompleteAction
    {
        set { completeAction = value; }
    }

    public UnityAction<int> ErrorAction
    {
        set { errorAction = value; }
    }

    public UnityAction FinishAction
    {
        set { finishAction = value; }
    }

    public void SetBeforeAction(UnityAction action)
    {
        beforeCompleteAction = action;
    }

    public void SetCompleteAction(UnityAction action)
    {
        completeAction = action;
    }

    public void SetErrorAction(UnityAction<int> action)
    {
        ErrorAction = action;
    }

    public void SetFinishAction(UnityAction action)
    {
        FinishAction = action;
    }

    /// <summary>
    /// Static, so any UnityWebRequest can get the same headers; client-date uses the
    /// server-adjusted DNetworkManager.Now.
    /// </summary>
    public static void AttachHeader(UnityWebRequest www)
    {
        if (token.Length > 0)
        {
            www.SetRequestHeader("game-token", token);
        }
        if (!string.IsNullOrEmpty(cookie))
        {
            www.SetRequestHeader("Cookie", cookie);
        }
        www.SetRequestHeader("client-date", DStore.Date.DateTimeToJsString(DNetworkManager.Now));
        www.SetRequestHeader("resource", AssetManager.ResourceVersion.ToString());
        www.SetRequestHeader("version", (DataManager.GetPackageVersion()));
        www.SetRequestHeader("platform", "android");
    }

    /// <summary>
    /// A reply counts as a failure on a network error or a status outside 200–399, e.g. 404 or 0; a
    /// 302 takes the success path. Response headers are read only on success.
    /// </summary>
    public IEnumerator SendRequest(Func<string, UnityAction, UnityAction, int> successCallback, Action<long> failCallback)
    {
        using (UnityWebRequest www = InitRequest())
        {
            Debug.Log("Send Request : " + www.url);
            // Replaces the content type set by the Post helper unless bChunkedTransfer is true.
            if (www.method == UnityWebRequest.kHttpVerbPOST && !bChunkedTransfer)
            {
                www.chunkedTransfer = false;
                www.SetRequestHeader("content-type", "application/jsonurl");
            }
            if (AccountManager.Instance != null)
            {
                string acc_id = AccountManager.Instance.id;
                if (!string.IsNullOrEmpty(acc_id))
                {
                    www.SetRequestHeader("id", acc_id);
                }
            }
            AttachHeader(www);

            yield return www.SendWebRequest();

            Debug.Log("responseCode : " + www.responseCode);

            if (www.isNetworkError || www.responseCode < 200 || www.responseCode >= 400)
            {
                try
                {
                    failCallback(www.responseCode);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex);
                }
            }
            else
            {
                string str = www.GetResponseHeader("announce-date");
                if (!string.IsNullOrEmpty(str))
                {
                    DateTime newDate = DStore.Date.ParseDateTime(str);
                    Debug.Log("announceDate : " + newDate);

                    // The announce date is passed to CheckNew only when InfoManager has an
                    // announceNotice.
                    if (InfoManager.Instance.announceNotice != null)
                    {
                        InfoManager.Instance.announceNotice.CheckNew(newDate);
                    }
                }
                str = www.GetResponseHeader("server-time");
                if (!string.IsNullOrEmpty(str))
                {
                    DateTime newDate = DStore.Date.ParseDateTime(str);
                    // Resets the server clock, so Now counts forward from this reply's time.
                    DNetworkManager.UpdateServerTime(newDate);
                }
                string tokenStr = www.GetResponseHeader("game-token");
                if (!string.IsNullOrEmpty(tokenStr))
                {
                    token = tokenStr;
                }
                string sessionStr = www.GetResponseHeader("set-cookie");
                if (!string.IsNullOrEmpty(sessionStr))
                {
                    cookie = sessionStr;
                }
                try
                {
                    // The wrapper reads errorCode when the dialog button fires, which happens
                    // after this assignment, so it sees this reply's code.
                    errorCode = successCallback(www.downloadHandler.text, () =>
                        {
                            if (errorAction != null && errorCode > 0)
                                errorAction(errorCode);
                        },
                        beforeCompleteAction);
                    // completeAction runs only for error-free replies; finishAction runs for every
                    // reply that reached the success callback, with or without an error.
                    if (completeAction != null && errorCode == 0)
                        completeAction();
                    if (finishAction != null)
                        finishAction();
                }
                catch (Exception ex)
                {
                    // Hook exceptions are only logged; the manager has already removed this
                    // request, so the queue moves on.
                    Debug.LogError(ex);
                }
            }
        }
    }
}
