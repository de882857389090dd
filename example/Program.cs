/*
 * Starts the host's part and prints what each of the mod's features did.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HarmonyLib;
using SyreVik;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Main works through one fixed sequence, and each later section reads the state left by the
    /// earlier ones: loading, stage start, observation, the first meltdown, the typed overload,
    /// inspiration, and then the room view.
    /// </summary>
    public static void Main()
    {
        string dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
        // Deleting the Data folder makes each run load the mod from an empty data directory, so
        // output from earlier runs cannot change this one.
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        Host.LoadMod(dataPath);
        List<string> patches = Host.DescribePatches();
        Console.WriteLine($"[Loading] new Harmony_Patch() patched {patches.Count} methods:");
        foreach (string line in patches)
            Console.WriteLine("  " + line);

        // Seeding Unity's random generator with 7 before the stage is built makes the random draws
        // repeat from run to run, so the printed overload picks and damage rolls stay stable.
        UnityEngine.Random.InitState(7);
        Facility facility = Host.BuildFacility();
        Host.StartStage(facility);
        string[] errorFiles = Host.ErrorFiles();
        Console.WriteLine("[Loading] error files under BaseMods after loading and stage start: " + (errorFiles.Length == 0 ? "none" : string.Join(", ", errorFiles)));

        Console.WriteLine("[Risk] 106236 while its first region is not observed:");
        Console.WriteLine(new RiskDisplays(facility.sky));
        // Only region 0 of 106236 is observed between the two printouts, so any difference between
        // them comes from that single observation.
        facility.sky.observeInfo.OnObserveRegion(CreatureModel.regionName[0]);
        Console.WriteLine("[Risk] 106236 once its first region is observed:");
        Console.WriteLine(new RiskDisplays(facility.sky));
        facility.ordinary.observeInfo.OnObserveRegion(CreatureModel.regionName[0]);
        Console.WriteLine("[Risk] 100001, observed, keeps its own risk:");
        Console.WriteLine(new RiskDisplays(facility.ordinary));

        RunToMeltdown(facility);
        TypedOverloadWorks(facility);
        InspirationWorks(facility);
        RoomView(facility);
        // The file names are sorted, so the listing order does not depend on the order the file
        // system returns.
        Console.WriteLine("[Files] under BaseMods: " + string.Join(", ", Directory.GetFiles(Host.BaseMods).Select(Path.GetFileName).Order()));
    }

    // Runs the stage until the first meltdown, with one outside gauge call on the way.
    private static void RunToMeltdown(Facility facility)
    {
        CreatureOverloadManager overload = CreatureOverloadManager.instance;
        EnergyModel.instance.AddEnergy(100f);
        Console.WriteLine($"[Gauge] energy {EnergyModel.instance.GetEnergy()} at stage start; a meltdown every {overload.qliphothOverloadMax} steps");
        int steps = 0;
        float time = 0f, lastStep = 0f;
        // The loop stops as soon as the overload level leaves 1, which happens at the first
        // meltdown.
        while (overload.qliphothOverloadLevel == 1)
        {
            Host.FixedUpdate(facility);
            time += Host.FixedDeltaTime;
            // A step is printed only when the gauge has changed and the level has not yet risen;
            // the step that causes the meltdown is reported after the loop instead.
            if (overload.qliphothOverloadGauge == steps || overload.qliphothOverloadLevel > 1) continue;
            steps = overload.qliphothOverloadGauge;
            Console.WriteLine($"[Gauge] step {steps} at {time:F1} s ({time - lastStep:F1} s after the last); game's gauge {steps}");
            lastStep = time;
            // The outside gauge call is made once, right after gauge step 2 is seen, and the next
            // printed step intervals show its effect.
            if (steps != 2) continue;
            overload.AddOverloadGague();
            Console.WriteLine($"[Gauge] an outside AddOverloadGague() call: game's gauge stays {overload.qliphothOverloadGauge}; the next six steps come sooner");
        }
        // Traverse reads the private lv and spriteType fields of the sky script, which have no
        // public accessors.
        Traverse sky = Traverse.Create(facility.skyScript);
        Console.WriteLine($"[Meltdown] at {time:F1} s ({time - lastStep:F1} s after the last step): level {overload.qliphothOverloadLevel}, ImaginarySky lv {sky.Field("lv").GetValue<int>()}, sprite index {sky.Field("spriteType").GetValue<int>()}, game's gauge {overload.qliphothOverloadGauge}");
        foreach (CreatureModel creature in CreatureManager.instance.GetCreatureList())
            Console.WriteLine($"[Meltdown]   {creature.metadataId} ({creature.metaInfo.creatureKitType}): " + (creature.isOverloaded ? $"overloaded, {creature.overloadType}" : "not overloaded") + (creature.Unit.room.binahOverloadUI != null ? ", Binah alarm" : ""));
        Console.WriteLine($"[Energy] energy 100 -> {EnergyModel.instance.GetEnergy()} after {time:F1} s of drains; 106236's PE boxes: {facility.sky.observeInfo.cubeNum}");
    }

    private static string DescribeBufs(AgentModel agent)
    {
        // A stat buf gets its four signed deltas appended. The format "+0;-0;0" prints hp 5 as
        // "+5", -3 as "-3" and 0 as "0". Any other buf prints only its type name.
        return agent.GetUnitBufList().Count == 0 ? "no bufs" : string.Join(", ", agent.GetUnitBufList().Select(buf =>
        {
            PrimaryStat stat = (buf as UnitStatBuf)?.primaryStat;
            return buf.GetType().Name + (stat == null ? "" : $" (hp {stat.hp:+0;-0;0}, mental {stat.mental:+0;-0;0}, work {stat.work:+0;-0;0}, battle {stat.battle:+0;-0;0})");
        }));
    }

    // Overloads ordinary creatures until one gets a typed ImagSky overload, then works on it.
    private static void TypedOverloadWorks(Facility facility)
    {
        CreatureModel creature = null;
        for (int tries = 1; creature == null; tries++)
        {
            // The host clears the last overload, as a work on it would.
            foreach (CreatureModel overloaded in CreatureManager.instance.GetCreatureList())
                overloaded.isOverloaded = false;
            CreatureOverloadManager.instance.ActivateOverload(1, OverloadType.DEFAULT, 60f);
            // Integer division by 100 drops the last two digits, so any type from 70623600 to
            // 70623699 matches. For example, 70623606 / 100 = 706236.
            creature = CreatureManager.instance.GetCreatureList().FirstOrDefault(model => model.isOverloaded && (int)model.overloadType / 100 == 706236);
            if (creature != null)
                Console.WriteLine($"[Typed overload] after {tries} default overloads: {creature.metadataId} has type {(int)creature.overloadType}, ProbReductionValue {creature.ProbReductionValue}, alarm {creature.Unit.room.binahOverloadUI.transform.GetChild(0).GetComponent<Image>().color}");
        }
        // For type 70623606, typ is 6. Then matching is (6 % 4) + 1 = 3 and other is (7 % 4) + 1 =
        // 4. Because other is always the next value in the cycle 1..4, it never equals matching.
        int typ = (int)creature.overloadType % 100;
        RwbpType matching = (RwbpType)(typ % 4 + 1), other = (RwbpType)((typ + 1) % 4 + 1);
        Console.WriteLine($"[Typed overload] typ {typ}: {matching} work matches, its RWBP text colour is {UIColorManager.instance.GetRWBPTextColor(matching)}");
        // Agent 0 does the matching work and agent 1 does the other work, so the two lines of
        // output compare the results for the same typed overload.
        foreach (var (agent, work) in new[] { (facility.agents[0], matching), (facility.agents[1], other) })
        {
            UseSkill skill = new UseSkill(agent, creature, work);
            // OnEnterRoom runs before the bufs and success chance are read, so any buf it grants
            // is already counted in both.
            skill.OnEnterRoom();
            Console.WriteLine($"[Typed overload] {agent.name} enters for {work} work: {DescribeBufs(agent)}; success chance {skill.GetWorkSuccessProb()}");
            skill.FinishWork(CreatureFeelingState.GOOD);
            // One fixed step runs after FinishWork so that the bufs printed next show what the
            // step left behind.
            Host.FixedUpdate(facility);
            Console.WriteLine($"[Typed overload] {agent.name} after FinishManage: {DescribeBufs(agent)}");
        }
        // The 180 s run shows which of agent 0's bufs are still present long after the work.
        Host.Run(facility, 180f);
        Console.WriteLine($"[Typed overload] {facility.agents[0].name} 180 s later: {DescribeBufs(facility.agents[0])}");
    }

    private static int GaugeOffset(Facility facility)
    {
        Traverse sky = Traverse.Create(facility.skyScript);
        // The current gauge value is used as an index into the slv array, so the result is the slv
        // entry for that gauge.
        return sky.Field("slv").GetValue<int[]>()[sky.Field("gauge").GetValue<int>()];
    }

    private static void Work(Facility facility, AgentModel agent, RwbpType work)
    {
        UseSkill skill = new UseSkill(agent, facility.sky, work);
        skill.OnEnterRoom();
        // The chance, the energy and the offset are all captured before FinishWork, so the printed
        // line can show each value before and after the NORM result.
        float chance = skill.GetWorkSuccessProb(), energy = EnergyModel.instance.GetEnergy();
        int offset = GaugeOffset(facility);
        skill.FinishWork(CreatureFeelingState.NORM);
        Host.FixedUpdate(facility);
        Console.WriteLine($"[Inspiration] {agent.name}, {work} work on 106236 at success chance {chance}, NORM result: {DescribeBufs(agent)}; energy {energy} -> {EnergyModel.instance.GetEnergy()}, gauge offset {offset} -> {GaugeOffset(facility)}");
    }

    // One hit on a target, printing what it cost the target and each agent in the passage.
    private static void Attack(Facility facility, AgentModel attacker, float min, float max, string label)
    {
        // A fresh 1000 hp target is used for every call, so 1000 minus its remaining hp is exactly
        // the damage from this one hit.
        UnitModel target = new UnitModel("target") { hp = 1000f };
        // These snapshots line up by index with facility.agents, so index i in the printout
        // compares the same agent before and after the hit.
        float[] hp = facility.agents.Select(agent => agent.hp).ToArray(), mental = facility.agents.Select(agent => agent.mental).ToArray();
        attacker.Attack(target, new DamageInfo(RwbpType.R, min, max));
        Console.WriteLine($"[Inspiration] {attacker.name}{label} hits for {min}-{max}: target loses {1000f - target.hp:F1}; " + string.Join("; ", facility.agents.Select((agent, i) =>
            $"{agent.name} hp {agent.hp - hp[i]:+0.0;-0.0;0}, mental {agent.mental - mental[i]:+0.0;-0.0;0}, inspiration {Traverse.Create(agent.GetUnitBufByType((UnitBufType)5062362)).Field("layer_count").GetValue<double>():F1}")));
    }

    // Works with 106236, then hits by inspired agents until one turns InspiredAgent2.
    private static void InspirationWorks(Facility facility)
    {
        AgentModel a = facility.agents[0], b = facility.agents[1];
        Work(facility, a, RwbpType.R);
        Work(facility, a, RwbpType.W);
        Work(facility, b, RwbpType.R);
        Transform icons = a.GetWorkerUnit().bufUI.parent;
        Console.WriteLine($"[Inspiration] {a.name}'s buf icons: " + string.Join(", ", Enumerable.Range(0, icons.childCount).Select(i => icons.GetChild(i)).Select(icon => $"{icon.gameObject.name} ({icon.GetComponent<Image>().sprite.texture.width}x{icon.GetComponent<Image>().sprite.texture.height}, text {icon.GetChild(0).gameObject.name})")));

        Attack(facility, a, 9f, 18f, "");
        // The equipment is held for exactly one attack and then removed, so the hits that follow
        // are unaffected by it.
        a.equipment.Add(206236);
        Attack(facility, a, 9f, 18f, " with equipment 206236");
        a.equipment.Remove(206236);
        int hits = 1;
        for (; !b.HasUnitBuf(InspiredAgent2.ty); hits++)
        {
            // Each hit goes to a new default target, so damage from earlier hits never carries
            // over.
            a.Attack(new UnitModel("target"), new DamageInfo(RwbpType.R, 90f, 180f));
            Host.FixedUpdate(facility);
        }
        // One more fixed step runs before b's and a's bufs are printed.
        Host.FixedUpdate(facility);
        Console.WriteLine($"[Inspiration] after {hits} hits for 90-180, {b.name}'s inspiration passed 222: {DescribeBufs(b)}; {a.name}: {DescribeBufs(a)}");
        Attack(facility, b, 15f, 30f, " with InspiredAgent2");
        // Modify is called with -1 on a, and the following line prints a's bufs and the buf icons
        // left under a's icon parent.
        InspiredAgent1.Modify(a, -1);
        Console.WriteLine($"[Inspiration] {a.name}'s InspiredAgent1 taken away by Modify(-1): {DescribeBufs(a)}; buf icons left: {icons.childCount} ({icons.GetChild(0).gameObject.name})");
    }

    // The sky filter and animation set up at stage start, the missing-art path and SetImagSky.
    private static void RoomView(Facility facility)
    {
        Traverse sky = Traverse.Create(facility.skyScript);
        IsolateFilter filter = sky.Field("skyFilter").GetValue<IsolateFilter>();
        Spine.TrackEntry track = facility.sky.Unit.animTarget.GetComponent<Spine.Unity.SkeletonAnimation>().AnimationState.GetCurrent(0);
        // The sky filter is a private field, so it is read through Traverse, just as spriteType
        // is.
        Console.WriteLine($"[Room view] sky filter: sprite index {sky.Field("spriteType").GetValue<int>()}, {filter.renderSprite.rect.width}x{filter.renderSprite.rect.height} (art 200x150 at 1.4x); parent at {filter.transform.parent.localPosition}, filter at {filter.transform.localPosition}; enabled {filter.enabled}, activated {filter.Activated}, animation speed {filter.renderAnim.speed}");
        Console.WriteLine($"[Room view] Spine track 0 plays \"{track.animationName}\", loop {track.loop}");
        // Five runs of 4 s each cover 20 s in total, and the sky alpha is sampled after each run.
        for (int i = 0; i < 5; i++)
        {
            Host.Run(facility, 4f);
            Console.WriteLine($"[Room view] {sky.Field("elapsedTime").GetValue<double>():F1} s: sky alpha {filter.renderColor.a:F2}");
        }
        // A sprite name with no art file exercises the missing-art path. The check then looks for
        // an error file under BaseMods that is named after that sprite.
        Console.WriteLine($"[Room view] missing art: GetCustomSprite(\"NoSuchArt\") = {Harmony_Patch.GetCustomSprite("NoSuchArt")?.ToString() ?? "null"}; error file {File.Exists(Path.Combine(Host.BaseMods, "HMIISCSNoSuchArtLoaderror.txt"))}");

        IsolateRoom room = facility.sky.Unit.room;
        room.SetImagSky();
        Transform parent = room.overloadUI.transform;
        // The code takes the last child of overloadUI, so it depends on SetImagSky having added
        // its UI as the final child.
        ImagSkyOverloadUI ui = parent.GetChild(parent.childCount - 1).GetComponent<ImagSkyOverloadUI>();
        Console.WriteLine($"[SetImagSky] {ui.alarms.Count} alarms beside the room's own; activated {ui.isActivated}, alarm shown {ui.alarms[0].gameObject.activeSelf}, timer shown {ui.timerBar.gameObject.activeSelf}");
        // The overload type is set before SetActive(true), so the activation runs with the typed
        // value 70623606 already in place.
        ui.overloadType = (OverloadType)70623606;
        ui.SetActive(true);
        // SetTimer is called with 15 and 60, and the following line prints the timer bar's fill
        // amount and text that result.
        ui.SetTimer(15f, 60f);
        Console.WriteLine($"[SetImagSky] SetActive(true) for type 70623606: alarm shown {ui.alarms[0].gameObject.activeSelf} in {ui.alarms[0].color}; SetTimer(15, 60): bar {ui.timerBar.fillAmount}, text \"{ui.timerText.text}\"");
    }
}
