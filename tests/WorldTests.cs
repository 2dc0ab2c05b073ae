/*
 * Checks the world's ambient objects over simulated time. Engine.Frame advances one frame and
 * Run("wait n") a span of seconds. The loops count 60 frames per second, so 60 * 6 is six seconds
 * and 6 frames a tenth. It also checks that the first Rewired manager is kept, that mute drives
 * AudioListener.volume, and that the wheel's spin feeds the dust material.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;

/// <summary>Day and night, the boat, the butterfly, the windmill, mute and the wheel.</summary>
public class WorldTests
{
    [Fact]
    public void TheAmbientSoundFollowsDayAndNightAndStaysWithTheNight()
    {
        Fresh();
        StartSlot(1);
        DayNight day = Get<DayNight>("DayNight");
        AudioSource ambience = Find("AmbientNoise").GetComponent<AudioSource>();
        Run("wait 100");
        Assert.Equal("birds", ambience.clip.name);
        Assert.Equal(1f, ambience.volume);
        while (day.percentageOfDay < 0.8f) Engine.Frame();
        Run("wait 40");
        Assert.True(day.percentageOfDay > 0.96f);
        Assert.Equal("crickets", ambience.clip.name);
        float volume = ambience.volume;
        Assert.True(volume > 0.97f);
        Run("wait 6");
        Assert.True(day.percentageOfDay > 0.98f);
        Assert.Equal("crickets", ambience.clip.name);
        // Later in the night the crickets stay and their volume does not fall.
        Assert.True(ambience.volume >= volume);
    }

    [Fact]
    public void TheBoatAndTheButterflyMoveOnlyInView()
    {
        Fresh();
        StartSlot(1);
        Transform boat = Find("Boat").transform;
        SpriteRenderer butterfly = Get<SpriteRenderer>("Butterfly");
        bool flapped = false;
        // Six seconds with the start in view: the butterfly shows its second frame, while the
        // boat, out of view, stays at rest.
        for (int i = 0; i < 60 * 6; i++)
        {
            Engine.Frame();
            flapped |= butterfly.sprite.name == "butterfly 2";
        }
        Assert.True(flapped);
        Assert.Equal(new Vector3(-78, -17, 0), boat.position);
        Assert.Equal(Vector3.zero, boat.eulerAngles);

        Run("press Escape", "click FastTravel1", "wait 6");
        flapped = false;
        for (int i = 0; i < 60 * 6; i++)
        {
            Engine.Frame();
            flapped |= butterfly.sprite.name == "butterfly 2";
        }
        // After fast travel away, the butterfly no longer flaps.
        Assert.False(flapped);

        Fresh();
        Launch();
        SaveSlot(1, new Vector3(-80, -12, 0));
        StartSlot(1);
        Run("wait 1.3");
        boat = Find("Boat").transform;
        Assert.NotEqual(0f, boat.position.z);
        // Near the boat it bobs, with its x tilt five times its z offset, so z 0.2 gives 1 degree.
        Assert.Equal(boat.position.z * 5, boat.eulerAngles.x, 3);
    }

    [Fact]
    public void TheWindmillTurnsAQuarterEveryTenthOfASecond()
    {
        Fresh();
        StartSlot(1);
        Transform windmill = Find("Windmill").transform;
        float start = windmill.eulerAngles.z;
        for (int i = 0; i < 6; i++) Engine.Frame();
        // Six frames add 90 degrees; eighteen more add 270, a full 360 in all, which brings it
        // back to the start.
        Assert.Equal((start + 90) % 360, windmill.eulerAngles.z);
        for (int i = 0; i < 18; i++) Engine.Frame();
        Assert.Equal(start, windmill.eulerAngles.z);
    }

    [Fact]
    public void EachScenesInputManagerWakesRewiredAndTheFirstIsKept()
    {
        Fresh();
        Assert.False(Rewired.ReInput.isReady);
        Launch();
        Assert.True(Rewired.ReInput.isReady);
        GameObject first = Find("Rewired Input Manager");
        Run("press Return", "click StartButton", "click Slot1Button");
        // The switch from menu to game keeps the first manager object, and the L step to (17,-11)
        // shows that input still works.
        Assert.Same(first, Find("Rewired Input Manager"));
        Walk("L");
        Assert.Equal(new Vector3(17, -11, 0), PlayerAt);
    }

    [Fact]
    public void TheMuteButtonSilencesAndRestoresAllSound()
    {
        Fresh();
        Launch();
        // Each click toggles AudioListener.volume between 0 and 1.
        Run("click MuteButton");
        Assert.Equal(0f, AudioListener.volume);
        Run("click MuteButton");
        Assert.Equal(1f, AudioListener.volume);
    }

    [Fact]
    public void UpRollsTheWheelUpToItsCapAndTheDustFollowsClamped()
    {
        Fresh();
        StartSlot(1);
        Rigidbody wheel = Get<Rigidbody>("Wheel");
        Material dust = Get<MeshRenderer>("Dust").material;
        Run("press Up 6");
        // After six frames of Up the wheel spins at -5 with dust at 0.05. After 300 frames it is
        // capped at -100 and the dust is clamped at 0.25. Down mirrors both.
        Assert.Equal(-5f, wheel.angularVelocity.x, 3);
        Assert.Equal(0.05f, dust.GetFloat("_MotionAmount"), 3);
        Assert.NotEqual(Vector3.zero, wheel.transform.eulerAngles);
        Run("press Up 300");
        Assert.Equal(-100f, wheel.angularVelocity.x, 3);
        Assert.Equal(0.25f, dust.GetFloat("_MotionAmount"), 3);
        Run("press Down 300");
        Assert.Equal(100f, wheel.angularVelocity.x, 3);
        Assert.Equal(-0.25f, dust.GetFloat("_MotionAmount"), 3);
    }
}
