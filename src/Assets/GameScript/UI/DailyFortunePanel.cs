using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

// The "DailyFortunePanel" (StoreDetailInfoPanel.ShowDailyFortune): the player's fortune of the day, wealth, love and
// business out of config fortune_max (PlayerPersonalityData.fortune, which the server draws at the day's first login),
// and the run of logins, a "DailyRewardItem" for each day of config login_reward ([id, num] a day): the days reached are
// got, today's marked (PlayerLoginData.login_continued_days, round the list). Share takes the screen to the "SharePanel"
// as a fortune.
public class DailyFortunePanel : MonoBehaviour
{
    public Text titleText;
    public Text wealthText;
    public Text loveText;
    public Text businessText;
    public Transform rewardContent;
    public Text shareText;

    void Start()
    {
        GameData.FortuneData fortune = UserManager.Instance.PlayerPersonalityData.fortune;
        string max = ConfigManager.GetData("fortune_max").AsInt.ToString();
        titleText.text = LanguageManager.GetText("daily_fortune");
        wealthText.text = LanguageManager.GetText("daily_fortune_wealth", fortune.wealth.ToString(), max);
        loveText.text = LanguageManager.GetText("daily_fortune_love", fortune.love.ToString(), max);
        businessText.text = LanguageManager.GetText("daily_fortune_business", fortune.business.ToString(), max);
        shareText.text = LanguageManager.GetText("daily_fortune_share");

        JSONArray rewards = ConfigManager.GetData("login_reward").AsArray;
        int today = (UserManager.Instance.PlayerLoginData.login_continued_days - 1) % rewards.Count;
        for (int i = 0; i < rewards.Count; i++)
        {
            GameObject item = Instantiate(AssetManager.Instance.GetPrefab("DailyRewardItem"), rewardContent, false);
            item.GetComponent<DailyRewardItem>().InitDailyRewardItem(i, rewards[i][0].AsInt, rewards[i][1].AsInt, i <= today, i == today);
        }
    }

    public void Share()
    {
        StartCoroutine(RecordFrame());
    }

    IEnumerator RecordFrame()
    {
        yield return new WaitForEndOfFrame();
        Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenShot.Apply();
        GameObject panel = UIManager.Instance.ShowPanelOnTop("SharePanel");
        panel.GetComponent<SharePanel>().Init(screenShot, 1);
    }

    public void ClosePanel()
    {
        UIManager.Instance.DestroyPanel(gameObject.name);
    }
}
