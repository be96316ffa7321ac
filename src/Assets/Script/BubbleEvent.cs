using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// The bubble over a customer or a worker ("Bubble" prefab on the store's bubble canvas; its owner moves it).
// It shows one thing at a time: a chat line, the good a customer wants, a heart, anger, a "no",
// how the visit felt (good or bad), or the countdown of a worker's job.
public class BubbleEvent : MonoBehaviour
{
    public GameObject chatBubble;
    public Text chatText;
    public GameObject needBubble;
    public Image needImage;
    public GameObject heartBubble;
    public GameObject angryBubble;
    public GameObject notBubble;
    public GameObject buyNeedGood, buyNeedBad, satisfactionGood, satisfactionBad, patientGood, patientBad;
    public GameObject countDownBubble;
    public Image countDownImage;

    private Coroutine countDown;

    public void ClearBubble()
    {
        if (countDown != null)
        {
            StopCoroutine(countDown);
            countDown = null;
        }
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    private void Show(GameObject bubble)
    {
        ClearBubble();
        bubble.SetActive(true);
    }

    public void PopChatBubble(string talkId)
    {
        if (string.IsNullOrEmpty(talkId))
            return;
        chatText.text = LanguageManager.GetText(talkId);
        Show(chatBubble);
    }

    public void PopNeedBubble(int good)
    {
        needImage.sprite = AssetManager.Instance.GetImage(good);
        Show(needBubble);
    }

    public void PopHeartBubble()
    {
        Show(heartBubble);
    }

    public void PopAngryBubble()
    {
        Show(angryBubble);
    }

    public void PopNotBubble()
    {
        Show(notBubble);
    }

    public void PopBuyNeedBubble(bool good)
    {
        Show(good ? buyNeedGood : buyNeedBad);
    }

    public void PopSatisfactionBubble(bool good)
    {
        Show(good ? satisfactionGood : satisfactionBad);
    }

    public void PopPatientBubble(bool good)
    {
        Show(good ? patientGood : patientBad);
    }

    // The job's time running out: the ring empties over sec seconds, then the bubble closes
    public void StartActionCountDown(float sec)
    {
        Show(countDownBubble);
        countDown = StartCoroutine(CountDown(sec));
    }

    private IEnumerator CountDown(float sec)
    {
        for (float t = 0f; t < sec; t += Time.deltaTime)
        {
            countDownImage.fillAmount = 1f - t / sec;
            yield return null;
        }
        countDown = null;
        countDownBubble.SetActive(false);
    }
}
