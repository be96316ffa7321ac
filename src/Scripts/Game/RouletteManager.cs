using UnityEngine;
using UnityEngine.UI;

// The lucky roulette's start button in the "Roulette" scene. A spin sends the player into a mini game
// (the slot, a war); while one runs the button waits, and the game hands it back with
// UpdateButtonEvent(START) when it has ended or been quit.
public class RouletteManager : MonoBehaviour
{
    public enum ButtonState
    {
        START,
        WAIT
    }

    public delegate void ButtonEvent(ButtonState state);
    private static event ButtonEvent updateButtonEvent;

    public Button startButton;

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

    void UpdateButton(ButtonState state)
    {
        buttonState = state;
        startButton.interactable = buttonState == ButtonState.START;
    }
}
