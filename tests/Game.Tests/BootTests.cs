using UnityEngine.UI;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void RefusingTheTermsKeepsContinueDisabled()
    {
        var logo = Find<LogoScript>();
        Run("LogoScript.agreeCheck false", "LogoScript.AgreeChanged");
        Assert.False(logo.continueBtn.interactable);
        Run("LogoScript.agreeCheck true", "LogoScript.AgreeChanged");
        Assert.True(logo.continueBtn.interactable);
    }

    [Fact]
    public void RegisterAsGuestReachesTheStore()
    {
        EnterStoreAsGuest();
        Assert.Single(Server.Players);
        string hud = Run("show StoreMainUI");
        Assert.Contains("mainRevenueLevelValue: 1", hud);
        Assert.Equal(DSceneManager.SceneType.STORE, DSceneManager.Instance.CurrentScene);
    }
}
