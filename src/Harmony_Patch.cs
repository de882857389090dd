/*
 * Uses Harmony to patch game methods so that the creature with metadata id 106236 shows the risk
 * label "AIN" in grey, and so that overload gauge gains and overload activations are routed to a
 * shared ImaginarySky instance. It also gives ordinary creatures a chance of a custom overload
 * type numbered 70623600 plus 0 to 11. A chosen type colours the room's alarm. Work of the
 * matching RWBP colour adds an ImagSkyTempBuf, which FinishManage_Pre turns into an
 * ImagSkyOverloadBuf. The constructor must run before any of this, because it resets the shared
 * static state and installs the patches. The IL pattern search on ActivateOverload decides whether
 * a fallback prefix is used instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Harmony;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using System.IO;
using Debug = UnityEngine.Debug;

namespace SyreVik
{
    public class Harmony_Patch
    {
        /// <summary>
        /// Overload prefixes forward to this instance. Each use is null-checked, so while it is
        /// null nothing is forwarded.
        /// </summary>
        public static ImaginarySky skyInstance = null;
        /// <summary>
        /// Lets the first AddOverloadGague call after construction run unchanged;
        /// AddOverloadGauge_Pre clears it on that call.
        /// </summary>
        public static bool readyGauge = false;
        /// <summary>
        /// Failure table for the eight-step IL pattern match in ActivateOverload_1_Trans. Only
        /// entries 1 to 8 are read.
        /// </summary>
        static int[] fallback = new int[1005];
        /// <summary>
        /// Set by ActivateOverload_1_Trans when it finds and rewrites the pattern. The constructor
        /// reads it right after patching.
        /// </summary>
        static bool transSucc = false;
        
        /// <summary>
        /// Resets every static field first, so a second construction starts from the same state as
        /// the first.
        /// </summary>
        public Harmony_Patch()
        {
            skyInstance = null;
            readyGauge = true;
            fallback = new int[1005];
            transSucc = false;
            spritesDict = new Dictionary<string, Sprite>();
            HarmonyInstance instance = HarmonyInstance.Create("ZALVEBEX.ImagineS.MOD");
            // The display patches sit in their own try block. If one of them fails, its message
            // and stack trace go to a file, and the overload patches below are still attempted.
            try
            {
                //数值检测
                instance.Patch(typeof(IsolateRoom).GetMethod("SetRiskLevel", AccessTools.all), prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("SetRiskLevel_Pre")));
                instance.Patch(typeof(SefiraPanel.CreaturePortrait).GetMethod("UpdateCheck", AccessTools.all), postfix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("UpdateCheck_Post")));
                instance.Patch(typeof(CreatureInfo.CreatureInfoCodex).GetMethod("OnOeverlayEnter", AccessTools.all), postfix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("OnOeverlayEnter_Post")));
                instance.Patch(typeof(CreatureInfo.CreatureInfoCodexSlot).GetMethod("Init", AccessTools.all), postfix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("CreatureInfoCodexSlot_Init_Post")));
                // CreatureInfoStatRoot.Initialize has a parameterless overload and a CreatureModel
                // overload, so each is selected by an explicit parameter type list.
                instance.Patch(AccessTools.Method(typeof(CreatureInfo.CreatureInfoStatRoot), "Initialize", new Type[0]), postfix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("CreatureInfoStatRoot_Initialize_0_Post")));
                instance.Patch(AccessTools.Method(typeof(CreatureInfo.CreatureInfoStatRoot), "Initialize", new Type[] { typeof(CreatureModel) }), postfix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("CreatureInfoStatRoot_Initialize_1_Post")));
                instance.Patch(typeof(CommandWindow.WorkAllocateRegion).GetMethod("OnObserved", AccessTools.all), postfix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("OnObserved_Post")));
            }
            catch (Exception e)
            {
                File.WriteAllText(Application.dataPath + "/BaseMods/ZALVEBEXImSHP1error.txt", e.Message + Environment.NewLine + e.StackTrace);
            }
            //强制超载
            try
            {
                // The target name must match the game's method name exactly, so it is written as
                // the method is spelled there.
                instance.Patch(typeof(CreatureOverloadManager).GetMethod("AddOverloadGague", AccessTools.all), prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("AddOverloadGauge_Pre")));
                // Selects the seven-parameter ActivateOverload overload by its exact signature,
                // ending in the long[] of ignored creature ids.
                MethodInfo activateOverload_1 = AccessTools.Method(typeof(CreatureOverloadManager), "ActivateOverload", new Type[] { typeof(int), typeof(OverloadType), typeof(float), typeof(bool), typeof(bool), typeof(bool), typeof(long[]) });
                // The check on the next line relies on the transpiler having already run during
                // this Patch call, so transSucc tells whether the pattern was found.
                instance.Patch(activateOverload_1, transpiler: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("ActivateOverload_1_Trans")));
                if (!transSucc) {
                    // When the IL pattern is missing, this prefix excludes creature 106236
                    // instead, by re-calling the method with that id appended to the ignore list.
                    instance.Patch(activateOverload_1, prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("ActivateOverload_1_Pre")));
                    File.WriteAllText(Application.dataPath + "/BaseMods/ZALVEBEXImSHPKMPerror.txt", "F**k");
                }
                else {
                    // These three methods get the same rewrite only when it worked on
                    // ActivateOverload.
                    instance.Patch(typeof(FixerBlack).GetMethod("OnDeadSceneEffect", AccessTools.all), transpiler: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("ActivateOverload_1_Trans")));
                    instance.Patch(typeof(BossEggBase).GetMethod("ActivateSkill", AccessTools.all), transpiler: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("ActivateOverload_1_Trans")));
                    instance.Patch(typeof(BinahCoreScript).GetMethod("MakeOverload", AccessTools.all), transpiler: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("ActivateOverload_1_Trans")));
                }
                instance.Patch(typeof(CreatureModel).GetMethod("ActivateOverload", AccessTools.all), prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("CreatureModel_ActivateOverload_Pre")));
                // The transpiler runs above can set transSucc, so it is cleared once they are
                // done.
                transSucc = false;
                //世界功能实现
                instance.Patch(AccessTools.Method(typeof(CreatureOverloadManager), "ActivateOverload", new Type[0]), prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("ActivateOverload_0_Pre")));
                instance.Patch(typeof(IsolateRoom).GetMethod("SetOverloadAlarmColor", AccessTools.all), prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("SetOverloadAlarmColor_Pre")));
                instance.Patch(typeof(UseSkill).GetMethod("OnEnterRoom", AccessTools.all), prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("UseSkill_OnEnterRoom_Pre")));
                instance.Patch(typeof(AgentModel).GetMethod("FinishManage", AccessTools.all), prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("FinishManage_Pre")));
                instance.Patch(typeof(CreatureModel).GetMethod("AddCreatureSuccessCube", AccessTools.all), prefix: new HarmonyMethod(typeof(Harmony_Patch).GetMethod("AddCreatureSuccessCube_Pre")));
            }
            catch (Exception ex)
            {
                File.WriteAllText(Application.dataPath + "/BaseMods/ZALVEBEXImSHP2error.txt", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Scales a texture by drawing it into a temporary render texture and reading the pixels
        /// back. The caller owns the new texture, and a null source gives null.
        /// </summary>
        private static Texture2D ResizeTexture(Texture2D source, int width, int height)
        {
            if (source != null)
            {
                RenderTexture temp = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
                Graphics.Blit(source, temp);
                // The active render target is saved and restored around ReadPixels, because
                // ReadPixels reads from whichever target is active.
                RenderTexture active = RenderTexture.active;
                RenderTexture.active = temp;
                Texture2D output = new Texture2D(width, height, source.format, false);
                output.ReadPixels(new Rect(0, 0, width, height), 0, 0);
                output.Apply();
                RenderTexture.active = active;
                RenderTexture.ReleaseTemporary(temp);
                return output;
            }
            else
                return null;
        }
        /// <summary>
        /// Caches only sprites loaded at scale 1.0. Scaled sprites are built anew on every call.
        /// </summary>
        private static Dictionary<string, Sprite> spritesDict = new Dictionary<string, Sprite>();
        public static Sprite GetCustomSprite(string name, double amp = 1.0)
        {
            try
            {
                // Scale is compared with a tolerance of 1e-5, so 1.000001 counts as unscaled and
                // can be served from the cache.
                if (Math.Abs(amp - 1.0) < 1e-5 && spritesDict.ContainsKey(name)) return spritesDict[name];
                // The file is read from a CustomSprite folder next to this assembly, named after
                // the sprite plus ".png".
                string path = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)) + "/CustomSprite/" + name + ".png";
                var texture2d = new Texture2D(1, 1);
                ImageConversion.LoadImage(texture2d, File.ReadAllBytes(path));
                // With a scale such as 0.5 on a 200x100 image, the result is 100x50. Sizes are
                // truncated to int, and the unscaled texture is destroyed once it has been copied.
                if (Math.Abs(amp - 1.0) >= 1e-5)
                {
                    var tex2d = ResizeTexture(texture2d, (int)(texture2d.width * amp), (int)(texture2d.height * amp));
                    UnityEngine.Object.Destroy(texture2d);
                    return Sprite.Create(tex2d, new Rect(0f, 0f, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
                }
                else
                    return spritesDict[name] = Sprite.Create(texture2d, new Rect(0f, 0f, texture2d.width, texture2d.height), new Vector2(0.5f, 0.5f));
            }
            catch (Exception e)
            {
                // On any failure, the message and stack trace go to a per-name file, and null is
                // returned.
                File.WriteAllText(Application.dataPath + "/BaseMods/HMIISCS" + name + "Loaderror.txt", e.Message + Environment.NewLine + e.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Builds a buff icon object with an Image whose sprite comes from
        /// CustomEffect/filename.png. Optionally it also gets a counter text child. Returns null on
        /// failure.
        /// </summary>
        public static BufStateUI.BufData GetBufIcon(string name, UnitBufType bufType, string filename, UnitModel model, bool hasText = true)
        {
            try
            {
                BufStateUI.BufData output = new BufStateUI.BufData { bufType = bufType };
                var obj = new GameObject("Buf_" + name);
                // A newly created GameObject carries no BufRenderer, so the add branch is the one
                // that normally runs.
                BufRenderer bufRenderer = obj.GetComponent<BufRenderer>();
                if (bufRenderer == null)
                {
                    bufRenderer = obj.AddComponent<BufRenderer>();
                    bufRenderer.Render = bufRenderer.gameObject.AddComponent<Image>();
                }
                else
                    bufRenderer.Render = bufRenderer.GetComponent<Image>();
                // Only workers get parented under their unit's buff UI. Other models leave the
                // icon without a parent.
                if (model is WorkerModel)
                    bufRenderer.transform.SetParent((model as WorkerModel).GetWorkerUnit().bufUI.parent);
                bufRenderer.transform.localPosition = Vector3.zero;
                bufRenderer.transform.localScale = Vector3.one;
                bufRenderer.transform.localRotation = Quaternion.identity;
                string path = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(Assembly.GetExecutingAssembly().CodeBase).Path)) + "/CustomEffect/" + filename + ".png";
                var texture2d = new Texture2D(1, 1);
                ImageConversion.LoadImage(texture2d, File.ReadAllBytes(path));
                bufRenderer.Render.sprite = Sprite.Create(texture2d, new Rect(0f, 0f, texture2d.width, texture2d.height), new Vector2(0.5f, 0.5f));
                bufRenderer.Render.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                output.render = bufRenderer;
                // The counter text is named from name, not filename.
                if (hasText)
                    MakeBufText(name, bufRenderer.transform);
                return output;
            }
            catch (Exception e)
            {
                File.WriteAllText(Application.dataPath + "/BaseMods/Buf" + name + "Iconerror.txt", e.Message + Environment.NewLine + e.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Adds a child Text object at local offset (0.5, -0.5), anchored lower right, in white
        /// 40-point type with a thin black outline.
        /// </summary>
        public static void MakeBufText(string name, Transform transform)
        {
            var bufCounter = new GameObject("buf" + name + "Count");
            bufCounter.transform.SetParent(transform);
            bufCounter.transform.localPosition = new Vector3(0.5f, -0.5f, 0f);
            bufCounter.transform.localScale = Vector3.one;
            bufCounter.transform.localRotation = Quaternion.identity;
            var text = bufCounter.AddComponent<UnityEngine.UI.Text>();
            bufCounter.AddComponent<FontLoadScript>();
            text.color = Color.white;
            text.alignment = TextAnchor.LowerRight;
            text.fontSize = 40;
            Outline outline = bufCounter.AddComponent<Outline>();
            outline.effectDistance = new Vector2(0.1f, 0.1f);
            outline.effectColor = Color.black;
        }
        /// <summary>
        /// Skips the original Binah overload UI update for any overload type above 4, which covers
        /// the custom types numbered 70623600 and up.
        /// </summary>
        public static bool BinahOverloadUI_Update_Pre(BinahBoss.BinahOverloadUI __instance)
        {
            if ((int)__instance.overloadType > 4)
            {
                File.WriteAllText(Application.dataPath + "/BaseMods/ZALVEBEXImSMetaphysicserror.txt", "Fuck");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Replaces the risk image with the custom "Risk_Ain" sprite once region 0 of creature
        /// 106236 is observed. Until then, the original SetRiskLevel runs.
        /// </summary>
        public static bool SetRiskLevel_Pre(IsolateRoom __instance)
        {
            var model = __instance.TargetUnit.model;
            if (model.metadataId != 106236) return true;
            if (!model.observeInfo.GetObserveState(CreatureModel.regionName[0])) return true;
            __instance.RiskLevelImage.sprite = GetCustomSprite("Risk_Ain");
            return false;
        }
        /// <summary>
        /// Greys the portrait's risk colours and writes "AIN" only after region 0 is observed.
        /// Other creatures, and portraits not yet initialised, are left alone.
        /// </summary>
        public static void UpdateCheck_Post(SefiraPanel.CreaturePortrait __instance)
        {
            var model = __instance.creature;
            if (model == null || !__instance.isInit || model.metadataId != 106236) return;
            Color color = new Color(0.75f, 0.75f, 0.75f);
            if (model.observeInfo.GetObserveState(CreatureModel.regionName[0]))
            {
                foreach (MaskableGraphic graphic in __instance.riskColor)
                    graphic.color = color;
                __instance.riskLevel.color = color;
                __instance.riskLevel.text = "AIN";
            }
        }
        /// <summary>
        /// This postfix and the four after it each overwrite a risk label or frame for id 106236
        /// with "AIN" or grey (0.75, 0.75, 0.75), after the original has drawn it.
        /// </summary>
        public static void OnOeverlayEnter_Post(CreatureInfo.CreatureInfoCodex __instance, CreatureTypeInfo typeInfo)
        {
            if (typeInfo == null || typeInfo.id != 106236) return;
            __instance.Risk.text = "AIN";
            __instance.Risk.color = new Color(0.75f, 0.75f, 0.75f);
        }
        public static void CreatureInfoCodexSlot_Init_Post(CreatureInfo.CreatureInfoCodexSlot __instance, CreatureTypeInfo typeInfo)
        {
            if (typeInfo == null || typeInfo.id != 106236) return;
            Color color = new Color(0.75f, 0.75f, 0.75f);
            __instance.TitleFrame.color = color;
            __instance.Frame.color = color;
        }
        public static void OnObserved_Post(CommandWindow.WorkAllocateRegion __instance, CreatureModel creature)
        {
            if (creature == null || creature.metadataId != 106236) return;
            __instance.RiskLevel.text = "AIN";
            __instance.RiskLevel.color = new Color(0.75f, 0.75f, 0.75f);
        }
        /// <summary>
        /// Unlike the CreatureModel overload below, this one reads the id from MetaInfo and does
        /// not null-check it.
        /// </summary>
        public static void CreatureInfoStatRoot_Initialize_0_Post(CreatureInfo.CreatureInfoStatRoot __instance)
        {
            if (__instance.MetaInfo.id != 106236) return;
            __instance.RiskLevel.text = "AIN";
            __instance.RiskLevel.color = new Color(0.75f, 0.75f, 0.75f);
        }
        public static void CreatureInfoStatRoot_Initialize_1_Post(CreatureInfo.CreatureInfoStatRoot __instance, CreatureModel creature)
        {
            if (creature == null || creature.metadataId != 106236) return;
            __instance.RiskLevel.text = "AIN";
            __instance.RiskLevel.color = new Color(0.75f, 0.75f, 0.75f);
        }
        /// <summary>
        /// After the first call, gauge gains are taken over while creature 106236 exists. Each such
        /// gain adds 1 to skyInstance and skips the original; without that creature, the original
        /// runs.
        /// </summary>
        public static bool AddOverloadGauge_Pre()
        {
            if (readyGauge)
            {
                readyGauge = false;
                return true;
            }
            CreatureModel model = null;
            // The loop keeps scanning after a match, so model ends as the last creature in the
            // list with the id.
            foreach (CreatureModel creatureModel in CreatureManager.instance.GetCreatureList())
                if (creatureModel.metadataId == 106236) model = creatureModel;
            if (model == null) return true;
            if (skyInstance != null) skyInstance.AddOverloadGauge(1);
            return false;
        }
        /// <summary>
        /// Creature 106236 and kit creatures never overload through this method. Other creatures
        /// sometimes get a custom overload type.
        /// </summary>
        public static bool CreatureModel_ActivateOverload_Pre(CreatureModel __instance, int level, float iOverloadTime, OverloadType overloadType)
        {
            if (__instance.metadataId == 106236)
                return false;
            if (__instance.metaInfo.creatureKitType != CreatureKitEnum.DEFAULT)
                return false;
            // A 25% roll on DEFAULT overloads picks typ from 0 to 11 and re-calls ActivateOverload
            // with type 70623600+typ. That nested call is not DEFAULT, so it passes through here
            // to the original.
            if (overloadType == OverloadType.DEFAULT && UnityEngine.Random.Range(0, 100) < 25)
            {
                int typ = UnityEngine.Random.Range(0, 12);
                __instance.ActivateOverload(level, iOverloadTime, (OverloadType)(70623600 + typ));
                // typ 0 to 3 sets ProbReductionValue to 5, typ 4 to 7 sets it to 10, and typ 8 to
                // 11 leaves it as it was.
                if (typ < 4) __instance.ProbReductionValue = 5;
                else if(typ<8) __instance.ProbReductionValue = 10;
                return false;
            }
            return true;
        }
        public static void UseSkill_OnEnterRoom_Pre(UseSkill __instance)
        {
            var creature = __instance.targetCreature;
            // Custom types divide by 100 to 706236. Because 70623600 is a multiple of 4, type % 4
            // equals typ % 4, and type % 100 equals typ.
            if (creature == null || !creature.isOverloaded || (int)creature.overloadType / 100 != 706236) return;
            // Example: type 70623606 has typ 6 and typ % 4 = 2, so only work whose rwbpType is 3
            // adds a temp buff with typ 6.
            if((int)creature.overloadType < 70623612 && (int)__instance.skillTypeInfo.rwbpType-1 == (int)creature.overloadType % 4)
                ImagSkyTempBuf.Modify(__instance.agent, (int)creature.overloadType % 100);
        }
        /// <summary>
        /// When a manager's work ends, any temp buff from UseSkill_OnEnterRoom_Pre is turned into
        /// an overload buff of the same typ and then destroyed.
        /// </summary>
        public static void FinishManage_Pre(AgentModel __instance)
        {
            var tempBuf = __instance.GetUnitBufByType(ImagSkyTempBuf.ty);
            if (tempBuf != null)
            {
                ImagSkyOverloadBuf.Modify(__instance, ((ImagSkyTempBuf)tempBuf).typ);
                tempBuf.Destroy();
            }
        }
        /// <summary>
        /// Custom overload types never reach the original alarm colouring. For typ below 12, the
        /// Binah overload UI is tinted by RWBP colour typ % 4 + 1; for example, typ 6 gives 3.
        /// </summary>
        public static bool SetOverloadAlarmColor_Pre(IsolateRoom __instance, OverloadType type)
        {
            if ((int)type / 100 != 706236) return true;
            int typ = (int)type % 100;
            if(typ < 12 && __instance.binahOverloadUI != null)
                __instance.binahOverloadUI.SetColor(UIColorManager.instance.GetRWBPTextColor((RwbpType)(typ % 4 + 1)));
            return false;
        }
        /// <summary>
        /// After instruction index 191, this inserts a load of _targetUnit.model.overloadType and a
        /// branch, taken when it exceeds 4, to that instruction's own operand. It therefore depends
        /// on instruction 191 carrying a label.
        /// </summary>
        public static IEnumerable<CodeInstruction> IsolateRoom_Update_Trans(IEnumerable<CodeInstruction> instructions)
        {
            int index = -1;
            foreach (CodeInstruction i in instructions)
            {
                yield return i;
                if (++index == 191)
                {
                    yield return new CodeInstruction(OpCodes.Ldarg_0, null);
                    yield return new CodeInstruction(OpCodes.Ldfld, typeof(IsolateRoom).GetField("_targetUnit", AccessTools.all));
                    yield return new CodeInstruction(OpCodes.Ldfld, typeof(CreatureUnit).GetField("model", AccessTools.all));
                    yield return new CodeInstruction(OpCodes.Ldfld, typeof(CreatureModel).GetField("overloadType", AccessTools.all));
                    yield return new CodeInstruction(OpCodes.Ldc_I4_4, null);
                    yield return new CodeInstruction(OpCodes.Bgt, i.operand);
                }
            }
        }
        /// <summary>
        /// Hides the custom overload UI for rooms without a custom type. It switches from the
        /// game's overload UIs to the custom one whenever the overload state and the component's
        /// state differ.
        /// </summary>
        public static void IsolateRoom_Update_Post(IsolateRoom __instance)
        {
            if (__instance == null || __instance.TargetUnit == null) return;
            var model = __instance.TargetUnit.model;
            var component = __instance.GetComponent<ImagSkyOverloadUI>();
            if ((int)model.overloadType / 100 != 706236)
            {
                if (component != null)
                {
                    component.SetActive(false);
                    component.enabled = false;
                }
                return;
            }
            if (component != null && model.isOverloaded != component.isActivated)
            {
                __instance.overloadUI.SetActive(false);
                __instance.overloadUI.enabled = false;
                if (__instance.binahOverloadUI != null)
                {
                    __instance.binahOverloadUI.SetActive(false);
                    __instance.binahOverloadUI.enabled = false;
                }
                component.enabled = true;
                component.overloadType = model.overloadType;
                component.SetActive(model.isOverloaded);
            }
            if (component != null && component.isActivated)
                component.SetTimer(model.currentOverloadMaxTime - model.overloadTimer, model.currentOverloadMaxTime);
        }
        /// <summary>
        /// Handles rooms in a custom overload itself and then skips the original update. Rooms with
        /// no target or no custom overload, and any exception, let the original run.
        /// </summary>
        public static bool IsolateRoom_Update_Pre(IsolateRoom __instance)
        {
            try
            {
                if (!__instance.TargetUnit) return true;
                var model = __instance.TargetUnit.model;
                if (!model.isOverloaded) return true;
                if ((int)model.overloadType / 100 != 706236) return true;
                // The private members are reached by reflection, so any renamed member throws into
                // the catch block, which logs and falls back to the original.
                if ((bool)AccessTools.Method(typeof(IsolateRoom), "get_IsWorkAllocated").Invoke(__instance, null))
                    AccessTools.Method(typeof(IsolateRoom), "CheckWorkerMoving").Invoke(__instance, null);
                foreach (MaskableGraphic graphic in __instance.ColorSetted)
                    graphic.color = __instance.RoomColor;
                if ((bool)AccessTools.Method(typeof(IsolateRoom), "get_OvelrayEnable").Invoke(__instance, null) || (bool)AccessTools.Method(typeof(IsolateRoom), "IsKitReturnning").Invoke(__instance, null))
                {
                    if (!__instance.OverlayImage.gameObject.activeInHierarchy)
                        __instance.OverlayImage.gameObject.SetActive(true);
                    AccessTools.Method(typeof(IsolateRoom), "CheckOverlay").Invoke(__instance, null);
                }
                else if (__instance.OverlayImage.gameObject.activeInHierarchy) __instance.OverlayImage.gameObject.SetActive(false);
                if ((bool)AccessTools.Field(typeof(IsolateRoom), "_checkCumlatvieCubeCount").GetValue(__instance))
                    __instance.CumlativeCubeCount.text = __instance.TargetUnit.model.GetCurrentCumlatvieCube().ToString();
                AccessTools.Method(typeof(IsolateRoom), "CheckMaxworkCount").Invoke(__instance, null);
                if (!(bool)AccessTools.Field(typeof(IsolateRoom), "nameEntered").GetValue(__instance))
                {
                    if (!(bool)AccessTools.Method(typeof(IsolateRoom), "get_IsWorking").Invoke(__instance, null))
                    {
                        // Escaped creatures get the red counter colours and the escape cube
                        // sprite. Otherwise the normal name and cube colours are restored.
                        if (__instance.TargetUnit.model.IsEscapedOnlyEscape())
                        {
                            __instance.CreatureName.color = Color.black;
                            __instance.CreatureNameImage.color = __instance.CounterColor_Red;
                            __instance.CurrentWorkCubeFill.color = __instance.CounterColor_Red;
                            __instance.CurrentWorkCubeText.color = Color.black;
                            __instance.CumlativeCubeImage.sprite = __instance.EscapeCubeSprite;
                            __instance.CumlativeCubeCount.color = Color.black;
                        }
                        else
                        {
                            __instance.CreatureName.color = __instance.CounterColor_Normal;
                            __instance.CreatureNameImage.color = __instance.NameTextureColor;
                            __instance.CurrentWorkCubeFill.color = __instance.NameTextureColor;
                            __instance.CurrentWorkCubeText.color = __instance.NameTextColor;
                            __instance.CumlativeCubeImage.sprite = __instance.NormalCubeSprite;
                            __instance.CumlativeCubeCount.color = __instance.CounterColor_Red;
                        }
                    }
                }
                // This is the same switch to the custom overload UI as in IsolateRoom_Update_Post,
                // repeated here because the original update is skipped.
                var component = __instance.GetComponent<ImagSkyOverloadUI>();
                if (component != null && model.isOverloaded != component.isActivated)
                {
                    __instance.overloadUI.SetActive(false);
                    __instance.overloadUI.enabled = false;
                    if (__instance.binahOverloadUI != null)
                    {
                        __instance.binahOverloadUI.SetActive(false);
                        __instance.binahOverloadUI.enabled = false;
                    }
                    component.enabled = true;
                    component.overloadType = model.overloadType;
                    component.SetActive(model.isOverloaded);
                }
                if (component != null && component.isActivated)
                    component.SetTimer(model.currentOverloadMaxTime - model.overloadTimer, model.currentOverloadMaxTime);
                return false;
            }
            catch (Exception ex)
            {
                File.WriteAllText(Application.dataPath + "/BaseMods/ZALVEBEXImSHPODerror.txt", ex.Message + Environment.NewLine + ex.StackTrace);
                return true;
            }
        }
        /// <summary>
        /// Lets skyInstance act on every parameterless overload activation before the original
        /// runs. The original runs whatever the result.
        /// </summary>
        public static void ActivateOverload_0_Pre()
        {
            if (skyInstance != null)
                skyInstance.ActivateOverload();
        }
        /// <summary>
        /// Re-calls ActivateOverload with 106236 appended to the ignored ids, for example {5}
        /// becomes {5, 106236}. That nested call finds the id and passes through to the original.
        /// </summary>
        public static bool ActivateOverload_1_Pre(CreatureOverloadManager __instance, int overloadCount, OverloadType type, float overloadTime, bool ignoreWork = false, bool ignoreBossReward = false, bool ignoreDefaultOverload = false, params long[] ignoredCreatureMetaId)
        {
            if (ignoredCreatureMetaId.Contains(106236)) return true;
            long[] a = new long[ignoredCreatureMetaId.Length+1];
            ignoredCreatureMetaId.CopyTo(a, 0);
            a[ignoredCreatureMetaId.Length] = 106236;
            __instance.ActivateOverload(overloadCount, type, overloadTime, ignoreWork, ignoreBossReward, ignoreDefaultOverload, a);
            return false;
        }
        /// <summary>
        /// Tests opcode c against slot i of an eight-step pattern made of two repeats of load
        /// local, load field, load constant, branch-if-equal. Any i above 8 never matches.
        /// </summary>
        public static bool CheckILCode(OpCode c, int i)
        {
            if (i > 8) return false;
            // Maps i to its slot within the four-step block, so 5 maps to 1 and 8 maps to 4.
            switch ((i - 1) % 4 + 1)
            {
                case 1:
                    return c == OpCodes.Ldloc || c==OpCodes.Ldloc_S || c == OpCodes.Ldloc_0 || c == OpCodes.Ldloc_1 || c == OpCodes.Ldloc_2 || c == OpCodes.Ldloc_3;
                case 2:
                    return c == OpCodes.Ldfld;
                case 3:
                    return c == OpCodes.Ldc_I4 || c==OpCodes.Ldc_I8;
                case 4:
                    return c == OpCodes.Beq || c == OpCodes.Beq_S;
                default:
                    return false;
            }
        }
        /// <summary>
        /// True when c loads the constant v as an int32 or as an int64.
        /// </summary>
        public static bool CheckLoadNumber(CodeInstruction c, int v)
        {
            return (c.opcode == OpCodes.Ldc_I4 && (int)c.operand == v) || (c.opcode == OpCodes.Ldc_I8 && (long)c.operand == v);
        }
        /// <summary>
        /// Finds two consecutive field-equals-constant checks, where the last constant is 100024.
        /// After the final branch, it inserts a copy of the second check comparing against 106236
        /// instead, which branches to the same target.
        /// </summary>
        public static IEnumerable<CodeInstruction> ActivateOverload_1_Trans(IEnumerable<CodeInstruction> instructions)
        {
            var arr = instructions.ToArray();
            int p=-1;
            // Gives failure links 0 for steps 1 to 4 and i minus 4 for steps 5 to 7. After
            // mismatching inside the second check, matching resumes from the first. For example,
            // fallback[6] is 2.
            for (int i = 1; i <= 7; i++)
                fallback[i] = Math.Max(0, i - 4);
            fallback[8] = 0;
            var matchedCheck = new List<CodeInstruction>();
            for (int i = 1, j = 0; i <= arr.Length; i++)
            {
                // Conv_I8 is skipped, so a constant that is widened before the compare still
                // counts as one pattern step.
                if (arr[i-1].opcode == OpCodes.Conv_I8) continue;
                // The slots have disjoint opcode sets, so the second loop advances j by at most
                // one step per instruction. After a full match at 8, the next instruction always
                // falls back to 0.
                while (j > 0 && !CheckILCode(arr[i - 1].opcode, j + 1))
                    j = fallback[j];
                while (CheckILCode(arr[i - 1].opcode, j + 1))
                    j++;
                // The compared constant sits just before the branch, or two before when a Conv_I8
                // sits between them.
                if (j == 8 && (CheckLoadNumber(arr[i-2], 100024) || CheckLoadNumber(arr[i-3], 100024) && arr[i-2].opcode==OpCodes.Conv_I8))
                {
                    transSucc = true;
                    // Copies the second check, four instructions or five with the Conv_I8. p
                    // becomes the branch's index, so with several matches the last one decides p.
                    for (int it = i - (arr[i-2].opcode == OpCodes.Conv_I8 ? 5 : 4); it < i; it++)
                        matchedCheck.Add(arr[it]);
                    p = i-1;
                }
            }
            // With no match, the instructions are returned unchanged and transSucc stays false.
            if (p < 0)
            {
                foreach (CodeInstruction inst in instructions)
                    yield return inst;
            }
            else
            {
                int index = -1;
                foreach (CodeInstruction inst in instructions)
                {
                    yield return inst;
                    if (++index == p)
                    {
                        foreach (CodeInstruction i in matchedCheck)
                        {
                            // Each copied instruction keeps its opcode and operand, except that
                            // 100024 becomes 106236, typed as long when the opcode is Ldc_I8.
                            yield return new CodeInstruction(i.opcode, CheckLoadNumber(i, 100024) ? (i.opcode == OpCodes.Ldc_I8 ? (object)106236L : 106236) : i.operand);
                        }
                    }
                }
            }
            yield break;
        }
        /// <summary>
        /// Replaces cube gains for creature 106236 with a scaled value added straight to
        /// observeInfo.cubeNum. Other creatures run the original.
        /// </summary>
        public static bool AddCreatureSuccessCube_Pre(CreatureModel __instance, int count)
		{
            if (__instance.metadataId == 106236)
            {
				int actualCount = count;
				// Example: count 4 with Malkut's boss mission done gives 4 + (int)max(1, 1.5) = 5.
				// Then 5^1.5 / 5 is about 2.24, so 2 is added. Without that mission, 8/5 truncates
				// to 1.
				if (MissionManager.instance.ExistsFinishedBossMission(SefiraEnum.MALKUT))
					actualCount += (int)Mathf.Max(1f, actualCount * 0.25f + 0.5f);
                // Any positive count adds at least 1. A count of 0 with no Malkut bonus adds 0.
                if (actualCount > 0)
                    actualCount = Math.Max(1, (int)(Math.Pow(actualCount, 1.5) / 5.0));
                __instance.observeInfo.cubeNum += actualCount;
                return false;
            }
            return true;
        }
    }
}
