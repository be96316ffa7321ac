/*
 * Which line shows is chosen by calling one of the three setters. Start then begins FloatUp, which
 * moves the object up and fades it frame by frame before destroying it. A setter called after
 * Start still changes the text or icon, because FloatUp only sets position and alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// A short message that floats up from where it was made and fades out, then destroys itself:
// a resource spent (icon and -amount), experience gained, or a line of text.
public class FloatingUpMessage : MonoBehaviour
{
    public Text messageText;
    public Image resourceImage;

    [Header("Floating")]
    public float floatSeconds = 1.5f;
    public float floatDistance = 120f;

    public void SetConsume(int type, int num)
    {
        resourceImage.gameObject.SetActive(true);
        resourceImage.sprite = AssetManager.Instance.GetImage(LanguageManager.GetResourceImageName(type));
        messageText.text = "-" + num.ToString();
    }

    public void SetExperience(int num)
    {
        resourceImage.gameObject.SetActive(false);
        messageText.text = LanguageManager.GetText("floating_experience", num.ToString());
    }

    public void SetMessageText(string message)
    {
        resourceImage.gameObject.SetActive(false);
        messageText.text = message;
    }

    private void Start()
    {
        StartCoroutine(FloatUp());
    }

    IEnumerator FloatUp()
    {
        RectTransform rect = GetComponent<RectTransform>();
        Vector2 startPos = rect.anchoredPosition;
        // The current tints are copied so only their alpha changes and the colours set on the
        // prefab stay.
        Color textColor = messageText.color;
        Color imageColor = resourceImage.color;
        float time = 0f;

        while (time < floatSeconds)
        {
            // Unscaled time keeps the message moving while TimeManager has Time.timeScale at 0
            // behind a reward box.
            time += Time.unscaledDeltaTime;
            // For example, with floatSeconds 1.5 and time 0.75, rate is 0.5: the message is 60
            // units up at half alpha. If the last frame overshoots to 1.52, the clamp makes rate
            // exactly 1, so it ends 120 up at alpha 0. With floatSeconds 0 the loop never runs and
            // the message is destroyed at once.
            float rate = Mathf.Clamp01(time / floatSeconds);

            rect.anchoredPosition = startPos + new Vector2(0f, floatDistance * rate);
            textColor.a = 1f - rate;
            imageColor.a = 1f - rate;
            messageText.color = textColor;
            resourceImage.color = imageColor;

            yield return null;
        }

        Destroy(gameObject);
    }
}
