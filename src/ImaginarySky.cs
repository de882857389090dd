/*
 * Runs a creature that steadily raises facility overload, drains energy into work results, and
 * gives agents stacking inspiration buffs. ImaginarySky keeps a timer-driven overload gauge and an
 * energy-drain timer in OnFixedUpdate; its per-step level offsets live in slv and are changed by
 * AddOverloadGauge and cleared by ActivateOverload. OnStageStart must run before any update,
 * because it allocates slv and publishes the instance through Harmony_Patch.skyInstance. Work
 * results feed the buff chain: InspiredAgent1 hits build AgentInspirationCount, which turns into
 * InspiredAgent2 at 222. ImagSkyOverloadBuf and ImagSkyTempBuf decode a packed int into a stat or
 * work type and a strength.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using Spine.Unity;
using Debug = UnityEngine.Debug;

namespace SyreVik
{
    /// <summary>
    /// The creature's scripted behaviour: gauge timing, energy drain, sprite stage and work-bonus
    /// odds.
    /// </summary>
    public class ImaginarySky : CreatureBase
    {
        /// <summary>
        /// Index into sprites, from 0 to 4, chosen in ActivateOverload.
        /// </summary>
        private int spriteType = 0;
        /// <summary>
        /// Counts ActivateOverload calls made once lv has reached 10; after five of them the sprite
        /// becomes index 4.
        /// </summary>
        private int lv10Time = 0;
        /// <summary>
        /// Number of gauge steps taken since the last reset; also the read position in slv.
        /// </summary>
        private int gauge = 0;
        /// <summary>
        /// Running sum of slv[0..gauge-1], the effective level carried into the next step.
        /// </summary>
        private int cur = 0;
        private int lv = 1;
        /// <summary>
        /// Seconds this stage; las and lasen hold the time of the last gauge step and of the last
        /// energy drain.
        /// </summary>
        private double elapsedTime;
        private double las;
        private double lasen;
        /// <summary>
        /// Difference array of level offsets, 101 entries. A value at index i shifts cur once the
        /// gauge passes step i.
        /// </summary>
        private int[] slv;

        /// <summary>
        /// Each character names one room sprite in RoomSpriteInit.
        /// </summary>
        private const string ids = "61932";
        private Sprite[] sprites = new Sprite[5];

        /// <summary>
        /// Raises the creature's level, updates its sprite and restarts the gauge from zero. Rooms
        /// that have no binahOverloadUI get SetBinahBoss first.
        /// </summary>
        public void ActivateOverload()
        {
            foreach (CreatureModel creature in CreatureManager.instance.GetCreatureList())
                if (creature.Unit.room.binahOverloadUI == null) creature.Unit.room.SetBinahBoss();

            // lv starts at 1, so the first call gives level 2.
            lv++;
            // スプライトの変更を行う
            if (lv < 10)
                spriteType = (lv <= 2) ? 0 : (lv <= 5) ? 1 : (lv <= 7) ? 2 : 3;
            else
                spriteType = (++lv10Time) > 5 ? 4 : 3;
            // skyFilter is null until RoomSpriteInit has run.
            if (skyFilter != null) skyFilter.renderSprite = sprites[spriteType];

            // Clears all pending offsets, so bonuses and penalties do not carry over into the new
            // level.
            for (int i = 0; i <= 100; i++) slv[i] = 0;
            gauge = cur = 0;
        }

        private IsolateFilter StateFilter
        {
            get
            {
                return Unit.room.StateFilter;
            }
        }
        /// <summary>
        /// The room filter that draws the sky sprite, created in RoomSpriteInit.
        /// </summary>
        private IsolateFilter skyFilter;

        /// <summary>
        /// 経過時間 lv 以上で AGG +1
        /// </summary>
        /// <param name="lv">経過レベル</param>
        private double GetDeltaTime(int lv)
        {
            // The result drops as lv rises. At lv 0 it is 7 + 60/2 = 37 s, at lv 10 about 7 + 2.1
            // = 9.1 s, and at lv 15 about 2 + 0.4 = 2.4 s. A negative lv such as -3 lengthens it
            // to about 50.7 s.
            return Math.Max(2, Math.Min(7, (17 - lv))) + 180 / 3d / (1 + Math.Exp(lv * 0.33));
        }

        /// <summary>
        /// 経過時間 (秒)
        /// </summary>
        private double GetEnDeltaTime(int lv)
        {
            // Energy-drain interval by gauge count: 30 s at 0, about 18.2 s at 10, about 11 s at
            // 20.
            return 30d * Math.Exp(lv * (-.05d));
        }

        /// <summary>
        /// Energy units drained while energy was available; OnReleaseWork pays part of this back.
        /// </summary>
        int loschen;
        /// <summary>
        /// Shifts the effective level by delta for the current step and the five after it. The
        /// matching negative entry six steps ahead cancels it once the gauge passes there.
        /// Precondition: gauge + 6 must stay within slv's 101 entries.
        /// </summary>
        public void AddOverloadGauge(int delta = 1)
        {
            slv[gauge] += delta;
            slv[gauge + 6] -= delta;
        }

        /// <summary>
        /// Becomes true after the first NORM work result of the stage, so only one InspiredAgent1
        /// layer is handed out per stage.
        /// </summary>
        bool vis = false;
        public override void OnFixedUpdate(CreatureModel creature)
        {
            base.OnFixedUpdate(creature);
            elapsedTime += Time.deltaTime;

            // Caps a single step's reduction at -3 and pushes the rest one step later. For
            // example, -5 becomes -3 now and -2 on the next step.
            if (slv[gauge] < -3)
            {
                slv[gauge + 1] += slv[gauge] + 3;
                slv[gauge] = -3;
            }

            // Uses the level the step would reach, so a negative offset in slv[gauge] delays the
            // step.
            if (elapsedTime >= las + GetDeltaTime(cur + slv[gauge])) // AGG +1
            {
                las = elapsedTime;
                // Adds this step's offset to cur, then advances gauge.
                cur += slv[gauge++]; 
                Harmony_Patch.readyGauge = true;
                CreatureOverloadManager.instance.AddOverloadGague();
            }
            // Runs faster as the gauge grows. The drain is counted and turned into a success cube
            // only when at least one energy is present, but SubEnergy is always called.
            if (elapsedTime >= lasen + GetEnDeltaTime(gauge)) // EN 減
            {
                lasen = elapsedTime;
                if (EnergyModel.instance.GetEnergy() >= 1)
                {
                    loschen++;
                    model.AddCreatureSuccessCube(1);
                }
                EnergyModel.instance.SubEnergy(1);
            }

            // 空レベル表示
            skyFilter.renderColor = new Color(1f, 1f, 1f, (float)(0.2 + 0.8 * (1 + Math.Sin(elapsedTime / 4)) / 2));
        }

        public override void RoomSpriteInit()
        {
            base.RoomSpriteInit();

            sprites = new Sprite[5];
            for (int i = 0; i < 5; ++i)
                sprites[i] = Harmony_Patch.GetCustomSprite($"Sky_InRoom_{ids[i]}", 1.4);

            // The new filter is built from the room's state filter and drives the sky display and
            // its pulsing alpha.
            skyFilter = Unit.room.AddFilter(StateFilter);
            skyFilter.renderSprite = sprites[spriteType];

            // Moves the filter's parent to the filter's own position, shifted by 1 on z.
            skyFilter.transform.parent.localPosition = skyFilter.transform.localPosition + new Vector3(0, 0, 1);
            skyFilter.enabled = true;
            skyFilter.Activated = true;
            // Stops the filter's animation so the static sprite stays shown.
            skyFilter.renderAnim.StopPlayback();

        }

        /// <summary>
        /// Precondition: the unit's animTarget must be an ImagSkyEmptyRoomAnim, or the cast yields
        /// null and the call throws.
        /// </summary>
        public override void OnViewInit(CreatureUnit unit)
        {
            base.OnViewInit(unit);
            (unit.animTarget as ImagSkyEmptyRoomAnim).SetScript();
        }

        public override void OnStageStart()
        {
            base.OnStageStart();

            elapsedTime = las = lasen = 0;
            gauge = cur = lv10Time = spriteType = loschen = 0;
            // Must be allocated before OnFixedUpdate or AddOverloadGauge touches it.
            slv = new int[101];
            lv = 1;
            for (int i = 0; i <= 100; i++) slv[i] = 0;
            Harmony_Patch.readyGauge = vis = false;

            // A static reference through which Harmony_Patch code reaches this creature.
            Harmony_Patch.skyInstance = this;
        }
        int bonusProb = 0;
        /// <summary>
        /// Sets the work-odds bonus by the agent's buffs. InspiredAgent1's type gives +10 and
        /// InspiredAgent2's type gives +5; InspiredAgent1 is checked first, so an agent with both
        /// gets +10. Any other agent gets -10.
        /// </summary>
        public override void OnEnterRoom(UseSkill skill)
        {
            var agt = skill.agent;
            if (agt.HasUnitBuf(InspiredAgent1.ty)) bonusProb = 10;
            else if (agt.HasUnitBuf(InspiredAgent2.ty)) bonusProb = 5;
            else bonusProb = -10;
        }

        public override void OnReleaseWork(UseSkill skill)
        {
            base.OnReleaseWork(skill);
            // The NORM-result layer is granted after bonusProb was already fixed at entry, so it
            // counts only from the agent's next work.
            if(skill.GetCurrentFeelingState() == CreatureFeelingState.NORM && !vis)
            {
                vis = true;
                InspiredAgent1.Modify(skill.agent, 1);
            }
            // Only a W-type NORM work by an agent who entered with InspiredAgent1 triggers this.
            // bonusProb is reset so the payout happens once per entry.
            if(skill.skillTypeInfo.rwbpType == RwbpType.W && skill.GetCurrentFeelingState() == CreatureFeelingState.NORM && bonusProb == 10)
            {
                bonusProb = -10;
                AddOverloadGauge(-3);
                // Returns a third of the drained energy, rounded up: loschen 7 gives w = 3 and
                // leaves 4, and loschen 0 gives 0.
                int w = (loschen + 2) / 3;
                EnergyModel.instance.AddEnergy(w);
                loschen -= w;
            }
        }

        /// <summary>
        /// The value set in OnEnterRoom.
        /// </summary>
        public override int OnBonusWorkProb()
        {
            return bonusProb;
        }
    }

    public static class IsolateRoomExt
    {
        /// <summary>
        /// Builds an extra overload alarm from the BinahOverloadAlarm prefab, places it over the
        /// room's existing alarms, and starts it hidden. Precondition: room.overloadUI.alarms has
        /// at least one entry, whose parent holds the placement.
        /// </summary>
        public static void SetImagSky(this IsolateRoom room)
        {
            GameObject skyAlarm = Prefab.LoadPrefab("UIComponent/BinahOverloadAlarm");
            ImagSkyOverloadUI skui = skyAlarm.AddComponent<ImagSkyOverloadUI>();

            Transform alarms = room.overloadUI.alarms[0].transform.parent;
            skyAlarm.transform.SetParent(alarms.parent);
            skyAlarm.transform.localPosition = alarms.localPosition;
            skyAlarm.transform.localScale = alarms.localScale;
            skyAlarm.transform.localRotation = alarms.localRotation;
            skyAlarm.GetComponent<RectTransform>().anchoredPosition = alarms.GetComponent<RectTransform>().anchoredPosition;
            // The new component reuses the room's own timer bar and text instead of making new
            // ones.
            skui.timerBar = room.overloadUI.timerBar;
            skui.timerText = room.overloadUI.timerText; // 置き換え
            skui.originPositionY = room.overloadUI.OriginPositionY;

            int size = skyAlarm.transform.childCount;
            // Every direct child with an Image becomes one alarm light, in child order.
            for (int i = 0; i < size; i++)
            {
                Transform tf = skyAlarm.transform.GetChild(i);
                Image img = tf.GetComponent<Image>();
                if (img != null) skui.alarms.Add(img);
            }
            // Stays hidden until something shows it.
            skui.SetActive(false);
        }
    }

    public class ImagSkyEmptyRoomAnim : CreatureAnimScript
    {
        #region anim

        /// <summary>
        /// Looks up the SkeletonAnimation on this object and loops the "default" animation on track
        /// 0. The animator field is null until this runs.
        /// </summary>
        public void SetScript()
        {
            animator = gameObject.GetComponent<SkeletonAnimation>();
            animator.AnimationState.SetAnimation(0, "default", true);
        }

        public SkeletonAnimation animator;
        #endregion
    }

    #region unit buff misc
    /// <summary>
    /// Stacking buff. A single instance per unit holds layer_count, and the instance removes itself
    /// when the count reaches 0 or the unit dies.
    /// </summary>
    public class InspiredAgent1 : UnitStatBuf
    {
        public int layer_count;
        private bool lateInit = false;
        public const UnitBufType ty = (UnitBufType)5062360; // inspired agent 1
        public InspiredAgent1(int layer_count = 1, float time = float.PositiveInfinity) : base(time)
        {
            this.layer_count = layer_count;
            this.lateInit = false;
            type = ty;
            duplicateType = BufDuplicateType.ONLY_ONE;
        }
        private void Sub(int layer) { layer_count -= layer; if (layer_count <= 0) Destroy(); }
        private void Add(int layer) { layer_count += layer; }
        /// <summary>
        /// A positive layer adds; zero or a negative value subtracts its absolute value, so
        /// Modify(0) destroys the buff. lateInit is cleared so stats are set again on the next
        /// FixedUpdate.
        /// </summary>
        public void Modify(int layer) { if (layer > 0) Add(layer); else Sub(-layer); lateInit = false; }
        /// <summary>
        /// Creates a zero-layer instance when the unit has none, then applies num.
        /// </summary>
        public static void Modify(UnitModel unit, int num)
        {
            var ubuf = unit.GetUnitBufByType(ty);
            if (ubuf == null) { unit.AddUnitBuf(new InspiredAgent1(0)); ubuf = unit.GetUnitBufByType(ty); }
            (ubuf as InspiredAgent1).Modify(num);
        }
        public override void OnUnitDie()
        {
            base.OnUnitDie();
            Destroy();
        }
        private BufStateUI.BufData buf;
        public override void Init(UnitModel model)
        {
            base.Init(model);
            this.buf = Harmony_Patch.GetBufIcon("InspiredAgent1", ty, "InspiredAgent1", model);
        }
        /// <summary>
        /// Relies on Init having set buf.
        /// </summary>
        public override void OnDestroy()
        {
            UnityEngine.Object.Destroy(buf.render.gameObject);
            base.OnDestroy();
        }
        /// <summary>
        /// The stat bonuses are fixed and do not scale with layer_count.
        /// </summary>
        private void LateInit()
        {
            if (model == null) return;
            this.primaryStat.hp = 5;
            this.primaryStat.mental = 15;
            this.primaryStat.work = 10;
            this.primaryStat.battle = 10;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!lateInit)
            {
                lateInit = true;
                LateInit();
            }
        }
        public override bool OnGiveDamage(UnitModel actor, UnitModel target, ref DamageInfo dmg)
        {
            // Damage dealt grows by 12/9. For example, min 9 and max 18 become 12 and 24, and the
            // side-effect roll range is 1 to 2.
            float low = dmg.min / 9;
            float up = dmg.max / 9;
            dmg.min = (dmg.min / 9f) * 12;
            dmg.max = (dmg.max / 9f) * 12;
            // Agents that do not have equipment 206236 spread the side effects below.
            if (!actor.HasEquipment(206236))
            {
                var node = actor.GetMovableNode();
                PassageObjectModel pom;
                if (node != null && (pom = node.currentPassage) != null)
                {
                    // Each agent returned for the actor's node takes P damage within the roll
                    // range, recovers three times that amount as mental, and adds the same amount
                    // to AgentInspirationCount unless it already has InspiredAgent2.
                    MovableObjectNode[] nds = pom.GetEnteredTargets(node);
                    foreach(var t in nds)
                    {
                        var agt = t.GetUnit() as AgentModel;
                        if(agt != null)
                        {
                            float dmgV = UnityEngine.Random.Range(low, up);
                            agt.TakeDamage(new DamageInfo(RwbpType.P, dmgV));
                            agt.RecoverMental(dmgV + dmgV + dmgV);
                            if(agt.GetUnitBufByType(InspiredAgent2.ty) == null)
                                AgentInspirationCount.Modify(agt, dmgV);
                        }
                    }
                }
                // The actor also takes a separate P roll.
                actor.TakeDamage(new DamageInfo(RwbpType.P, UnityEngine.Random.Range(low, up)));
            }
            return base.OnGiveDamage(actor, target, ref dmg);
        }
    };
    /// <summary>
    /// Same stacking scheme as InspiredAgent1, with a mental +5 stat bonus and a milder damage
    /// effect.
    /// </summary>
    public class InspiredAgent2 : UnitStatBuf
    {
        public int layer_count;
        private bool lateInit = false;
        public const UnitBufType ty = (UnitBufType)5062361; // inspired agent 2
        public InspiredAgent2(int layer_count = 1, float time = float.PositiveInfinity) : base(time)
        {
            this.layer_count = layer_count;
            this.lateInit = false;
            type = ty;
            duplicateType = BufDuplicateType.ONLY_ONE;
        }
        private void Sub(int layer) { layer_count -= layer; if (layer_count <= 0) Destroy(); }
        private void Add(int layer) { layer_count += layer; }
        public void Modify(int layer) { if (layer > 0) Add(layer); else Sub(-layer); lateInit = false; }
        public static void Modify(UnitModel unit, int num)
        {
            var ubuf = unit.GetUnitBufByType(ty);
            if (ubuf == null) { unit.AddUnitBuf(new InspiredAgent2(0)); ubuf = unit.GetUnitBufByType(ty); }
            (ubuf as InspiredAgent2).Modify(num);
        }
        public override void OnUnitDie()
        {
            base.OnUnitDie();
            Destroy();
        }
        private BufStateUI.BufData buf;
        public override void Init(UnitModel model)
        {
            base.Init(model);
            this.buf = Harmony_Patch.GetBufIcon("InspiredAgent2", ty, "InspiredAgent2", model);
        }
        public override void OnDestroy()
        {
            UnityEngine.Object.Destroy(buf.render.gameObject);
            base.OnDestroy();
        }
        private void LateInit()
        {
            if (model == null) return;
            this.primaryStat.mental = 5;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!lateInit)
            {
                lateInit = true;
                LateInit();
            }
        }
        public override bool OnGiveDamage(UnitModel actor, UnitModel target, ref DamageInfo dmg)
        {
            // The roll range is 2/15 of the hit, so min 15 and max 30 give 2 to 4. The hit itself
            // stays unchanged.
            float low = dmg.min * (2f / 15f);
            float up = dmg.max * (2f / 15f);
            var node = actor.GetMovableNode();
            PassageObjectModel pom;
            if (node != null && (pom = node.currentPassage) != null)
            {
                MovableObjectNode[] nds = pom.GetEnteredTargets(node);
                foreach (var t in nds)
                {
                    var agt = t.GetUnit() as AgentModel;
                    if (agt != null)
                    {
                        float dmgV = UnityEngine.Random.Range(low, up);
                        agt.RecoverMental(dmgV / 2);
                    }
                }
            }
            // The actor pays a B-type roll; nearby agents recover half of their own roll.
            actor.TakeDamage(new DamageInfo(RwbpType.B, UnityEngine.Random.Range(low, up)));
            return base.OnGiveDamage(actor, target, ref dmg);
        }
    };
    /// <summary>
    /// Collects inspiration points as a double. Once they reach 222, it is replaced by one
    /// InspiredAgent2 layer.
    /// </summary>
    public class AgentInspirationCount : UnitStatBuf
    {
        public double layer_count;
        private const UnitBufType ty = (UnitBufType)5062362;
        public AgentInspirationCount(int layer_count = 1, float time = float.PositiveInfinity) : base(time)
        {
            this.layer_count = layer_count;
            lateInit = false;
            type = ty;
            duplicateType = BufDuplicateType.ONLY_ONE;
        }
        private void Sub(double layer) { layer_count -= layer; if (layer_count <= 0d) Destroy(); }
        private void Add(double layer) { layer_count += layer; }
        /// <summary>
        /// Changing the total re-arms LateInit, so the 222 threshold is checked on the next
        /// FixedUpdate.
        /// </summary>
        public void Modify(double layer) { if (layer > 0) Add(layer); else Sub(-layer); lateInit = false; }
        public static void Modify(UnitModel unit, double num)
        {
            var ubuf = unit.GetUnitBufByType(ty);
            if (ubuf == null) { unit.AddUnitBuf(new AgentInspirationCount(0)); ubuf = unit.GetUnitBufByType(ty); }
            (ubuf as AgentInspirationCount).Modify(num);
        }
        public override void OnUnitDie()
        {
            base.OnUnitDie();
            Destroy();
        }
        public override void Init(UnitModel model)
        {
            base.Init(model);
        }
        private bool lateInit = false;
        private void LateInit()
        {
            if (model == null) return;
            // Once InspiredAgent2 exists, InspiredAgent1 hits stop adding points, so this
            // conversion happens at most once while InspiredAgent2 remains.
            if(layer_count >= 222d)
            {
                Destroy();
                InspiredAgent2.Modify(model, 1);
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!lateInit)
            {
                lateInit = true;
                LateInit();
            }
        }
    };

    /// <summary>
    /// Holds timed stat shifts. Each Modify call lasts 180 s of this buff's own time, and the buff
    /// destroys itself once none are left.
    /// </summary>
    public class ImagSkyOverloadBuf : UnitStatBuf
    {
        public double layer_count;
        private const UnitBufType ty = (UnitBufType)5062363;
        public ImagSkyOverloadBuf(int layer_count = 1, float time = float.PositiveInfinity) : base(time)
        {
            this.layer_count = layer_count;
            elapsedTime = 0d;
            for (int i = 0; i < 4; i++) delta[i] = 0;
            lateInit = false;
            type = ty;
            bufs = new Queue<KeyValuePair<int, double>>();
            duplicateType = BufDuplicateType.ONLY_ONE;
        }
        private Queue<KeyValuePair<int, double>> bufs;
        /// <summary>
        /// Appends the unit name and code to a text file, then applies the code and schedules its
        /// reversal.
        /// </summary>
        public void Modify(int type)
        {
            File.AppendAllText(Application.dataPath + "/BaseMods/ZALVEBEXImSBuf2test.txt", model.GetUnitName() + type.ToString() + Environment.NewLine);
            bufs.Enqueue(new KeyValuePair<int, double>(type, elapsedTime + 180));
            int s = type & 3, sd = type >> 2;
            // The low two bits choose a stat (hp, mental, work, battle) and the higher bits a
            // strength sd. For type 9 (s 1, sd 2), mental changes by -15 and the other three by
            // +10 each.
            delta[s] += -sd * 5 - (sd >= 2 ? 5 : 0);
            for(int i = 0; i < 4; i++)
            {
                if (i == s) continue;
                delta[i] += sd * 5;
            }
            lateInit = false;
        }
        public static void Modify(UnitModel unit, int num)
        {
            var ubuf = unit.GetUnitBufByType(ty);
            if (ubuf == null) { unit.AddUnitBuf(new ImagSkyOverloadBuf(0)); ubuf = unit.GetUnitBufByType(ty); }
            (ubuf as ImagSkyOverloadBuf).Modify(num);
        }
        public override void OnUnitDie()
        {
            base.OnUnitDie();
            Destroy();
        }
        public override void Init(UnitModel model)
        {
            base.Init(model);
        }
        private bool lateInit = false;
        private double elapsedTime = 0;
        private int[] delta = new int[4];
        private void LateInit()
        {
            if (model == null) return;
            primaryStat.hp = delta[0];
            primaryStat.mental = delta[1];
            primaryStat.work = delta[2];
            primaryStat.battle = delta[3];
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            elapsedTime += Time.deltaTime;
            // All entries share the same 180 s length, so queue order matches expiry order. The
            // loop undoes each entry with the exact inverse of Modify.
            while (bufs.Count > 0 && elapsedTime >= bufs.First().Value)
            {
                int bf = bufs.Dequeue().Key;
                int s = bf & 3, sd = bf >> 2;
                delta[s] -= -sd * 5 - (sd >= 2 ? 5 : 0);
                for (int i = 0; i < 4; i++)
                {
                    if (i == s) continue;
                    delta[i] -= sd * 5;
                }
                File.AppendAllText(Application.dataPath + "/BaseMods/ZALVEBEXImSBuf3test.txt", model.GetUnitName() + bf.ToString() + Environment.NewLine);
                lateInit = false;
            }
            // An empty queue ends the buff, so entries must be added through Modify right after
            // creation.
            if (bufs.Count == 0) Destroy();
            if (!lateInit)
            {
                lateInit = true;
                LateInit();
            }
        }
    };

    /// <summary>
    /// Sets a work-odds bonus for one work type. typ -1 means no bonus, and no shown code removes
    /// the buff except OnUnitDie.
    /// </summary>
    public class ImagSkyTempBuf : UnitStatBuf
    {
        public double layer_count;
        public const UnitBufType ty = (UnitBufType)5062364;
        public ImagSkyTempBuf(int layer_count = 1, float time = float.PositiveInfinity) : base(time)
        {
            this.layer_count = layer_count;
            this.typ = -1;
            type = ty;
            duplicateType = BufDuplicateType.ONLY_ONE;
        }
        public int typ;
        public void Modify(int type)
        {
            this.typ = type;
            File.AppendAllText(Application.dataPath + "/BaseMods/ZALVEBEXImSBuf1test.txt", model.GetUnitName() + type.ToString() + Environment.NewLine);
        }
        public static void Modify(UnitModel unit, int num)
        {
            var ubuf = unit.GetUnitBufByType(ty);
            if (ubuf == null) { unit.AddUnitBuf(new ImagSkyTempBuf(-1)); ubuf = unit.GetUnitBufByType(ty); }
            (ubuf as ImagSkyTempBuf).Modify(num);
        }
        public override void OnUnitDie()
        {
            base.OnUnitDie();
            Destroy();
        }
        public override void Init(UnitModel model)
        {
            base.Init(model);
        }
        /// <summary>
        /// Applies only when the skill's rwbpType minus 1 equals the low two bits of typ. The bonus
        /// is +20 for typ 0-3, +10 for 4-7, -10 for 8-11 and -20 for 12-15.
        /// </summary>
        public override float GetWorkProbSpecialBonus(UnitModel actor, SkillTypeInfo skill)
        {
            if (typ == -1) return base.GetWorkProbSpecialBonus(actor, skill);
            else if ((int)skill.rwbpType - 1 == (typ & 3))
                return (2 - (typ >> 2)) * 10 + ((typ >= 8) ? -10 : 0);
            else
                return base.GetWorkProbSpecialBonus(actor, skill);
        }
    };
    #endregion
}
