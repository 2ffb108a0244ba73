/*
 * Harmony prefix on CalculateAILevel that sets every agent's AI level to 1 and returns false, so
 * the original calculation and the skill level passed in are ignored.
 */
using HarmonyLib;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using static TaleWorlds.MountAndBlade.AgentStatCalculateModel;

namespace RestoreLordTroops.patches
{
    [HarmonyPatch]
    public class ReduceAIMaxLevel
    {
        [HarmonyPrefix]
        [HarmonyPatch(typeof(AgentStatCalculateModel), "CalculateAILevel")]
        public static bool OverrideAILevelCalculation(ref AgentStatCalculateModel __instance, ref float __result, Agent agent, int relevantSkillLevel)
        {
            __result = 1f;
            return false;
        }
    }
}
