/*
 * Checks that each risk display, from the room image, portrait, codex and codex slot to both stat
 * panels and the work window, shows the grey "AIN" grade for the sky creature, depending on which
 * region has been observed. Each test starts a fresh stage, observes one region, then wraps one
 * creature in RiskDisplays and reads each display back. The last test also checks that other
 * creatures keep the game's own grade and that displays given null stay blank.
 */
using CommandWindow;
using CreatureInfo;
using SefiraPanel;
using SyreVik;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RiskTests
{
    /// <summary>
    /// The grey expected on text, portrait graphics and codex frames; the Unity constructor gives
    /// it an alpha of 1.
    /// </summary>
    private static readonly Color Grey = new Color(0.75f, 0.75f, 0.75f);

    /// <summary>
    /// Checks text and colour together, so a display that changes only one of them fails.
    /// </summary>
    private static void AssertAin(Text text)
    {
        Assert.Equal("AIN", text.text);
        Assert.Equal(Grey, text.color);
    }

    [Fact]
    public void ObservedCreature106236ShowsAinInEveryDisplay()
    {
        Facility facility = TestHost.StartStage();
        // Observing region 0 gives "AIN" everywhere; the next test observes region 1 instead and
        // gets a split result.
        facility.sky.observeInfo.OnObserveRegion(CreatureModel.regionName[0]);

        RiskDisplays displays = new RiskDisplays(facility.sky);

        Assert.Same(Harmony_Patch.GetCustomSprite("Risk_Ain"), displays.room.RiskLevelImage.sprite);
        AssertAin(displays.portrait.riskLevel);
        Assert.All(displays.portrait.riskColor, graphic => Assert.Equal(Grey, graphic.color));
        AssertAin(displays.codex.Risk);
        Assert.Equal(Grey, displays.codexSlot.Frame.color);
        Assert.Equal(Grey, displays.codexSlot.TitleFrame.color);
        AssertAin(displays.statFromMetaInfo.RiskLevel);
        AssertAin(displays.statFromCreature.RiskLevel);
        AssertAin(displays.workWindow.RiskLevel);
        // Calling the game's own SetRiskLevel again must not bring the creature's original sprite
        // back.
        displays.room.SetRiskLevel();
        Assert.Same(Harmony_Patch.GetCustomSprite("Risk_Ain"), displays.room.RiskLevelImage.sprite);
    }

    [Fact]
    public void UnobservedCreature106236KeepsItsOwnRiskOnlyInRoomAndPortrait()
    {
        Facility facility = TestHost.StartStage();
        // With only region 1 observed, the room image and portrait fall back to the creature's
        // metaInfo sprite, "WAW" text and colour. The codex, codex slot, both stat panels and the
        // work window still show "AIN".
        facility.sky.observeInfo.OnObserveRegion(CreatureModel.regionName[1]);

        RiskDisplays displays = new RiskDisplays(facility.sky);

        Assert.Same(facility.sky.metaInfo.riskSprite, displays.room.RiskLevelImage.sprite);
        Assert.Equal("WAW", displays.portrait.riskLevel.text);
        Assert.Equal(facility.sky.metaInfo.riskColor, displays.portrait.riskColor[0].color);
        AssertAin(displays.codex.Risk);
        Assert.Equal(Grey, displays.codexSlot.Frame.color);
        AssertAin(displays.statFromMetaInfo.RiskLevel);
        AssertAin(displays.statFromCreature.RiskLevel);
        AssertAin(displays.workWindow.RiskLevel);
    }

    [Fact]
    public void OtherCreaturesAndMissingInputsKeepTheGamesOwnRisk()
    {
        Facility facility = TestHost.StartStage();
        // The same region 0 observation on the ordinary creature must change nothing, so the
        // override is tied to the sky creature.
        facility.ordinary.observeInfo.OnObserveRegion(CreatureModel.regionName[0]);

        RiskDisplays displays = new RiskDisplays(facility.ordinary);

        Assert.Same(facility.ordinary.metaInfo.riskSprite, displays.room.RiskLevelImage.sprite);
        foreach (Text text in new[] { displays.portrait.riskLevel, displays.codex.Risk, displays.statFromMetaInfo.RiskLevel, displays.statFromCreature.RiskLevel, displays.workWindow.RiskLevel })
        {
            Assert.Equal("TETH", text.text);
            Assert.Equal(facility.ordinary.metaInfo.riskColor, text.color);
        }
        Assert.Equal(facility.ordinary.metaInfo.riskColor, displays.codexSlot.TitleFrame.color);

        // Each display is built directly and given null instead of a creature; none may throw, and
        // each keeps empty text.
        CreatureInfoCodex codex = new CreatureInfoCodex();
        codex.OnOeverlayEnter(null);
        CreatureInfoCodexSlot slot = new CreatureInfoCodexSlot();
        slot.Init(null);
        CreatureInfoStatRoot stat = new CreatureInfoStatRoot();
        stat.Initialize(null);
        WorkAllocateRegion workWindow = new WorkAllocateRegion();
        workWindow.OnObserved(null);
        // A portrait built outside a stage is given the sky creature, and its risk text still
        // stays empty after UpdateCheck.
        CreaturePortrait portrait = new CreaturePortrait { creature = facility.sky };
        portrait.UpdateCheck();
        foreach (Text text in new[] { codex.Risk, stat.RiskLevel, workWindow.RiskLevel, portrait.riskLevel })
            Assert.Equal("", text.text);
        // Init(null) leaves the slot frame white rather than grey.
        Assert.Equal(Color.white, slot.Frame.color);
    }
}
