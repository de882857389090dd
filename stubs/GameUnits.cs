/*
 * Plain stand-in for the host game's agents, unit bufs, works, damage and passages: only the
 * members the mod and the host's part call, doing the plain work the mod relies on. A work's result
 * is given by the host, as the game's work would produce it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum RwbpType { R = 1, W = 2, B = 3, P = 4 }
public enum UnitBufType { }
public enum BufDuplicateType { ONLY_ONE }

public class SkillTypeInfo
{
    public RwbpType rwbpType;
}

public class DamageInfo
{
    public RwbpType type;
    public float min;
    public float max;

    public DamageInfo(RwbpType type, float damage) : this(type, damage, damage)
    {
    }

    public DamageInfo(RwbpType type, float min, float max)
    {
        this.type = type;
        this.min = min;
        this.max = max;
    }
}

public class UnitBuf
{
    public UnitBufType type;
    public BufDuplicateType duplicateType;
    public UnitModel model;

    public virtual void Init(UnitModel model)
    {
        this.model = model;
    }

    public virtual void FixedUpdate() { }
    public virtual void OnUnitDie() { }
    public virtual void OnDestroy() { }

    public virtual bool OnGiveDamage(UnitModel actor, UnitModel target, ref DamageInfo dmg)
    {
        return true;
    }

    public virtual float GetWorkProbSpecialBonus(UnitModel actor, SkillTypeInfo skill)
    {
        return 0f;
    }

    public void Destroy()
    {
        OnDestroy();
        model.RemoveUnitBuf(this);
    }
}

public class PrimaryStat
{
    public int hp, mental, work, battle;
}

public class UnitStatBuf : UnitBuf
{
    public PrimaryStat primaryStat = new PrimaryStat();

    // The mod's bufs last until they are destroyed, so time is not counted down.
    public UnitStatBuf(float time)
    {
    }
}

public class UnitModel
{
    private readonly List<UnitBuf> bufList = new List<UnitBuf>();
    private readonly MovableObjectNode movableNode;
    public string name;
    public float hp;
    public float mental;
    public List<int> equipment = new List<int>();

    public UnitModel(string name)
    {
        this.name = name;
        movableNode = new MovableObjectNode(this);
    }

    public string GetUnitName()
    {
        return name;
    }

    public void AddUnitBuf(UnitBuf buf)
    {
        bufList.Add(buf);
        buf.Init(this);
    }

    public void RemoveUnitBuf(UnitBuf buf)
    {
        bufList.Remove(buf);
    }

    public UnitBuf GetUnitBufByType(UnitBufType type)
    {
        return bufList.Find(buf => buf.type == type);
    }

    public bool HasUnitBuf(UnitBufType type)
    {
        return GetUnitBufByType(type) != null;
    }

    public List<UnitBuf> GetUnitBufList()
    {
        return new List<UnitBuf>(bufList);
    }

    public bool HasEquipment(int id)
    {
        return equipment.Contains(id);
    }

    public MovableObjectNode GetMovableNode()
    {
        return movableNode;
    }

    public void OnFixedUpdate()
    {
        foreach (UnitBuf buf in GetUnitBufList())
            buf.FixedUpdate();
    }

    // The attacker's bufs see the damage before it lands.
    public void Attack(UnitModel target, DamageInfo dmg)
    {
        foreach (UnitBuf buf in GetUnitBufList())
            buf.OnGiveDamage(this, target, ref dmg);
        target.TakeDamage(dmg);
    }

    public void TakeDamage(DamageInfo dmg)
    {
        // Takes the whole roll from hp whatever the type. In the game, W damage goes to mental, B
        // damage to both, and P damage is taken as a share of hp.
        hp -= Random.Range(dmg.min, dmg.max);
    }

    public void RecoverMental(float amount)
    {
        mental += amount;
    }

    public void Die()
    {
        foreach (UnitBuf buf in GetUnitBufList())
            buf.OnUnitDie();
    }
}

public class WorkerModel : UnitModel
{
    private readonly WorkerUnit unit = new WorkerUnit();

    public WorkerModel(string name) : base(name)
    {
    }

    public WorkerUnit GetWorkerUnit()
    {
        return unit;
    }
}

public class AgentModel : WorkerModel
{
    public AgentModel(string name) : base(name)
    {
    }

    // The stand-in's agents have nothing to put away after a work.
    public void FinishManage()
    {
    }
}

public class WorkerUnit : MonoBehaviour
{
    public BufStateUI bufUI = new BufStateUI();
}

public class BufStateUI : MonoBehaviour
{
    public Transform parent = new GameObject("BufList").transform;

    public class BufData
    {
        public UnitBufType bufType;
        public BufRenderer render;
    }
}

public class BufRenderer : MonoBehaviour
{
    public Image Render;
}

public class FontLoadScript : MonoBehaviour
{
}

public class MovableObjectNode
{
    private readonly UnitModel unit;
    public PassageObjectModel currentPassage;

    public MovableObjectNode(UnitModel unit)
    {
        this.unit = unit;
    }

    public UnitModel GetUnit()
    {
        return unit;
    }
}

public class PassageObjectModel
{
    private readonly List<MovableObjectNode> enteredNodes = new List<MovableObjectNode>();

    public void EnterNode(MovableObjectNode node)
    {
        node.currentPassage = this;
        enteredNodes.Add(node);
    }

    // The nodes of every unit in this passage.
    public MovableObjectNode[] GetEnteredTargets(MovableObjectNode node)
    {
        return enteredNodes.ToArray();
    }
}

public class UseSkill
{
    public AgentModel agent;
    public CreatureModel targetCreature;
    public SkillTypeInfo skillTypeInfo;
    private CreatureFeelingState feelingState = CreatureFeelingState.BAD;

    public UseSkill(AgentModel agent, CreatureModel targetCreature, RwbpType rwbpType)
    {
        this.agent = agent;
        this.targetCreature = targetCreature;
        skillTypeInfo = new SkillTypeInfo { rwbpType = rwbpType };
    }

    public CreatureFeelingState GetCurrentFeelingState()
    {
        return feelingState;
    }

    public void OnEnterRoom()
    {
        targetCreature.script.OnEnterRoom(this);
    }

    // The stand-in's base chance is 50.
    public float GetWorkSuccessProb()
    {
        float prob = 50f + targetCreature.script.OnBonusWorkProb();
        foreach (UnitBuf buf in agent.GetUnitBufList())
            prob += buf.GetWorkProbSpecialBonus(agent, skillTypeInfo);
        return prob;
    }

    public void FinishWork(CreatureFeelingState result)
    {
        feelingState = result;
        targetCreature.script.OnReleaseWork(this);
        agent.FinishManage();
    }
}
