/*
 * Harmony 1's API as the mod calls it (namespace Harmony), written as a thin layer over
 * Lib.Harmony 2 (namespace HarmonyLib), which does the patching. A transpiler written against this
 * CodeInstruction runs unchanged: Lib.Harmony copies its own instructions into this class by the
 * field names opcode, operand, labels and blocks, and back again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Harmony
{
    public class HarmonyInstance
    {
        private readonly HarmonyLib.Harmony harmony;

        private HarmonyInstance(string id)
        {
            harmony = new HarmonyLib.Harmony(id);
        }

        public static HarmonyInstance Create(string id)
        {
            return new HarmonyInstance(id);
        }

        public void Patch(MethodBase original, HarmonyMethod prefix = null, HarmonyMethod postfix = null, HarmonyMethod transpiler = null)
        {
            harmony.Patch(original, ToHarmonyLib(prefix), ToHarmonyLib(postfix), ToHarmonyLib(transpiler));
        }

        private static HarmonyLib.HarmonyMethod ToHarmonyLib(HarmonyMethod method)
        {
            return method == null ? null : new HarmonyLib.HarmonyMethod(method.method);
        }
    }

    public class HarmonyMethod
    {
        public MethodInfo method;

        public HarmonyMethod(MethodInfo method)
        {
            this.method = method;
        }
    }

    public static class AccessTools
    {
        public static BindingFlags all = HarmonyLib.AccessTools.all;

        public static MethodInfo Method(Type type, string name, Type[] parameters = null)
        {
            return HarmonyLib.AccessTools.Method(type, name, parameters);
        }

        public static FieldInfo Field(Type type, string name)
        {
            return HarmonyLib.AccessTools.Field(type, name);
        }
    }

    public class CodeInstruction
    {
        public OpCode opcode;
        public object operand;
        public List<Label> labels = new List<Label>();
        public List<HarmonyLib.ExceptionBlock> blocks = new List<HarmonyLib.ExceptionBlock>();

        public CodeInstruction(OpCode opcode, object operand = null)
        {
            this.opcode = opcode;
            this.operand = operand;
        }
    }
}
