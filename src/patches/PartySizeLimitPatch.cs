/*
 * Harmony postfix that raises party size limits by the player's mission kill count divided by the
 * current difficulty's rate. At the two hardest levels only parties at war with the player are
 * raised.
 */
using HarmonyLib;
using RestoreLordTroops.behaviors;
using RestoreLordTroops.mcm;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;

namespace RestoreLordTroops.patches
{
    [HarmonyPatch(typeof(DefaultPartySizeLimitModel), "GetPartyMemberSizeLimit")]
    internal class PartySizeLimitPatch
    {
        /// <summary>
        /// The divisor of the difficulty selected now, read on each call.
        /// </summary>
        private static int KillRate => RestoreLordTroopsBehavior.PartyLimitRate[RestoreLordTroopsBehavior.DifficultyIndex];

        public static void Postfix(PartyBase party, bool includeDescriptions, ref ExplainedNumber __result)
        {
            if (party?.Owner?.Clan == null)
                return;

            if (RestoreLordTroopsBehavior.ShouldApplyMostDifficult() && !RestoreLordTroopsBehavior.IsEnemy(party.MobileParty))
                return;

            RestoreLordSettings.KillCount.TryGetValue(Hero.MainHero.StringId, out int killCount);
            if (killCount <= 0)
                return;

            // This is integer division: 120 kills at index 1 add 120 / 30 = 4, while 29 kills add
            // nothing.
            __result.Add(killCount / KillRate);
        }
    }
}
