/*
 * Plain stand-in for the host game's creatures, rooms, meltdown, energy and risk displays: only the
 * members the mod and the host's part call, doing the plain work the mod relies on. Risk data,
 * observation, energy and finished missions are set by the host, as the game's data and play would.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public enum OverloadType { DEFAULT, BOSS_A, BOSS_B, BOSS_C }
public enum CreatureKitEnum { DEFAULT, EQUIP }
public enum CreatureFeelingState { GOOD, NORM, BAD }
public enum SefiraEnum { MALKUT }

public class CreatureTypeInfo
{
    public long id;
    public CreatureKitEnum creatureKitType;
    public string riskLevel;
    public Color riskColor;
    public Sprite riskSprite;
}

public class CreatureObserveInfoModel
{
    private readonly HashSet<string> observedRegions = new HashSet<string>();
    public int cubeNum;

    public bool GetObserveState(string regionName)
    {
        return observedRegions.Contains(regionName);
    }

    public void OnObserveRegion(string regionName)
    {
        observedRegions.Add(regionName);
    }
}

public class CreatureBase
{
    public CreatureModel model;

    public CreatureUnit Unit
    {
        get { return model.Unit; }
    }

    public virtual void OnStageStart() { }
    public virtual void RoomSpriteInit() { }
    public virtual void OnViewInit(CreatureUnit unit) { }
    public virtual void OnFixedUpdate(CreatureModel creature) { }
    public virtual void OnEnterRoom(UseSkill skill) { }
    public virtual void OnReleaseWork(UseSkill skill) { }
    public virtual int OnBonusWorkProb() { return 0; }
}

public class CreatureAnimScript : MonoBehaviour
{
}

public class CreatureUnit : MonoBehaviour
{
    public CreatureModel model;
    public IsolateRoom room;
    public CreatureAnimScript animTarget;
}

public class CreatureModel
{
    public static string[] regionName = { "stat", "defense", "work", "care" };
    public long metadataId;
    public CreatureTypeInfo metaInfo;
    public CreatureBase script;
    public CreatureObserveInfoModel observeInfo = new CreatureObserveInfoModel();
    public CreatureUnit Unit;
    public bool isOverloaded;
    public OverloadType overloadType;
    public float currentOverloadMaxTime;
    public float overloadTimer;
    public int ProbReductionValue;

    public CreatureModel(CreatureTypeInfo metaInfo, CreatureBase script)
    {
        this.metaInfo = metaInfo;
        metadataId = metaInfo.id;
        this.script = script;
        script.model = this;
        Unit = new GameObject("Creature" + metadataId).AddComponent<CreatureUnit>();
        Unit.model = this;
        Unit.room = new GameObject("IsolateRoom" + metadataId).AddComponent<IsolateRoom>();
        Unit.room.TargetUnit = Unit;
    }

    public void OnFixedUpdate()
    {
        script.OnFixedUpdate(this);
    }

    // Never inlined: the mod patches it after patching a method that calls it, and an inlined copy
    // would keep the unpatched body.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivateOverload(int level, float iOverloadTime, OverloadType overloadType)
    {
        isOverloaded = true;
        this.overloadType = overloadType;
        currentOverloadMaxTime = iOverloadTime;
        overloadTimer = 0f;
        Unit.room.SetOverloadAlarmColor(overloadType);
    }

    public void AddCreatureSuccessCube(int count)
    {
        observeInfo.cubeNum += count;
    }

    // Nothing escapes in the stand-in.
    public bool IsEscapedOnlyEscape()
    {
        return false;
    }

    public int GetCurrentCumlatvieCube()
    {
        return observeInfo.cubeNum;
    }
}

public class CreatureManager
{
    public static CreatureManager instance = new CreatureManager();
    private readonly List<CreatureModel> creatures = new List<CreatureModel>();

    public CreatureModel AddCreature(CreatureTypeInfo metaInfo, CreatureBase script)
    {
        CreatureModel creature = new CreatureModel(metaInfo, script);
        creatures.Add(creature);
        return creature;
    }

    public CreatureModel[] GetCreatureList()
    {
        return creatures.ToArray();
    }
}

public class CreatureOverloadManager
{
    public static CreatureOverloadManager instance = new CreatureOverloadManager();
    public int qliphothOverloadGauge;
    public int qliphothOverloadMax = 6;
    public int qliphothOverloadLevel = 1;

    public void AddOverloadGague()
    {
        if (++qliphothOverloadGauge >= qliphothOverloadMax)
            ActivateOverload();
    }

    // A meltdown: the level rises and as many creatures as the level are overloaded. Never inlined:
    // the mod patches it after patching a method that calls it, and an inlined copy would keep the
    // unpatched body.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivateOverload()
    {
        qliphothOverloadLevel++;
        qliphothOverloadGauge = 0;
        ActivateOverload(qliphothOverloadLevel, OverloadType.DEFAULT, 60f);
    }

    public void ActivateOverload(int overloadCount, OverloadType type, float overloadTime, bool ignoreWork = false, bool ignoreBossReward = false, bool ignoreDefaultOverload = false, params long[] ignoredCreatureMetaId)
    {
        List<CreatureModel> candidates = new List<CreatureModel>();
        foreach (CreatureModel creature in CreatureManager.instance.GetCreatureList())
        {
            if (creature.metadataId == 100014 || creature.metadataId == 100024) continue;
            if (creature.isOverloaded || ignoredCreatureMetaId.Contains(creature.metadataId)) continue;
            candidates.Add(creature);
        }
        for (int i = 0; i < overloadCount && candidates.Count > 0; i++)
        {
            CreatureModel picked = candidates[Random.Range(0, candidates.Count)];
            candidates.Remove(picked);
            picked.ActivateOverload(qliphothOverloadLevel, overloadTime, type);
        }
    }
}

public class FixerBlack
{
    public void OnDeadSceneEffect()
    {
        CreatureOverloadManager.instance.ActivateOverload(1, OverloadType.BOSS_A, 60f);
    }
}

public class BossEggBase
{
    public void ActivateSkill()
    {
        CreatureOverloadManager.instance.ActivateOverload(1, OverloadType.BOSS_B, 60f);
    }
}

public class BinahCoreScript
{
    public void MakeOverload()
    {
        CreatureOverloadManager.instance.ActivateOverload(2, OverloadType.BOSS_C, 60f);
    }
}

public class EnergyModel
{
    public static EnergyModel instance = new EnergyModel();
    private float energy;

    public float GetEnergy()
    {
        return energy;
    }

    public void AddEnergy(float added)
    {
        energy += added;
    }

    public void SubEnergy(float sub)
    {
        energy = Mathf.Max(0f, energy - sub);
    }
}

public class MissionManager
{
    public static MissionManager instance = new MissionManager();
    public HashSet<SefiraEnum> finishedBossMissions = new HashSet<SefiraEnum>();

    public bool ExistsFinishedBossMission(SefiraEnum sefira)
    {
        return finishedBossMissions.Contains(sefira);
    }
}

public class UIColorManager
{
    public static UIColorManager instance = new UIColorManager();
    private readonly Color[] rwbpTextColors = { new Color(0.9f, 0.2f, 0.2f), new Color(1f, 0.95f, 0.8f), new Color(0.3f, 0.6f, 1f), new Color(0.7f, 0.3f, 0.9f) };

    public Color GetRWBPTextColor(RwbpType type)
    {
        return rwbpTextColors[(int)type - 1];
    }
}

public static class Prefab
{
    // Every prefab is an alarm frame: a GameObject whose children hold the alarm Images.
    public static GameObject LoadPrefab(string name)
    {
        GameObject prefab = new GameObject(name);
        for (int i = 0; i < 3; i++)
            new GameObject("Alarm" + i).AddComponent<Image>().transform.SetParent(prefab.transform);
        return prefab;
    }
}

public class IsolateFilter : MonoBehaviour
{
    public Sprite renderSprite;
    public Color renderColor = Color.white;
    public bool Activated;
    public Animator renderAnim = new Animator();
}

public class IsolateOverloadUI : MonoBehaviour
{
    public List<Image> alarms = new List<Image>();
    public Image timerBar = new Image();
    public Text timerText = new Text();
    public float OriginPositionY;

    public IsolateOverloadUI()
    {
        Transform alarmFrame = Prefab.LoadPrefab("UIComponent/OverloadAlarm").transform;
        alarmFrame.SetParent(transform);
        for (int i = 0; i < alarmFrame.childCount; i++)
            alarms.Add(alarmFrame.GetChild(i).GetComponent<Image>());
    }

    public void SetActive(bool state)
    {
        gameObject.SetActive(state);
    }
}

public class IsolateRoom : MonoBehaviour
{
    public CreatureUnit TargetUnit;
    public Image RiskLevelImage = new Image();
    public IsolateFilter StateFilter = new IsolateFilter();
    public IsolateOverloadUI overloadUI = new IsolateOverloadUI();
    public BinahBoss.BinahOverloadUI binahOverloadUI;
    // Read only by the mod's room update, which the mod leaves unregistered.
    public List<MaskableGraphic> ColorSetted = new List<MaskableGraphic>();
    public Image OverlayImage, CreatureNameImage, CurrentWorkCubeFill, CumlativeCubeImage;
    public Text CreatureName, CurrentWorkCubeText, CumlativeCubeCount;
    public Sprite EscapeCubeSprite, NormalCubeSprite;
    public Color RoomColor, CounterColor_Red, CounterColor_Normal, NameTextureColor, NameTextColor;

    public void SetRiskLevel()
    {
        RiskLevelImage.sprite = TargetUnit.model.metaInfo.riskSprite;
    }

    // Never inlined: the mod patches it after patching a method that calls it, and an inlined copy
    // would keep the unpatched body.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetOverloadAlarmColor(OverloadType type)
    {
        if (binahOverloadUI != null)
        {
            binahOverloadUI.overloadType = type;
            binahOverloadUI.SetColor(Color.red);
        }
    }

    public void SetBinahBoss()
    {
        binahOverloadUI = Prefab.LoadPrefab("UIComponent/BinahOverloadAlarm").AddComponent<BinahBoss.BinahOverloadUI>();
        binahOverloadUI.transform.SetParent(transform);
    }

    // The new filter sits under the room, where the given filter is.
    public IsolateFilter AddFilter(IsolateFilter filter)
    {
        IsolateFilter added = new GameObject("Filter").AddComponent<IsolateFilter>();
        added.transform.SetParent(transform);
        added.transform.localPosition = filter.transform.localPosition;
        return added;
    }
}

namespace BinahBoss
{
    public class BinahOverloadUI : MonoBehaviour
    {
        public OverloadType overloadType;

        public void SetColor(Color color)
        {
            for (int i = 0; i < transform.childCount; i++)
                transform.GetChild(i).GetComponent<Image>().color = color;
        }

        public void SetActive(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}

namespace SefiraPanel
{
    public class CreaturePortrait : MonoBehaviour
    {
        public CreatureModel creature;
        public bool isInit;
        public Text riskLevel = new Text();
        public MaskableGraphic[] riskColor = { new Image(), new Image() };

        public void UpdateCheck()
        {
            if (!isInit) return;
            riskLevel.text = creature.metaInfo.riskLevel;
            riskLevel.color = creature.metaInfo.riskColor;
            foreach (MaskableGraphic graphic in riskColor)
                graphic.color = creature.metaInfo.riskColor;
        }
    }
}

namespace CreatureInfo
{
    public class CreatureInfoCodex : MonoBehaviour
    {
        public Text Risk = new Text();

        public void OnOeverlayEnter(CreatureTypeInfo typeInfo)
        {
            if (typeInfo == null) return;
            Risk.text = typeInfo.riskLevel;
            Risk.color = typeInfo.riskColor;
        }
    }

    public class CreatureInfoCodexSlot : MonoBehaviour
    {
        public Image Frame = new Image();
        public Image TitleFrame = new Image();

        public void Init(CreatureTypeInfo typeInfo)
        {
            if (typeInfo == null) return;
            Frame.color = TitleFrame.color = typeInfo.riskColor;
        }
    }

    public class CreatureInfoStatRoot : MonoBehaviour
    {
        public CreatureTypeInfo MetaInfo;
        public Text RiskLevel = new Text();

        public void Initialize()
        {
            RiskLevel.text = MetaInfo.riskLevel;
            RiskLevel.color = MetaInfo.riskColor;
        }

        public void Initialize(CreatureModel creature)
        {
            if (creature == null) return;
            RiskLevel.text = creature.metaInfo.riskLevel;
            RiskLevel.color = creature.metaInfo.riskColor;
        }
    }
}

namespace CommandWindow
{
    public class WorkAllocateRegion : MonoBehaviour
    {
        public Text RiskLevel = new Text();

        public void OnObserved(CreatureModel creature)
        {
            if (creature == null) return;
            RiskLevel.text = creature.metaInfo.riskLevel;
            RiskLevel.color = creature.metaInfo.riskColor;
        }
    }
}
