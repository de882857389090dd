/*
 * The host's part, as the host game plays it: loads the mod the way its mod loader does, sets up a
 * small facility on the stand-ins in stubs/, starts a stage and runs it with fixed updates.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Spine.Unity;
using SyreVik;
using UnityEngine;

/// <summary>
/// Holds what BuildFacility creates, so the example can reach each creature and agent by its role
/// instead of searching CreatureManager's list.
/// </summary>
public class Facility
{
    public CreatureModel sky;
    /// <summary>
    /// The same object that BuildFacility hands to AddCreature as the script of sky, kept with its
    /// own type so Program can read its private fields through Traverse.
    /// </summary>
    public ImaginarySky skyScript;
    public CreatureModel ordinary;
    public CreatureModel creature100024;
    public CreatureModel tool;
    public CreatureModel[] others;
    public AgentModel[] agents;
    /// <summary>
    /// Created with the facility. BuildFacility enters every agent's movable node into this one
    /// passage.
    /// </summary>
    public PassageObjectModel passage = new PassageObjectModel();
}

public static class Host
{
    /// <summary>
    /// FixedUpdate sets Time.deltaTime to this value, so one step is 0.1 s and Run takes 10 steps
    /// per second.
    /// </summary>
    public const float FixedDeltaTime = 0.1f;
    public static string BaseMods;
    /// <summary>
    /// Set only after Harmony_Patch is constructed. A later LoadMod call then returns at once, even
    /// with another dataPath, so Application.dataPath and BaseMods keep their first values.
    /// </summary>
    private static bool modLoaded;

    // The mod loader constructs Harmony_Patch once per run; the game's install holds BaseMods.
    public static void LoadMod(string dataPath)
    {
        if (modLoaded) return;
        Application.dataPath = dataPath;
        BaseMods = Path.Combine(dataPath, "BaseMods");
        // Makes sure BaseMods exists. ErrorFiles and Program's last listing call
        // Directory.GetFiles on it, which throws on a folder that does not exist.
        Directory.CreateDirectory(BaseMods);
        new Harmony_Patch();
        modLoaded = true;
    }

    // One line per patched method: its type, name, parameter count and the kinds of patch on it.
    public static List<string> DescribePatches()
    {
        List<string> lines = new List<string>();
        // Lists the methods patched by any Harmony instance in the process, not only those patched
        // by Harmony_Patch.
        foreach (MethodBase method in HarmonyLib.Harmony.GetAllPatchedMethods())
        {
            Patches patches = HarmonyLib.Harmony.GetPatchInfo(method);
            // Entries for patch kinds that are absent are null and get filtered out. A method with
            // a prefix and a postfix gives "prefix postfix". Finalizers are not reported.
            string kinds = string.Join(" ", new[] { patches.Prefixes.Count > 0 ? "prefix" : null, patches.Postfixes.Count > 0 ? "postfix" : null, patches.Transpilers.Count > 0 ? "transpiler" : null }.Where(kind => kind != null));
            lines.Add($"{method.DeclaringType.FullName}.{method.Name}({method.GetParameters().Length}): {kinds}");
        }
        // The sort makes the printed order independent of the order in which Harmony enumerates
        // the patched methods.
        lines.Sort();
        return lines;
    }

    /// <summary>
    /// Returns the bare file names of files directly in BaseMods that end in "error.txt". LoadMod
    /// must run first, or BaseMods is null and GetFiles throws.
    /// </summary>
    public static string[] ErrorFiles()
    {
        return Directory.GetFiles(BaseMods, "*error.txt").Select(Path.GetFileName).ToArray();
    }

    /// <summary>
    /// Each call makes a new 32x32 texture and sprite. The sprite name is "Risk_" plus the level,
    /// so "WAW" gives "Risk_WAW", which is the name RiskDisplays prints for the room's sprite.
    /// </summary>
    public static CreatureTypeInfo TypeInfo(long id, string riskLevel, Color riskColor, CreatureKitEnum kit = CreatureKitEnum.DEFAULT)
    {
        Sprite riskSprite = Sprite.Create(new Texture2D(32, 32), new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f));
        riskSprite.name = "Risk_" + riskLevel;
        return new CreatureTypeInfo { id = id, riskLevel = riskLevel, riskColor = riskColor, riskSprite = riskSprite, creatureKitType = kit };
    }

    public static Facility BuildFacility()
    {
        // Replaces every singleton the facility uses. A second build therefore starts with an
        // empty creature list, gauge 0, level 1, energy 0 and no finished missions.
        CreatureManager.instance = new CreatureManager();
        CreatureOverloadManager.instance = new CreatureOverloadManager();
        EnergyModel.instance = new EnergyModel();
        MissionManager.instance = new MissionManager();
        Facility facility = new Facility();
        CreatureManager creatures = CreatureManager.instance;
        facility.skyScript = new ImaginarySky();
        // Only this creature gets an ImaginarySky script. Every other creature gets a bare
        // CreatureBase.
        facility.sky = creatures.AddCreature(TypeInfo(106236, "WAW", new Color(0.5f, 0.2f, 0.8f)), facility.skyScript);
        facility.ordinary = creatures.AddCreature(TypeInfo(100001, "TETH", new Color(1f, 0.8f, 0f)), new CreatureBase());
        // CreatureOverloadManager.ActivateOverload skips metadata id 100024 when it picks
        // candidates, so this creature is never overloaded by a meltdown.
        facility.creature100024 = creatures.AddCreature(TypeInfo(100024, "HE", new Color(1f, 0.5f, 0f)), new CreatureBase());
        // The only creature with the EQUIP kit type. RunToMeltdown prints each creature's kit type
        // beside its overload state.
        facility.tool = creatures.AddCreature(TypeInfo(300001, "ZAYIN", new Color(0f, 0.8f, 0f), CreatureKitEnum.EQUIP), new CreatureBase());
        facility.others = new[] { creatures.AddCreature(TypeInfo(100002, "TETH", new Color(1f, 0.8f, 0f)), new CreatureBase()),
                                  creatures.AddCreature(TypeInfo(100003, "HE", new Color(1f, 0.5f, 0f)), new CreatureBase()) };
        GameObject anim = new GameObject("ImagSkyAnim");
        anim.AddComponent<SkeletonAnimation>();
        // The animation script sits on a GameObject that already has a SkeletonAnimation. RoomView
        // reaches that SkeletonAnimation through animTarget.GetComponent.
        facility.sky.Unit.animTarget = anim.AddComponent<ImagSkyEmptyRoomAnim>();
        facility.agents = new[] { new AgentModel("Agent A"), new AgentModel("Agent B"), new AgentModel("Agent C") };
        foreach (AgentModel agent in facility.agents)
        {
            // Both values start at 100. Program's Attack prints the change in each from the values
            // it reads just before the hit.
            agent.hp = agent.mental = 100f;
            facility.passage.EnterNode(agent.GetMovableNode());
        }
        return facility;
    }

    /// <summary>
    /// For each creature, the three hooks run in this order: OnStageStart, RoomSpriteInit, then
    /// OnViewInit with the creature's own unit.
    /// </summary>
    public static void StartStage(Facility facility)
    {
        foreach (CreatureModel creature in CreatureManager.instance.GetCreatureList())
        {
            creature.script.OnStageStart();
            creature.script.RoomSpriteInit();
            creature.script.OnViewInit(creature.Unit);
        }
    }

    public static void FixedUpdate(Facility facility)
    {
        Time.deltaTime = FixedDeltaTime;
        // Each step updates every creature before any agent, so agents see this step's creature
        // changes.
        foreach (CreatureModel creature in CreatureManager.instance.GetCreatureList())
            creature.OnFixedUpdate();
        foreach (AgentModel agent in facility.agents)
            agent.OnFixedUpdate();
    }

    public static void Run(Facility facility, float seconds)
    {
        // Rounds to the nearest step count: 180 s gives 1800 steps and 4 s gives 40. Rounding, not
        // truncation, keeps a float quotient such as 39.99 from losing a step. Any value below
        // 0.05 s runs no step.
        for (int i = (int)System.Math.Round(seconds / FixedDeltaTime); i > 0; i--)
            FixedUpdate(facility);
    }
}
