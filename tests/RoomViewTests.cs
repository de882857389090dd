/*
 * Tests the sky creature's room visuals: the isolate filter's sprite size, its place under the
 * room and its pulsing alpha, plus the sprite swap on overload and the looping default Spine
 * animation. It also covers the alarm overlay that SetImagSky adds to the room's overload UI, and
 * the null result and error file when custom art is missing. HarmonyLib's Traverse reads the
 * creature script's private fields.
 */
using System;
using System.IO;
using HarmonyLib;
using Spine.Unity;
using SyreVik;
using UnityEngine;
using Xunit;

public class RoomViewTests
{
    [Fact]
    public void StageStartShowsThePulsingSkyAt1Point4TimesAndLoopsTheDefaultAnimation()
    {
        Facility facility = TestHost.StartStage();
        // The private skyFilter and sprites fields are reached through Traverse.
        Traverse sky = Traverse.Create(facility.skyScript);
        IsolateFilter filter = sky.Field("skyFilter").GetValue<IsolateFilter>();

        Assert.Equal(new[] { 280f, 210f }, new[] { filter.renderSprite.rect.width, filter.renderSprite.rect.height });
        Assert.Same(facility.sky.Unit.room.transform, filter.transform.parent);
        // The filter's local z is exactly one below the room's local z.
        Assert.Equal(filter.transform.localPosition.z + 1f, filter.transform.parent.localPosition.z);
        Assert.True(filter.enabled && filter.Activated);
        // A renderAnim speed of 0 leaves the filter's alpha to the script rather than to an
        // animation.
        Assert.Equal(0f, filter.renderAnim.speed);
        Spine.TrackEntry track = facility.sky.Unit.animTarget.GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0);
        Assert.Equal("default", track.animationName);
        Assert.True(track.loop);

        Host.Run(facility, 10f);
        // The alpha follows 0.2 + 0.8·(1+sin(t/4))/2, so it ranges from 0.2 to 1. At t = 10,
        // sin(2.5) ≈ 0.598, which gives about 0.839, checked to 3 decimals.
        Assert.Equal(0.2 + 0.8 * (1 + Math.Sin(10.0 / 4)) / 2, filter.renderColor.a, 3);
        facility.skyScript.ActivateOverload();
        facility.skyScript.ActivateOverload();
        // After two overload activations, the filter shows element 1 of the private sprites array.
        Assert.Same(sky.Field("sprites").GetValue<Sprite[]>()[1], filter.renderSprite);
    }

    [Fact]
    public void SetImagSkyBuildsAHiddenAlarmOverTheRoomsAlarmsThatShowsInItsTypesColour()
    {
        Facility facility = TestHost.StartStage();
        IsolateRoom room = facility.sky.Unit.room;

        room.SetImagSky();

        Transform parent = room.overloadUI.transform;
        // SetImagSky adds its UI as the last child of the room's overload UI.
        ImagSkyOverloadUI ui = parent.GetChild(parent.childCount - 1).GetComponent<ImagSkyOverloadUI>();
        Assert.Equal(3, ui.alarms.Count);
        // The same timer bar and text instances are reused from the room's own overload UI.
        Assert.Same(room.overloadUI.timerBar, ui.timerBar);
        Assert.Same(room.overloadUI.timerText, ui.timerText);
        Assert.False(ui.isActivated || ui.alarms[0].gameObject.activeSelf || ui.timerText.gameObject.activeSelf);
        // 70623606 is 70623600 + 6, and typ 6 gives 6 % 4 + 1 = 3, which is B work. That is why
        // alarm index 2 turns on and takes B's text colour.
        ui.overloadType = (OverloadType)70623606;
        ui.SetActive(true);
        ui.SetTimer(15f, 60f);
        Assert.True(ui.isActivated && ui.alarms[2].gameObject.activeSelf && ui.timerBar.gameObject.activeSelf);
        Assert.Equal(UIColorManager.instance.GetRWBPTextColor(RwbpType.B), ui.alarms[2].color);
        // SetTimer(15, 60) fills the bar to 15/60 = 0.25 and shows the remaining 15.
        Assert.Equal(0.25f, ui.timerBar.fillAmount);
        Assert.Equal("15", ui.timerText.text);
    }

    [Fact]
    public void MissingArtGivesNoSpriteAndWritesItsLoadErrorFile()
    {
        TestHost.StartStage();

        // Missing art gives a null sprite, and the error file named after the art is written into
        // BaseMods.
        Assert.Null(Harmony_Patch.GetCustomSprite("NoSuchArt"));
        string errorFile = Path.Combine(Host.BaseMods, "HMIISCSNoSuchArtLoaderror.txt");
        Assert.Contains("NoSuchArt.png", File.ReadAllText(errorFile));
        // The other tests find no error file in the run's shared BaseMods.
        File.Delete(errorFile);
    }
}
