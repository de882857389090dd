/*
 * Tests the mod's inspiration bufs on agents through the stub host. Each test starts a fresh stage
 * with TestHost.StartStage, then drives works through UseSkill, hits through UnitModel.Attack and
 * time through Host.FixedUpdate or Host.Run. It then asserts on the agents' bufs and stats, the
 * energy, the host's gauge, and the icons under the agent's BufStateUI parent. InspirationCount
 * holds the count buf's type as a number, so GetUnitBufByType can find that buf and Traverse can
 * read its private layer_count.
 */
using HarmonyLib;
using SyreVik;
using UnityEngine.UI;
using Xunit;

public class InspirationTests
{
    private static readonly UnitBufType InspirationCount = (UnitBufType)5062362;

    /// <summary>
    /// Runs one whole work in the order the stub's UseSkill needs. OnEnterRoom comes first so the
    /// creature script sees the entry, then the chance is checked against expectedChance. Last
    /// comes FinishWork with NORM, which calls the creature's OnReleaseWork and then the agent's
    /// FinishManage.
    /// </summary>
    private static UseSkill Work(AgentModel agent, CreatureModel creature, RwbpType work, float expectedChance)
    {
        UseSkill skill = new UseSkill(agent, creature, work);
        skill.OnEnterRoom();
        Assert.Equal(expectedChance, skill.GetWorkSuccessProb());
        skill.FinishWork(CreatureFeelingState.NORM);
        return skill;
    }

    /// <summary>
    /// Returns the four primary stats of the unit's buf of this type, in the order hp, mental,
    /// work, battle. It throws if the unit has no such buf or if that buf is not a UnitStatBuf.
    /// </summary>
    private static int[] Stats(UnitModel unit, UnitBufType type)
    {
        PrimaryStat stat = ((UnitStatBuf)unit.GetUnitBufByType(type)).primaryStat;
        return new[] { stat.hp, stat.mental, stat.work, stat.battle };
    }

    [Fact]
    public void FirstNormInspiresOnceAndAWTypeNormWithTheBufPaysBackGaugeAndEnergy()
    {
        Facility facility = TestHost.StartStage();
        EnergyModel.instance.AddEnergy(10f);
        Host.Run(facility, 60f);
        AgentModel a = facility.agents[0], b = facility.agents[1];

        // A's first NORM on sky leaves A with InspiredAgent1, while B's NORM right after gives B
        // none. A's W work then runs at 60 where the R works ran at 40.
        Work(a, facility.sky, RwbpType.R, 40f);
        Assert.True(a.HasUnitBuf(InspiredAgent1.ty));
        Work(b, facility.sky, RwbpType.R, 40f);
        Assert.False(b.HasUnitBuf(InspiredAgent1.ty));
        Work(a, facility.sky, RwbpType.W, 60f);

        // 10 energy was added at the start, and 8 + 1 is expected once the three works are done.
        Assert.Equal(8f + 1f, EnergyModel.instance.GetEnergy());
        Host.Run(facility, 20f);
        Assert.Equal(1, CreatureOverloadManager.instance.qliphothOverloadGauge);
    }

    [Fact]
    public void InspiredAgent1GrowsHitsAndSpreadsInspirationUnlessTheHolderHasEquipment206236()
    {
        Facility facility = TestHost.StartStage();
        AgentModel a = facility.agents[0], b = facility.agents[1];
        InspiredAgent1.Modify(a, 1);
        Host.FixedUpdate(facility);
        // One layer plus one fixed update gives stats of 5, 15, 10 and 10.
        Assert.Equal(new[] { 5, 15, 10, 10 }, Stats(a, InspiredAgent1.ty));
        UnitModel target = new UnitModel("target");

        a.Attack(target, new DamageInfo(RwbpType.R, 9f, 9f));

        // The target starts at hp 0, and a 9 to 9 roll takes exactly 9 in the stub's TakeDamage.
        // So -12 means 3 more damage reached it in the same hit.
        Assert.Equal(-12f, target.hp);
        Assert.Equal(new[] { 98f, 103f }, new[] { a.hp, a.mental });
        Assert.Equal(new[] { 99f, 103f }, new[] { b.hp, b.mental });
        // The hit also gives B one layer of the count buf, read by reflection as a double.
        Assert.Equal(1d, Traverse.Create(b.GetUnitBufByType(InspirationCount)).Field("layer_count").GetValue<double>());
        // With equipment 206236 on A, the hit still costs the target 12, but B's hp and mental
        // stay as they were.
        a.equipment.Add(206236);
        a.Attack(target, new DamageInfo(RwbpType.R, 9f, 9f));
        Assert.Equal(-24f, target.hp);
        Assert.Equal(new[] { 99f, 103f }, new[] { b.hp, b.mental });
    }

    [Fact]
    public void InspirationTurnsIntoInspiredAgent2At222WhichGivesItsOwnOddsStatsAndHitEffects()
    {
        Facility facility = TestHost.StartStage();
        AgentModel a = facility.agents[0], b = facility.agents[1];
        // 221.5 stays below 222, so no InspiredAgent2 appears. Adding 0.5 reaches 222, the next
        // fixed update removes the count buf, and only the update after that shows
        // InspiredAgent2's stats of 0, 5, 0, 0.
        AgentInspirationCount.Modify(b, 221.5);
        Host.FixedUpdate(facility);
        Assert.False(b.HasUnitBuf(InspiredAgent2.ty));
        AgentInspirationCount.Modify(b, 0.5);
        Host.FixedUpdate(facility);
        Assert.False(b.HasUnitBuf(InspirationCount));
        Host.FixedUpdate(facility);
        Assert.Equal(new[] { 0, 5, 0, 0 }, Stats(b, InspiredAgent2.ty));
        UseSkill skill = new UseSkill(b, facility.sky, RwbpType.R);
        skill.OnEnterRoom();
        Assert.Equal(55f, skill.GetWorkSuccessProb());

        // A hit from an InspiredAgent1 holder no longer gives B a count buf once B holds
        // InspiredAgent2.
        InspiredAgent1.Modify(a, 1);
        a.Attack(new UnitModel("target"), new DamageInfo(RwbpType.R, 9f, 9f));
        Assert.False(b.HasUnitBuf(InspirationCount));
        UnitModel target = new UnitModel("target");
        float aMental = a.mental;
        // B's 15 damage lands unchanged (target at -15), costs B 2 hp and gives A 1 mental.
        b.Attack(target, new DamageInfo(RwbpType.R, 15f, 15f));
        Assert.Equal(-15f, target.hp);
        Assert.Equal(99f - 2f, b.hp);
        Assert.Equal(aMental + 1f, a.mental);
    }

    [Fact]
    public void LayersComeAndGoWithTheirIconAndEndAtDeath()
    {
        Facility facility = TestHost.StartStage();
        AgentModel a = facility.agents[0];
        UnityEngine.Transform icons = a.GetWorkerUnit().bufUI.parent;

        InspiredAgent1.Modify(a, 2);
        Assert.Equal(1, icons.childCount);
        // A stub texture holds only its size, so this checks that the icon's image is 64 wide.
        Assert.Equal(64, icons.GetChild(0).GetComponent<Image>().sprite.texture.width);
        Assert.NotNull(icons.GetChild(0).GetChild(0).GetComponent<Text>());
        // Two layers minus one leaves one layer. The next -1 removes the buf along with its icon.
        InspiredAgent1.Modify(a, -1);
        Assert.Equal(1, ((InspiredAgent1)a.GetUnitBufByType(InspiredAgent1.ty)).layer_count);
        InspiredAgent1.Modify(a, -1);
        Assert.Null(a.GetUnitBufByType(InspiredAgent1.ty));
        Assert.Equal(0, icons.childCount);

        InspiredAgent2.Modify(a, 1);
        // Death is expected to clear every buf, InspiredAgent2 included, together with its icon.
        a.Die();
        Assert.Empty(a.GetUnitBufList());
        Assert.Equal(0, icons.childCount);
    }
}
