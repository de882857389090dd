/*
 * The host game's six displays of a creature's risk level, opened for one creature as its UI does.
 */
using CommandWindow;
using CreatureInfo;
using SefiraPanel;
using SyreVik;
using UnityEngine.UI;

/// <summary>
/// Every display is filled once, in the constructor. ToString only reads what they were given then,
/// so a change in the creature later needs a new RiskDisplays.
/// </summary>
public class RiskDisplays
{
    public IsolateRoom room;
    /// <summary>
    /// isInit is set to true because UpdateCheck returns without filling anything while it is
    /// false.
    /// </summary>
    public CreaturePortrait portrait = new CreaturePortrait { isInit = true };
    public CreatureInfoCodex codex = new CreatureInfoCodex();
    public CreatureInfoCodexSlot codexSlot = new CreatureInfoCodexSlot();
    /// <summary>
    /// Two stat windows: one filled from the MetaInfo property through Initialize(), one from the
    /// creature through Initialize(creature).
    /// </summary>
    public CreatureInfoStatRoot statFromMetaInfo = new CreatureInfoStatRoot();
    public CreatureInfoStatRoot statFromCreature = new CreatureInfoStatRoot();
    public WorkAllocateRegion workWindow = new WorkAllocateRegion();

    public RiskDisplays(CreatureModel creature)
    {
        room = creature.Unit.room;
        // Has to run before ToString, which reads the sprite of RiskLevelImage.
        room.SetRiskLevel();
        portrait.creature = creature;
        portrait.UpdateCheck();
        codex.OnOeverlayEnter(creature.metaInfo);
        codexSlot.Init(creature.metaInfo);
        statFromMetaInfo.MetaInfo = creature.metaInfo;
        statFromMetaInfo.Initialize();
        statFromCreature.Initialize(creature);
        workWindow.OnObserved(creature);
    }

    private static string Show(Text text)
    {
        return $"\"{text.text}\" {text.color}";
    }

    public override string ToString()
    {
        // The room's sprite is compared by reference with the mod's "Risk_Ain" sprite. If they
        // differ, the sprite's own name is printed, such as "Risk_WAW" from Host.TypeInfo.
        string roomSprite = room.RiskLevelImage.sprite == Harmony_Patch.GetCustomSprite("Risk_Ain") ? "Risk_Ain" : room.RiskLevelImage.sprite.name;
        return $"  room sprite {roomSprite}; portrait {Show(portrait.riskLevel)}, risk colour {portrait.riskColor[0].color}\n" +
               $"  codex {Show(codex.Risk)}; codex slot frames {codexSlot.Frame.color} / {codexSlot.TitleFrame.color}\n" +
               $"  stat window {Show(statFromMetaInfo.RiskLevel)} / {Show(statFromCreature.RiskLevel)}; work window {Show(workWindow.RiskLevel)}";
    }
}
