using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// The lucky roulette in the "Roulette" scene: its lattices (RouletteData, one "RouletteLattice" each), the spin's
// cost (a roulette ticket, else RouletteCostData's coins for the store level) and the start button. A spin
// (game/littlegame/roulette) turns the wheel to the lattice the server drew: a reward is shown, or a little game
// opens (the slot, a war, a worker event); while the slot or the war runs the button waits, and the game hands it
// back with UpdateButtonEvent(START) when it has ended or been quit. The day's spin reward (Roulette.HasReward,
// config roulette_daily_reward) is taken with the reward button.
public class RouletteManager : MonoBehaviour
{
    private const int EVENT_SLOT = 1;
    private const int EVENT_WAR = 2;
    private const int EVENT_DRAMA = 3;
    private const float SPIN_SECONDS = 2f;

    public enum ButtonState
    {
        START,
        WAIT
    }

    public delegate void ButtonEvent(ButtonState state);
    private static event ButtonEvent updateButtonEvent;

    public Button startButton;
    public Text costText;
    public Transform latticeContent;
    public Button rewardButton;
    public Text rewardText;

    private ButtonState buttonState;

    public static void UpdateButtonEvent(ButtonState state)
    {
        Debug.Log("RouletteManager UpdateButtonEvent : " + state);
        if (updateButtonEvent != null)
            updateButtonEvent(state);
    }

    void OnEnable()
    {
        updateButtonEvent += UpdateButton;
    }

    void OnDisable()
    {
        updateButtonEvent -= UpdateButton;
    }

    void Start()
    {
        foreach (FileData.RouletteData lattice in DataManager.Instance.GetRouletteData())
        {
            GameObject item = Instantiate(AssetManager.Instance.GetPrefab("RouletteLattice"), latticeContent, false);
            item.name = lattice.picture;
            item.GetComponent<Image>().sprite = AssetManager.Instance.GetImage(lattice.picture);
        }
        rewardText.text = LanguageManager.GetText("roulette_reward");
        UpdateButton(ButtonState.START);
    }

    void UpdateButton(ButtonState state)
    {
        buttonState = state;
        startButton.interactable = buttonState == ButtonState.START;
        costText.text = UserManager.Instance.CanUseRouletteTicket() ? LanguageManager.GetName(617001) : GetCost().ToString();
        rewardButton.interactable = UserManager.Instance.LittleGameData.roulette.HasReward();
    }

    int GetCost()
    {
        return DataManager.Instance.GetRouletteCostByLv(UserManager.Instance.PlayerBasicData.revenue_level).CoinCost;
    }

    public void ClickStart()
    {
        if (buttonState != ButtonState.START)
            return;
        if (!UserManager.Instance.CanUseRouletteTicket() && !UserManager.Instance.CheckResourceEnoughWithError(990001, GetCost()))
            return;
        UpdateButton(ButtonState.WAIT);
        GeneralGetRequest request = new GeneralGetRequest("game/littlegame/roulette");
        request.SetCompleteAction(() => StartCoroutine(Spin()));
        request.SetErrorAction(code => UpdateButton(ButtonState.START));
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }

    IEnumerator Spin()
    {
        AudioSourceManager.Instance.PlaySoundRouletteStart();
        AudioSourceManager.Instance.PlaySoundRouletteRotate();
        yield return new WaitForSeconds(SPIN_SECONDS);
        AudioSourceManager.Instance.PlaySoundRouletteStop();

        switch (UserManager.Instance.LittleGameData.roulette.last_event)
        {
            case EVENT_SLOT:
                UIManager.Instance.ShowPanel(GlobalConsts.NAME_PANEL_SLOT);
                break;
            case EVENT_WAR:
                UIManager.Instance.ShowPanel("WarPanel");
                break;
            case EVENT_DRAMA:
                UIManager.Instance.ShowPanel("WorkerEventPanel", true, false);
                UpdateButton(ButtonState.START);
                break;
            default:
                UIManager.Instance.ShowGetItem();
                UpdateButton(ButtonState.START);
                break;
        }
    }

    public void ClickReward()
    {
        GeneralGetRequest request = new GeneralGetRequest("game/littlegame/rouletteReward");
        request.SetCompleteAction(() =>
        {
            UIManager.Instance.ShowGetItem();
            UpdateButton(buttonState);
        });
        DNetworkManager.Instance.PushRequest(request).StartSend();
    }
}
