/*
 * Checks the mod's main features end to end through the Mod helper. Each test starts a fresh
 * campaign with Mod.Start at a chosen tier, then fires what the game would fire (menu options, the
 * daily tick, agent removals in a mission, save and load). It then checks rosters, the static
 * counters in RestoreLordSettings and the console text captured in Mod.Output. Start loads empty
 * saved data and redirects the console, so every test but the first calls it; the first only looks
 * at the module that Mod's static constructor loads once.
 */
using System.Collections.Generic;
using System.Linq;
using MCM.Abstractions.Base.Global;
using MCM.Common;
using RestoreLordTroops.behaviors;
using RestoreLordTroops.Example;
using RestoreLordTroops.mcm;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace RestoreLordTroops.Tests
{
    public class JobTests
    {
        [Fact]
        public void LoadingTheNamedClassPatchesTheGame()
        {
            // The stub model alone would give 30 / 300 = 0.1, so getting 1 shows that the loaded
            // module's patch took over the result.
            Assert.Equal("RestoreLordTroops.MySubModule", Mod.Module.GetType().FullName);
            Assert.Equal(1f, new AgentStatCalculateModel().CalculateAILevel(new Agent(), 30));
        }

        [Fact]
        public void ChoosingATierInTheMenuSetsTheDifficulty()
        {
            // Tier 3 is picked the way a player picks it in the settings menu. The first property
            // of the first group is that five-choice dropdown, and the chosen index must reach the
            // behaviour's static field.
            Mod.Start(3);
            var property = FluentGlobalSettings.Registered["RestoreLordTroops"].Definition.Groups[0].Properties[0];
            Assert.Equal(5, ((Dropdown<string>) property.Ref.Value).Count);
            Assert.Equal(3, RestoreLordTroopsBehavior.DifficultyIndex);
        }

        [Fact]
        public void OnlyACampaignGetsTheBehaviours()
        {
            var world = Mod.Start(0);
            // A campaign start adds exactly the shop behaviour and the refill behaviour, in that
            // order.
            Assert.Equal(new[] {typeof(RcShopBehavior), typeof(RestoreLordTroopsBehavior)},
                world.Starter.Behaviors.Select(b => b.GetType()));
            // A game whose type is a plain GameType rather than a campaign goes through the same
            // module hook on a fresh starter and must leave it empty.
            var starter = new CampaignGameStarter();
            Mod.Module.OnGameStart(new Game {GameType = new GameType()}, starter);
            Assert.Empty(starter.Behaviors);
        }

        [Fact]
        public void ShopMovesListedItemsFromTheMarketAndOpensTrade()
        {
            var world = Mod.Start(0);
            // The menu option reads the current settlement, so it is set before the condition
            // runs.
            Settlement.CurrentSettlement = world.Town;
            var option = Assert.Single(world.Starter.GetMenuOptions("town"));
            var args = new MenuCallbackArgs();
            // With no war between the town's owner and the player, the option shows and is
            // enabled.
            Assert.True(option.OnCondition(args));
            Assert.True(args.IsEnabled);
            option.OnConsequence(args);
            // Of the town's stock only bread stays. The two ids in Mod.Items are taken out, while
            // the Item with no id matches nothing, and each moved item is listed on the trade
            // screen with its count.
            Assert.Equal(new[] {"bread"}, world.Town.ItemRoster.Select(e => e.EquipmentElement.Item.StringId));
            Assert.EndsWith("Trade screen in Pravend:\n  rc_sword x2\n  rc_helm x2\n", Mod.Output.ToString());
        }

        [Fact]
        public void ReleasedLordIsRefilledOnceFromHisTemplate()
        {
            var world = Mod.Start(0);
            // An escape marks the lord as released, and the next daily tick refills his party from
            // his culture's default template.
            Mod.Release(world.Lord);
            CampaignEvents.DailyTickEvent.Invoke();
            var roster = world.LordParty.Party.MemberRoster;
            // The refilled size must fall between 6 and 20, and the output must report each
            // template stack with the exact count the roster now holds.
            Assert.InRange(world.LordParty.Party.NumberOfAllMembers, 6, 20);
            foreach (var stack in world.Lord.Culture.DefaultPartyTemplate.Stacks)
                Assert.Contains($"Lord的部队恢复了{roster[stack.Character]}个{stack.Character.Name}", Mod.Output.ToString());
            // Emptying the roster and ticking again checks that one release gives one refill: the
            // party stays at 0.
            roster.Clear();
            CampaignEvents.DailyTickEvent.Invoke();
            Assert.Equal(0, world.LordParty.Party.NumberOfAllMembers);
        }

        [Fact]
        public void SaveAndLoadKeepFlagsAndCounters()
        {
            var world = Mod.Start(0);
            Mod.Release(world.Lord);
            // The counters are static dictionaries keyed by hero id, and values set here must come
            // back after the round trip through the store.
            RestoreLordSettings.KillCount["main_hero"] = 7;
            RestoreLordSettings.KilledCount["companion"] = 2;
            var store = world.SaveAndLoad();
            Assert.Equal(7, RestoreLordSettings.KillCount["main_hero"]);
            Assert.Equal(2, RestoreLordSettings.KilledCount["companion"]);
            Dictionary<string, bool> released = null;
            // The release flags are read straight from the store under their save key, keyed by
            // hero id.
            store.SyncData("IsReleaseDict", ref released);
            Assert.True(released["lord"]);
        }

        [Fact]
        public void BattleCountsClanKillsAndDeaths()
        {
            var world = Mod.Start(0);
            var mission = world.StartMission();
            var companion = new Agent {Character = world.Companion.CharacterObject};
            // The first agent passed is the one removed and the second is the one who removed it.
            // Here the companion kills an enemy on side 1, then an enemy soldier kills the
            // companion.
            World.RemoveAgent(mission, new Agent {Character = world.Soldier, Side = 1}, companion);
            World.RemoveAgent(mission, companion, new Agent {Character = world.Soldier, Side = 1});
            // The companion's kill is counted under main_hero, while the death is counted under
            // the companion's own id.
            Assert.Equal(1, RestoreLordSettings.KillCount["main_hero"]);
            Assert.Equal(1, RestoreLordSettings.KilledCount["companion"]);
        }

        [Fact]
        public void KillsRaiseThePartySizeLimit()
        {
            var world = Mod.Start(0);
            RestoreLordSettings.KillCount["main_hero"] = 120;
            // At 120 kills the lord's limit goes from the base of 100 (kept at 49 kills in
            // RuleTests) to 102.
            Assert.Equal(102, world.LordParty.Party.PartySizeLimit);
        }

        [Fact]
        public void HardTiersDivideSoldiersSurvival()
        {
            var world = Mod.Start(4);
            // Tier 4 must cut a soldier's survival chance to 0.1, a fifth of the 0.5 that tier 2
            // leaves unchanged, compared to four decimals.
            Assert.Equal(0.1f, Campaign.Current.Models.PartyHealingModel.GetSurvivalChance(world.PlayerParty.Party,
                world.Soldier, DamageTypes.Cut, false), 4);
        }

        [Fact]
        public void HardTiersMarkHitPointsOfFallenClanHeroes()
        {
            var world = Mod.Start(3);
            // One recorded death of the companion on tier 3 must add the mod's penalty line to the
            // hit point explanation.
            RestoreLordSettings.KilledCount["companion"] = 1;
            var hitPoints = Campaign.Current.Models.CharacterStatsModel.MaxHitpoints(world.Companion.CharacterObject);
            Assert.Contains(hitPoints.Lines, line => line.Text == "战败惩罚");
        }

        [Fact]
        public void ModsEscapeRollReplacesTheGamesAndArmsTheRefill()
        {
            var world = Mod.Start(0);
            // The mod's chance in the player's party of 20 is 0.04 × (5 - 20^0.25) × 2 ≈ 0.23 a day.
            Assert.InRange(Mod.EscapeRate(world.Lord, world.PlayerParty.Party), 0.18, 0.28);
            // The lord's party holds 5 before this tick. The escapes counted above came from the
            // mod's roll and armed the refill, so the tick must add troops.
            CampaignEvents.DailyTickEvent.Invoke();
            Assert.True(world.LordParty.Party.NumberOfAllMembers > 5);
        }
    }
}
