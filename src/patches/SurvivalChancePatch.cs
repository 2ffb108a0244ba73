/*
 * Harmony postfix on the default survival chance. At the two hardest difficulty levels, for
 * parties with an owner, it divides the survival chance of a non-hero troop by the difficulty
 * index plus one.
 */
using HarmonyLib;
using RestoreLordTroops.behaviors;
using RestoreLordTroops.mcm;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;

namespace RestoreLordTroops.patches
{
    [HarmonyPatch(typeof(DefaultPartyHealingModel), "GetSurvivalChance")]
    public static class SurvivalChancePatch
    {
        public static void Postfix(PartyBase party, CharacterObject character, DamageTypes damageType, bool canDamageKillEvenIfBlunt, PartyBase enemyParty, ref float __result)
        {
            if (party?.Owner == null || !RestoreLordTroopsBehavior.ShouldApplyMostDifficult())
                return;

            if (character.IsHero)
            {
                var killedCount = RestoreLordSettings.KilledCount.GetValue(character.HeroObject?.StringId);
                var penalty = 0f * killedCount;
                __result -= penalty;
                return;
            }

            // For example, a 0.8 chance becomes 0.2 at index 3 and 0.16 at index 4; heroes return
            // above and never reach this division.
            __result /= RestoreLordTroopsBehavior.DifficultyIndex + 1;
        }
    }
}
