/*
 * Replaces the game's daily prisoner escape check with a copy whose final roll is scaled by
 * difficulty. The nested Harmony prefix runs DailyHeroTick and returns false, so the original
 * method never runs. The chance starts at 0.04 and is changed by the captor's size and owner, then
 * by governor, prisoner and captor-party perks. The escape roll is then divided by the difficulty
 * index plus one.
 */
using HarmonyLib;
using Helpers;
using RestoreLordTroops.behaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace RestoreLordTroops.patches
{
    public class PrisonPatch
    {
        [HarmonyPatch(typeof(PrisonerReleaseCampaignBehavior), "DailyHeroTick")]
        public class SkipDailyHeroTick
        {
            public static bool Prefix(Hero hero)
            {
                DailyHeroTick(hero);
                return false;
            }
        }

        public static void DailyHeroTick(Hero hero)
        {
            if (!hero.IsPrisoner || hero.PartyBelongedToAsPrisoner == null || hero == Hero.MainHero) return;
            float escapeChance = 0.04f;
            // A mobile captor with fewer healthy members is easier to escape. The factor is 5
            // minus the fourth root of at most 81 members: 16 members give 5 - 2 = 3, making the
            // chance 0.12, while 81 or more give 2, making it 0.08.
            if (hero.PartyBelongedToAsPrisoner.IsMobile &&
                hero.PartyBelongedToAsPrisoner.MobileParty.CurrentSettlement == null)
                escapeChance *= 5f - MathF.Pow(MathF.Min(81, hero.PartyBelongedToAsPrisoner.NumberOfHealthyMembers), 0.25f);
            // The chance is halved unless the prisoner is held by the player's main party, in a
            // settlement owned by the player's clan, or by a party inside such a settlement.
            if (hero.PartyBelongedToAsPrisoner != PartyBase.MainParty &&
                ((!hero.PartyBelongedToAsPrisoner.IsSettlement ||
                  hero.PartyBelongedToAsPrisoner.Settlement.OwnerClan != Clan.PlayerClan) &&
                 (!hero.PartyBelongedToAsPrisoner.IsMobile ||
                  hero.PartyBelongedToAsPrisoner.MobileParty.CurrentSettlement == null ||
                  hero.PartyBelongedToAsPrisoner.MobileParty.CurrentSettlement.OwnerClan != Clan.PlayerClan)))
                escapeChance *= 0.5f;
            ExplainedNumber explainedNumber = new ExplainedNumber(escapeChance);
            if (hero.PartyBelongedToAsPrisoner.IsSettlement && hero.PartyBelongedToAsPrisoner.Settlement.Town != null &&
                hero.PartyBelongedToAsPrisoner.Settlement.Town.Governor != null)
            {
                // Only towns reach the first two governor perks, while both towns and castles
                // reach DungeonArchitect.
                var town = hero.PartyBelongedToAsPrisoner.Settlement.Town;
                if (hero.PartyBelongedToAsPrisoner.Settlement.IsTown)
                {
                    if (town.Governor.GetPerkValue(DefaultPerks.Riding.MountedPatrols))
                        explainedNumber.AddFactor(DefaultPerks.Riding.MountedPatrols.SecondaryBonus,
                            DefaultPerks.Riding.MountedPatrols.Description);
                    if (town.Governor.GetPerkValue(DefaultPerks.Roguery.SweetTalker))
                        explainedNumber.AddFactor(DefaultPerks.Roguery.SweetTalker.SecondaryBonus,
                            DefaultPerks.Roguery.SweetTalker.Description);
                }

                if (hero.PartyBelongedToAsPrisoner.Settlement.IsTown ||
                    hero.PartyBelongedToAsPrisoner.Settlement.IsCastle)
                    if (town.Governor.GetPerkValue(DefaultPerks.Engineering.DungeonArchitect))
                        explainedNumber.AddFactor(DefaultPerks.Engineering.DungeonArchitect.SecondaryBonus,
                            DefaultPerks.Engineering.DungeonArchitect.Description);
            }

            if (hero.PartyBelongedToAsPrisoner.IsMobile)
            {
                // When a mobile party holds the prisoner, the prisoner's own FleetFooted perk and
                // the captor party's MountedPatrols and RansomBroker perks adjust the chance.
                if (hero.GetPerkValue(DefaultPerks.Roguery.FleetFooted))
                    explainedNumber.AddFactor(DefaultPerks.Roguery.FleetFooted.SecondaryBonus);
                if (hero.PartyBelongedToAsPrisoner.MobileParty.HasPerk(DefaultPerks.Riding.MountedPatrols))
                    PerkHelper.AddPerkBonusForParty(DefaultPerks.Riding.MountedPatrols,
                        hero.PartyBelongedToAsPrisoner.MobileParty, true, ref explainedNumber);
                if (hero.PartyBelongedToAsPrisoner.MobileParty.HasPerk(DefaultPerks.Roguery.RansomBroker))
                    PerkHelper.AddPerkBonusForParty(DefaultPerks.Roguery.RansomBroker,
                        hero.PartyBelongedToAsPrisoner.MobileParty, false, ref explainedNumber);
            }
            if (hero.PartyBelongedToAsPrisoner.IsMobile && hero.PartyBelongedToAsPrisoner.MobileParty.HasPerk(DefaultPerks.Scouting.KeenSight, true))
            {
                PerkHelper.AddPerkBonusForParty(DefaultPerks.Scouting.KeenSight, hero.PartyBelongedToAsPrisoner.MobileParty, false, ref explainedNumber);
            }
            // The roll doubles the chance and divides it by DifficultyIndex + 1, so a 0.06 chance
            // gives 0.12 at index 0 and 0.024 at index 4.
            if (MBRandom.RandomFloat < explainedNumber.ResultNumber * 2 / (RestoreLordTroopsBehavior.DifficultyIndex + 1))
                EndCaptivityAction.ApplyByEscape(hero);
        }
    }
}
