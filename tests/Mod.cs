using System;
using System.Collections.Generic;
using System.IO;
using RestoreLordTroops.Example;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;
using Xunit;

// The mod keeps static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RestoreLordTroops.Tests
{
    /// <summary>
    /// The module, loaded once as the game loads it, and a new campaign for each test.
    /// </summary>
    public static class Mod
    {
        public const string Items = "<Items><Item id=\"rc_sword\"/><Item name=\"no id\"/><Group><CraftedItem id=\"rc_helm\"/></Group></Items>";
        public static readonly MBSubModuleBase Module;
        public static StringWriter Output;

        static Mod()
        {
            Module = Host.LoadModule(AppContext.BaseDirectory);
        }

        // A game folder with the given rc_items.xml (none when null), the tier set in the menu, and a
        // campaign whose saved flags and counters start empty.
        public static World Start(int tier, string items = Items)
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var data = Directory.CreateDirectory(Path.Combine(folder, "Modules", "Renascencecaradia", "ModuleData"));
            if (items != null)
                File.WriteAllText(Path.Combine(data.FullName, "rc_items.xml"), items);
            ModuleHelper.GameFolder = folder;
            Host.ChooseTier(tier);
            Console.SetOut(Output = new StringWriter());
            var world = new World(Module);
            var empty = new DataStore {IsSaving = true};
            var flags = new Dictionary<string, bool>();
            var counts = new Dictionary<string, int>();
            empty.SyncData("IsReleaseDict", ref flags);
            empty.SyncData("RCKillCount", ref counts);
            empty.SyncData("RCKilledCount", ref counts);
            empty.IsSaving = false;
            world.Sync(empty);
            return world;
        }

        // Escapes over many daily rolls of the game's prisoner check, counted from the released event.
        public static double EscapeRate(Hero hero, PartyBase holder, bool isPrisoner = true)
        {
            var escapes = 0;
            CampaignEvents.HeroPrisonerReleased.AddNonSerializedListener(null, (h, p, f, d) => escapes++);
            for (var i = 0; i < 4000; i++)
            {
                hero.IsPrisoner = isPrisoner;
                hero.PartyBelongedToAsPrisoner = holder;
                new PrisonerReleaseCampaignBehavior().DailyHeroTick(hero);
            }
            return escapes / 4000.0;
        }

        public static void Release(Hero hero)
        {
            hero.IsPrisoner = true;
            EndCaptivityAction.ApplyByEscape(hero);
        }
    }
}
