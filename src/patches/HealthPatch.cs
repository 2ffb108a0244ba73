/*
 * Harmony postfix on the default max hit points calculation. At the two hardest difficulty levels,
 * a hero of the player's clan or companions who has fallen at least once in missions gets an extra
 * labelled entry in the explained hit point total.
 */
using System;
using HarmonyLib;
using RestoreLordTroops.behaviors;
using RestoreLordTroops.mcm;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace RestoreLordTroops.patches
{
    [HarmonyPatch(typeof(DefaultCharacterStatsModel), "MaxHitpoints")]
    internal static class HealthPatch
    {
        
        private static bool ShouldApplyHealthIncrease(CharacterObject character, int killCount)
        {
            return character != null && character.HeroObject != null && !killCount.Equals(null) && Helper.IsPlayerClanCompanion(character.HeroObject);
        }

        public static void Postfix(CharacterObject character, bool includeDescriptions, ref ExplainedNumber __result)
        {
            // GetValue returns 0 when the character has no hero, so non-hero characters never get
            // the entry.
            var killCount = RestoreLordSettings.KilledCount.GetValue(character?.HeroObject?.StringId);
            if (killCount > 0 && RestoreLordTroopsBehavior.ShouldApplyMostDifficult() && ShouldApplyHealthIncrease(character, killCount))
            {
                __result.Add(0f, new TextObject("战败惩罚"));
            }
        }
    }
}
