/*
 * Tests the meltdown rules the mod lays on the host for creature 106236, which the stage holds as
 * facility.sky with its script as skyScript. The rules covered are the gauge stepping on its own
 * timer, outside gauge calls turning into earlier steps, a negative offset carrying over,
 * meltdowns raising lv and choosing a sprite, which units a meltdown skips, and 106236's own PE
 * box rule. Each test starts a new stage and reads the host's singletons, or the script's private
 * fields through HarmonyLib's Traverse.
 */
using HarmonyLib;
using Xunit;

public class MeltdownTests
{
    /// <summary>
    /// The host manager's gauge, as against the script's private counters read through Traverse.
    /// </summary>
    private static int GameGauge
    {
        get { return CreatureOverloadManager.instance.qliphothOverloadGauge; }
    }

    [Fact]
    public void StageStepsTheGaugeOnItsOwnTimerToAMeltdownAndDrainsEnergyIntoPeBoxes()
    {
        Facility facility = TestHost.StartStage();
        CreatureOverloadManager.instance.qliphothOverloadMax = 2;
        EnergyModel.instance.AddEnergy(1.5f);

        Host.Run(facility, 36.9f);
        Assert.Equal(0, GameGauge);
        // The first step falls between 36.9 s and 37.1 s of stage time.
        Host.Run(facility, 0.2f);
        Assert.Equal(1, GameGauge);
        // 37 s more brings the second step, which meets the max of 2. A meltdown then starts,
        // leaving the level at 2 and the gauge back at 0.
        Host.Run(facility, 37f);

        Assert.Equal(2, CreatureOverloadManager.instance.qliphothOverloadLevel);
        Assert.Equal(0, GameGauge);
        Assert.Equal(2, Traverse.Create(facility.skyScript).Field("lv").GetValue<int>());
        Assert.All(CreatureManager.instance.GetCreatureList(), creature => Assert.NotNull(creature.Unit.room.binahOverloadUI));
        Assert.False(facility.sky.isOverloaded);
        // Drains at 30 s and 58.5 s: only the first found a whole energy to turn into a PE box.
        Assert.Equal(0f, EnergyModel.instance.GetEnergy());
        Assert.Equal(1, facility.sky.observeInfo.cubeNum);
    }

    [Fact]
    public void OutsideGaugeCallsBecomeSixSoonerStepsOnlyWhile106236IsInTheFacility()
    {
        Facility facility = TestHost.StartStage();
        CreatureOverloadManager.instance.qliphothOverloadMax = 10;

        // While 106236 is present, the call does not move the gauge at once. It shows up as
        // earlier timed steps instead: one by 32.2 s and six by 192.7 s in all.
        CreatureOverloadManager.instance.AddOverloadGague();
        Assert.Equal(0, GameGauge);
        Host.Run(facility, 32.2f);
        Assert.Equal(1, GameGauge);
        Host.Run(facility, 160.5f);
        Assert.Equal(6, GameGauge);
        // After the sooner steps the timer runs as before: nothing in 36.8 s more, then a step
        // within 0.2 s.
        Host.Run(facility, 36.8f);
        Assert.Equal(6, GameGauge);
        Host.Run(facility, 0.2f);
        Assert.Equal(7, GameGauge);

        // A CreatureManager whose only creature has id 100001 takes 106236 out of the facility.
        // The same call then adds 1 at once, from 7 to 8.
        CreatureManager.instance = new CreatureManager();
        CreatureManager.instance.AddCreature(Host.TypeInfo(100001, "TETH", UnityEngine.Color.white), new CreatureBase());
        CreatureOverloadManager.instance.AddOverloadGague();
        Assert.Equal(8, GameGauge);
    }

    [Fact]
    public void AnOffsetBelowMinusThreeCarriesTheRestToTheNextStep()
    {
        Facility facility = TestHost.StartStage();
        // With -5, the first step comes between 50.7 s and 50.8 s instead of near 37 s. The next
        // one comes about 57.4 s later, so the delay is spread over two steps.
        facility.skyScript.AddOverloadGauge(-5);

        Host.Run(facility, 50.7f);
        Assert.Equal(0, GameGauge);
        Host.Run(facility, 0.1f);
        Assert.Equal(1, GameGauge);
        Host.Run(facility, 57.3f);
        Assert.Equal(1, GameGauge);
        Host.Run(facility, 0.1f);
        Assert.Equal(2, GameGauge);
    }

    [Fact]
    public void MeltdownsRaiseLvPickTheSkySpriteAndNeverOverload106236Creature100024OrATool()
    {
        Facility facility = TestHost.StartStage();
        Traverse sky = Traverse.Create(facility.skyScript);
        // Each pass adds 2 to the script's gauge and starts a meltdown. The sprite is 0 once, 1
        // three times, 2 twice, 3 seven times, then 4, and every slv offset reads 0 after each
        // meltdown.
        foreach (int spriteIndex in new[] { 0, 1, 1, 1, 2, 2, 3, 3, 3, 3, 3, 3, 3, 4 })
        {
            facility.skyScript.AddOverloadGauge(2);
            facility.skyScript.ActivateOverload();
            Assert.Equal(spriteIndex, sky.Field("spriteType").GetValue<int>());
            Assert.All(sky.Field("slv").GetValue<int[]>(), offset => Assert.Equal(0, offset));
        }
        Assert.Equal(15, sky.Field("lv").GetValue<int>());

        // A BOSS_A meltdown of 10 overloads the ordinary creature and all others, but never sky,
        // creature 100024 or the tool.
        CreatureOverloadManager.instance.ActivateOverload(10, OverloadType.BOSS_A, 60f);

        Assert.False(facility.sky.isOverloaded);
        Assert.False(facility.creature100024.isOverloaded);
        Assert.False(facility.tool.isOverloaded);
        Assert.True(facility.ordinary.isOverloaded);
        Assert.All(facility.others, creature => Assert.True(creature.isOverloaded));
    }

    [Fact]
    public void SuccessCubesOf106236FollowItsOwnRuleWithAndWithoutMalkut()
    {
        Facility facility = TestHost.StartStage();

        // Ten success cubes give sky 6 PE boxes without Malkut's finished boss mission and 9 with
        // it. An ordinary creature keeps the 10 it was given.
        facility.sky.AddCreatureSuccessCube(10);
        Assert.Equal(6, facility.sky.observeInfo.cubeNum);
        MissionManager.instance.finishedBossMissions.Add(SefiraEnum.MALKUT);
        facility.sky.AddCreatureSuccessCube(10);
        Assert.Equal(6 + 9, facility.sky.observeInfo.cubeNum);
        facility.ordinary.AddCreatureSuccessCube(10);
        Assert.Equal(10, facility.ordinary.observeInfo.cubeNum);
    }
}
