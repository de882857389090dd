/*
 * Tests typed overloads. The mod turns some DEFAULT overloads into types 70623600 + typ, and typ %
 * 4 + 1 picks the RWBP work type. The typ range also sets the probability reduction, while the
 * work type sets the alarm colour. Matching work adds a temporary buf that alters success chance.
 * After the work finishes, that buf becomes a stat buf that lasts 180 seconds. Time advances only
 * through Host.Run and Host.FixedUpdate.
 */
using System.IO;
using SyreVik;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TypedOverloadTests
{
    // Overloads the creature with default overloads until the mod turns one into ImagSky type typ.
    private static void TypedOverload(CreatureModel creature, int typ)
    {
        do
        {
            // Resetting these fields lets each ActivateOverload start a fresh overload; the loop
            // repeats until the random conversion gives the wanted typ.
            creature.isOverloaded = false;
            creature.ProbReductionValue = 0;
            creature.ActivateOverload(2, 60f, OverloadType.DEFAULT);
        }
        while ((int)creature.overloadType != 70623600 + typ);
    }

    private static Color AlarmColor(CreatureModel creature)
    {
        // The alarm colour is read from the first child Image of the room's binahOverloadUI.
        return creature.Unit.room.binahOverloadUI.transform.GetChild(0).GetComponent<Image>().color;
    }

    [Fact]
    public void MatchingWorkOnATypedOverloadGivesAWorkBonusThenA180SecondStatShift()
    {
        Facility facility = TestHost.StartStage();
        // Typ 9 gives 9 % 4 + 1 = 2, which is W, so the W work below matches.
        TypedOverload(facility.ordinary, 9);
        AgentModel agent = facility.agents[0];

        UseSkill skill = new UseSkill(agent, facility.ordinary, RwbpType.W);
        skill.OnEnterRoom();
        // Typ 9 gives a -10 bonus, so a base of 50 drops to 40.
        Assert.Equal(50f - 10f, skill.GetWorkSuccessProb());
        skill.FinishWork(CreatureFeelingState.GOOD);
        // One fixed update after the work finishes replaces the temporary buf with the stat buf.
        Host.FixedUpdate(facility);

        Assert.Null(agent.GetUnitBufByType(ImagSkyTempBuf.ty));
        PrimaryStat stat = ((UnitStatBuf)agent.GetUnitBufByType((UnitBufType)5062363)).primaryStat;
        Assert.Equal(new[] { 10, -15, 10, 10 }, new[] { stat.hp, stat.mental, stat.work, stat.battle });
        // The buf is still present at 179.8 s and gone once 180 s have passed.
        Host.Run(facility, 179.8f);
        Assert.True(agent.HasUnitBuf((UnitBufType)5062363));
        Host.Run(facility, 0.2f);
        Assert.Empty(agent.GetUnitBufList());
        // A log file in BaseMods ends with the name of the agent that received the buf.
        Assert.Equal("Agent A9", File.ReadAllLines(Path.Combine(Host.BaseMods, "ZALVEBEXImSBuf3test.txt"))[^1]);
    }

    [Fact]
    public void AQuarterOfDefaultOverloadsBecomeTypedWithReductionAndRwbpAlarm()
    {
        Facility facility = TestHost.StartStage();
        facility.ordinary.Unit.room.SetBinahBoss();
        // A fixed seed makes the 400 draws repeat. The range 70–130 allows roughly a quarter of
        // 400 within ±30.
        Random.InitState(3);
        int typed = 0;
        for (int i = 0; i < 400; i++)
        {
            facility.ordinary.isOverloaded = false;
            facility.ordinary.ProbReductionValue = 0;
            facility.ordinary.ActivateOverload(2, 60f, OverloadType.DEFAULT);
            int typ = (int)facility.ordinary.overloadType - 70623600;
            if (facility.ordinary.overloadType == OverloadType.DEFAULT)
            {
                // Overloads that stay DEFAULT keep the red alarm.
                Assert.Equal(Color.red, AlarmColor(facility.ordinary));
                continue;
            }
            typed++;
            Assert.InRange(typ, 0, 11);
            // Typ 0–3 reduces the probability by 5, typ 4–7 by 10 and typ 8–11 not at all.
            Assert.Equal(typ < 4 ? 5 : typ < 8 ? 10 : 0, facility.ordinary.ProbReductionValue);
            Assert.Equal(UIColorManager.instance.GetRWBPTextColor((RwbpType)(typ % 4 + 1)), AlarmColor(facility.ordinary));
        }
        Assert.InRange(typed, 70, 130);

        facility.others[0].Unit.room.SetBinahBoss();
        for (int i = 0; i < 40; i++)
        {
            // Non-DEFAULT overloads such as BOSS_A are never converted.
            facility.others[0].ActivateOverload(2, 60f, OverloadType.BOSS_A);
            Assert.Equal(OverloadType.BOSS_A, facility.others[0].overloadType);
        }
    }

    [Fact]
    public void OnlyTheMatchingWorkGetsTheTempBufWhoseBonusFollowsItsStrength()
    {
        Facility facility = TestHost.StartStage();
        TypedOverload(facility.ordinary, 6);

        // Typ 6 matches B work, so R work adds no buf, while B work adds a temporary buf recording
        // typ 6.
        UseSkill other = new UseSkill(facility.agents[1], facility.ordinary, RwbpType.R);
        other.OnEnterRoom();
        Assert.Empty(facility.agents[1].GetUnitBufList());
        UseSkill matching = new UseSkill(facility.agents[0], facility.ordinary, RwbpType.B);
        matching.OnEnterRoom();
        Assert.Equal(6, ((ImagSkyTempBuf)facility.agents[0].GetUnitBufByType(ImagSkyTempBuf.ty)).typ);

        SkillTypeInfo wWork = new SkillTypeInfo { rwbpType = RwbpType.W };
        SkillTypeInfo bWork = new SkillTypeInfo { rwbpType = RwbpType.B };
        // Typ 1, 5, 9 and 13 all map to W work. Their bonus steps down by range: +20, +10, -10,
        // -20. B work gets 0 from each.
        foreach (var (typ, bonus) in new[] { (1, 20f), (5, 10f), (9, -10f), (13, -20f) })
        {
            ImagSkyTempBuf.Modify(facility.agents[2], typ);
            // After each Modify, the buf reflects the latest typ.
            UnitBuf buf = facility.agents[2].GetUnitBufByType(ImagSkyTempBuf.ty);
            Assert.Equal(bonus, buf.GetWorkProbSpecialBonus(facility.agents[2], wWork));
            Assert.Equal(0f, buf.GetWorkProbSpecialBonus(facility.agents[2], bWork));
        }
    }

    [Fact]
    public void EachOverloadBufLayerIsUndoneOnItsOwn180Seconds()
    {
        Facility facility = TestHost.StartStage();
        AgentModel agent = facility.agents[0];

        ImagSkyOverloadBuf.Modify(agent, 5);
        Host.Run(facility, 100f);
        ImagSkyOverloadBuf.Modify(agent, 8);
        Host.FixedUpdate(facility);
        PrimaryStat stat = ((UnitStatBuf)agent.GetUnitBufByType((UnitBufType)5062363)).primaryStat;
        // Layers add up on one stat buf: typ 5 gives {5,-5,5,5} and typ 8 gives {-15,10,10,10}.
        Assert.Equal(new[] { 5 - 15, -5 + 10, 5 + 10, 5 + 10 }, new[] { stat.hp, stat.mental, stat.work, stat.battle });
        Host.Run(facility, 80f);
        // At 180 s after the first Modify, only its layer is removed. The same primaryStat object
        // is changed in place, so no new read is needed.
        Assert.Equal(new[] { -15, 10, 10, 10 }, new[] { stat.hp, stat.mental, stat.work, stat.battle });
        Host.Run(facility, 100f);
        // At 180 s after the second Modify, the last layer ends and the buf is removed.
        Assert.Empty(agent.GetUnitBufList());
    }
}
