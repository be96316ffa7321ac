/*
 * Fills one day's slot in a daily reward list with a day label, a reward image and count, a
 * claimed marker, a today marker and an optional claim animation.
 */
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class DailyRewardItem : MonoBehaviour
{
	public GameObject todayMark;
    public Image rewardBg;
    public Image rewardPic;
    public GameObject rewardGot;
	public Text dayText;
    public Text numText;
    private Color colorRewardGot = new Color(223.0f/255.0f, 214.0f/255.0f, 203.0f/255.0f);

    public void InitDailyRewardItem(int dayIndex, int id, int num, bool got, bool isToday, bool firstOpen = false)
    {
        // dayIndex is zero-based, so index 0 shows day 1.
        int day = dayIndex + 1;
        dayText.text = LanguageManager.GetText("daily_fortune_day_number", day.ToString());
        rewardPic.sprite = AssetManager.Instance.GetImage(id);
        numText.text = num.ToString();
        if (got)
        {
            // A reward claimed today keeps its current background; only claimed earlier days are
            // greyed.
            if(!isToday)
            {
                rewardBg.color = colorRewardGot;
            }
            rewardGot.SetActive(true);
        }
        else
        {
            rewardBg.color = Color.white;
            rewardGot.SetActive(false);
        }
        if (isToday)
        {
            todayMark.SetActive(true);
        }
        else
        {
            todayMark.SetActive(false);
        }
        // The Get trigger fires only for today's slot when firstOpen is true, for example
        // firstOpen true and isToday true.
        if(firstOpen && isToday)
        {
            GetComponent<Animator>().SetTrigger("Get");
        }
    }
	
}
