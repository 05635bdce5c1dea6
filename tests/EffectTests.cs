/*
 * Checks the launcher's UI effects through the Game driver and one hand-built AnimationController.
 * The title alpha goes from 0.5 to 0.4 and back at half-second steps, the press-start label
 * blinks, and the splash and logo hide within a few seconds. The login and help areas grow or
 * slide in over about 0.3 seconds. The second test steps frames by hand to pin the step size.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EffectTests
{
    [Fact]
    public void EffectsPlayOnEnableAndStop()
    {
        Game.Start("LauncherScene");
        Assert.Equal(0.5f, Game.Colour("Title").a);
        Game.Do("wait 0.5");
        Assert.Equal(0.4f, Game.Colour("Title").a);
        Game.Do("wait 0.5");
        Assert.Equal(0.5f, Game.Colour("Title").a);

        var press = Game.Find("Press Start");
        // The label is off 0.6 s after this point and back on 0.5 s later, which pins both phases
        // of the blink.
        Game.Do("wait 0.6");
        Assert.False(press.activeSelf);
        Game.Do("wait 0.5");
        Assert.True(press.activeSelf);

        // Two more seconds end the intro: the splash and logo are both inactive.
        Game.Do("wait 2");
        Assert.False(Game.Find("Splash").activeSelf);
        Assert.False(Game.Find("Logo").activeSelf);

        Game.Do("click Stage");
        var login = Game.Find("Login Area").transform;
        Assert.True(login.localScale.x < 0.5f);
        Game.Do("wait 0.3");
        Assert.Equal(1f, login.localScale.x);

        Game.Do("click Help");
        var help = Game.Find("Help Area").transform;
        Assert.Equal(360f, help.localPosition.x, 3);
        Game.Do("wait 0.3");
        Assert.Equal(0f, help.localPosition.x);

        // After StopEffect the blink must freeze. The active state is sampled once and must not
        // change over four 0.3 s waits, which is longer than either blink phase seen above.
        press.GetComponent<AnimationController>().StopEffect();
        bool shown = press.activeSelf;
        for (int i = 0; i < 4; i++)
        {
            Game.Do("wait 0.3");
            Assert.Equal(shown, press.activeSelf);
        }

        Game.Do("click Tip");
        Assert.False(Game.Active("Tip"));
    }

    [Fact]
    public void ResizeAndSlideTakeTenSteps()
    {
        Engine.Reset();
        var go = new GameObject("Box");
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(300, 100);
        // The object is inactive when the controller is added, so the later SetActive(true) is the
        // enable that starts the effect with visualEffect already set.
        go.SetActive(false);
        var anim = go.AddComponent<AnimationController>();
        anim.visualEffect = VISUALEFFECT.APPEARFROMLEFT;
        go.SetActive(true);
        Assert.Equal(-300f, go.transform.localPosition.x);
        Engine.Frame();
        // The box is 300 wide and the slide takes ten steps, so after one frame x is -300 + 300/10
        // = -270.
        Assert.Equal(-270f, go.transform.localPosition.x, 3);

        anim.visualEffect = VISUALEFFECT.SHRINK;
        go.SetActive(false);
        go.SetActive(true);
        Assert.Equal(1f, go.transform.localScale.x);
        for (int i = 0; i < 9; i++) Engine.Frame();
        Assert.True(go.activeSelf);
        for (int i = 0; i < 3; i++) Engine.Frame();
        Assert.False(go.activeSelf);
    }
}
