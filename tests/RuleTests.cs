/*
 * Checks the limits of the same features: the cases where the shop, the refill, the battle
 * counters, the party size bonus, the survival and hit point penalties and the escape chance must
 * not act, or must act less. A second Mod.Start inside a test throws away the first world and
 * resets the counters. Party builds extra parties for these cases, and Lower compares two sampled
 * escape rates.
 */
using System.Linq;
using RestoreLordTroops.Example;
using RestoreLordTroops.mcm;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace RestoreLordTroops.Tests
{
    public class RuleTests
    {
        private static MobileParty Party(World world, string ownerId, Clan clan, int troops)
        {
            // The owner hero's id and name are both ownerId, and he takes the lord's culture, so a
            // refill would use the same template as the lord's; the clan may be null.
            var party = new MobileParty(new Hero(ownerId, ownerId) {Clan = clan, Culture = world.Lord.Culture});
            party.Party.AddElementToMemberRoster(world.Soldier, troops, false);
            return party;
        }

        /// <summary>
        /// Asks for the first rate to be below three quarters of the second, a margin over the
        /// noise of 4000 rolls. For example, 0.1 against 0.2 passes, but 0.16 against 0.2 fails
        /// because the bound is 0.15.
        /// </summary>
        private static void Lower(double lower, double higher) => Assert.True(lower < higher * 0.75, $"{lower} vs {higher}");

        [Fact]
        public void ShopRefusesAtWarRestocksPerTownAndNeedsItsList()
        {
            var world = Mod.Start(0);
            // A well-formed rc_items.xml must load without any error text.
            Assert.DoesNotContain("Error", Mod.Output.ToString());
            // Handing the town to the lord's clan and putting that clan at war with the player's
            // makes the shop refuse.
            world.Town.OwnerClan = world.LordClan;
            DeclareWarAction.Apply(world.LordClan, world.PlayerClan);
            Settlement.CurrentSettlement = world.Town;
            var option = world.Starter.GetMenuOptions("town").Single();
            var args = new MenuCallbackArgs();
            // The option still shows, but it is disabled and explains why in its tooltip.
            Assert.True(option.OnCondition(args));
            Assert.False(args.IsEnabled);
            Assert.NotNull(args.Tooltip);
            // The consequence is run anyway, then again in another town, and the output must end
            // with an empty listing for Sargot.
            option.OnConsequence(args);
            Settlement.CurrentSettlement = new Settlement("Sargot") {Town = new Town()};
            option.OnConsequence(args);
            Assert.EndsWith("Trade screen in Sargot:\n", Mod.Output.ToString());
            // A missing file (null writes none) and a truncated one must both print the read
            // error. The shop then moves nothing, so all three stacks stay in the town.
            foreach (var items in new[] {null, "<Items><Item"})
            {
                world = Mod.Start(0, items);
                Assert.Contains("Error reading XML file", Mod.Output.ToString());
                Settlement.CurrentSettlement = world.Town;
                world.Starter.GetMenuOptions("town").Single().OnConsequence(new MenuCallbackArgs());
                Assert.Equal(3, world.Town.ItemRoster.Count());
            }
        }

        [Fact]
        public void RefillSkipsPlayerUnreleasedFullStoppedAndNonEnemies()
        {
            var world = Mod.Start(0);
            // A party of the lord's clan that was never released keeps its 5 troops after a tick.
            var neverReleased = Party(world, "never_released", world.LordClan, 5);
            var atShare = Party(world, "at_share", world.LordClan, 20);
            // A released party that already holds 20 troops is not refilled.
            Mod.Release(atShare.Owner);
            // The player, given the lord's culture and 5 troops and then released, must still not
            // be refilled.
            world.Player.Culture = world.Lord.Culture;
            world.PlayerParty.Party.MemberRoster[world.Soldier] = 5;
            Mod.Release(world.Player);
            CampaignEvents.DailyTickEvent.Invoke();
            Assert.Equal(5, neverReleased.Party.NumberOfAllMembers);
            Assert.Equal(20, atShare.Party.NumberOfAllMembers);
            Assert.Equal(5, world.PlayerParty.Party.NumberOfAllMembers);
            Mod.Release(world.Lord);
            // With campaign time stopped, the daily tick must not refill even the released lord.
            Campaign.Current.TimeControlMode = CampaignTimeControlMode.Stop;
            CampaignEvents.DailyTickEvent.Invoke();
            Assert.Equal(5, world.LordParty.Party.NumberOfAllMembers);

            world = Mod.Start(4);
            // On tier 4 this party of 81 counts as too full and is not refilled.
            var aboveEightyPercent = Party(world, "above_80", world.LordClan, 81);
            // Of these two new clans, only the one at war with the player's clan is refilled on
            // tier 4, and the neutral one keeps its 5.
            var neutral = Party(world, "neutral", new Clan(), 5);
            var clanEnemy = Party(world, "clan_enemy", new Clan(), 5);
            DeclareWarAction.Apply(clanEnemy.Owner.Clan, world.PlayerClan);
            foreach (var party in new[] {aboveEightyPercent, neutral, clanEnemy, world.LordParty})
                Mod.Release(party.Owner);
            CampaignEvents.DailyTickEvent.Invoke();
            Assert.Equal(81, aboveEightyPercent.Party.NumberOfAllMembers);
            Assert.Equal(5, neutral.Party.NumberOfAllMembers);
            Assert.True(clanEnemy.Party.NumberOfAllMembers > 5);
            // The lord's party is refilled on tier 4 as well.
            Assert.True(world.LordParty.Party.NumberOfAllMembers > 5);
        }

        [Fact]
        public void BattleCountsNeedAClanHeroKillingAnEnemyHuman()
        {
            var world = Mod.Start(0);
            var mission = world.StartMission();
            var companion = new Agent {Character = world.Companion.CharacterObject};
            // None of these removals may count. The companion dies with no killer. A side 0
            // soldier shares the companion's side, since the stub compares Side only. A side 1
            // agent is not human. The lord is killed by a plain soldier, not a clan hero.
            World.RemoveAgent(mission, companion, null);
            World.RemoveAgent(mission, new Agent {Character = world.Soldier}, companion);
            World.RemoveAgent(mission, new Agent {Character = world.Soldier, Side = 1, IsHuman = false}, companion);
            World.RemoveAgent(mission, new Agent {Character = world.Lord.CharacterObject, Side = 1},
                new Agent {Character = world.Soldier});
            Assert.Empty(RestoreLordSettings.KillCount);
            Assert.Empty(RestoreLordSettings.KilledCount);
        }

        [Fact]
        public void PartySizeBonusNeedsEnoughKillsAndOnHardTiersAnEnemy()
        {
            var world = Mod.Start(0);
            // At 49 kills the lord's limit stays at the base of 100, while 120 kills on tier 0
            // give 102.
            RestoreLordSettings.KillCount["main_hero"] = 49;
            Assert.Equal(100, world.LordParty.Party.PartySizeLimit);
            world = Mod.Start(3);
            // On tier 3 the same 120 kills give the lord 124, while the player's own party, not an
            // enemy, stays at 100.
            RestoreLordSettings.KillCount["main_hero"] = 120;
            Assert.Equal(124, world.LordParty.Party.PartySizeLimit);
            Assert.Equal(100, world.PlayerParty.Party.PartySizeLimit);
        }

        [Fact]
        public void SurvivalAndHitPointsUnchangedOnEasyTiersForHeroesAndWithoutDeaths()
        {
            var world = Mod.Start(2);
            RestoreLordSettings.KilledCount["companion"] = 1;
            var models = Campaign.Current.Models;
            // Tier 2 leaves a soldier's survival at 0.5 and adds no hit point lines, even after
            // the companion's death.
            Assert.Equal(0.5f, models.PartyHealingModel.GetSurvivalChance(world.PlayerParty.Party, world.Soldier, DamageTypes.Cut, false));
            Assert.Empty(models.CharacterStatsModel.MaxHitpoints(world.Companion.CharacterObject).Lines);
            world = Mod.Start(4);
            RestoreLordSettings.KilledCount["companion"] = 1;
            models = Campaign.Current.Models;
            // On tier 4 the survival cut skips heroes, so the companion keeps 0.5.
            Assert.Equal(0.5f, models.PartyHealingModel.GetSurvivalChance(world.PlayerParty.Party,
                world.Companion.CharacterObject, DamageTypes.Cut, false));
            // The player has no recorded death, so his hit points get no penalty line.
            Assert.Empty(models.CharacterStatsModel.MaxHitpoints(world.Player.CharacterObject).Lines);
        }

        [Fact]
        public void EscapeChanceFollowsCaptivityGuardsPlaceAndTier()
        {
            var world = Mod.Start(0);
            // No roll may escape when the lord is not a prisoner, when no party holds him, or when
            // the prisoner is the player.
            Assert.Equal(0, Mod.EscapeRate(world.Lord, world.PlayerParty.Party, false));
            Assert.Equal(0, Mod.EscapeRate(world.Lord, null));
            Assert.Equal(0, Mod.EscapeRate(world.Player, world.LordParty.Party));
            // 81 guards must make escape clearly rarer than one guard.
            Lower(Mod.EscapeRate(world.Lord, Party(world, "many_guards", null, 81).Party),
                Mod.EscapeRate(world.Lord, Party(world, "one_guard", null, 1).Party));
            // This rate is kept from tier 0 for the last check, after the restart at tier 4.
            var inPlayersParty = Mod.EscapeRate(world.Lord, world.PlayerParty.Party);
            // Another party with the same 20 troops must hold the lord better than the player's
            // own party, so only the holder's owner differs.
            Lower(Mod.EscapeRate(world.Lord, Party(world, "other_guards", null, 20).Party), inPlayersParty);
            // A keep of another clan must hold him better than one owned by the player's clan.
            Lower(Mod.EscapeRate(world.Lord, new PartyBase(new Settlement("Other keep"))),
                Mod.EscapeRate(world.Lord, new PartyBase(new Settlement("Keep") {OwnerClan = world.PlayerClan})));
            world = Mod.Start(4);
            // Tier 4 must lower the chance in the player's party below the tier 0 rate.
            Lower(Mod.EscapeRate(world.Lord, world.PlayerParty.Party), inPlayersParty);
        }
    }
}
