// Plays the game's part with the stand-ins of stubs/: loads the mod from SubModule.xml, sets the
// difficulty tier in the settings menu and runs each of the mod's jobs once in a small campaign.
// Usage: dotnet run --project example -- [tier 0 to 4]
using System;
using System.Linq;
using RestoreLordTroops;
using RestoreLordTroops.Example;
using RestoreLordTroops.mcm;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.ModuleManager;
using TaleWorlds.MountAndBlade;

// The build folder serves as both the module folder holding SubModule.xml and the DLL and as the
// game folder, so ModuleHelper.GetXmlPath looks under Modules/<id>/ModuleData inside it.
var folder = AppContext.BaseDirectory;
ModuleHelper.GameFolder = folder;
var module = Host.LoadModule(folder);
Console.WriteLine($"Loaded {module.GetType().FullName}");
Console.WriteLine(Host.ChooseTier(args.Length > 0 ? int.Parse(args[0]) : 0));

var world = new World(module);
Console.WriteLine($"Campaign behaviours: {string.Join(", ", world.Starter.Behaviors.Select(b => b.GetType().Name))}");

Settlement.CurrentSettlement = world.Town;
Console.WriteLine($"Town menu of {world.Town.Name}:");
foreach (var option in world.Starter.GetMenuOptions("town"))
{
    var menuArgs = new MenuCallbackArgs();
    // Interpolation runs left to right, so OnCondition fills menuArgs before IsEnabled is read.
    // The consequence then runs whatever the condition returned.
    Console.WriteLine($"  {option.Text}: shown {option.OnCondition(menuArgs)}, enabled {menuArgs.IsEnabled}");
    option.OnConsequence(menuArgs);
}
Console.WriteLine($"Town market now: {string.Join(", ", world.Town.ItemRoster.Select(e => e.EquipmentElement.Item.Name))}");

var mission = world.StartMission();
var companion = new Agent {Character = world.Companion.CharacterObject};
// The companion kills three side-1 soldiers and then falls to one, and the counters are read back
// by each hero's StringId.
for (var i = 0; i < 3; i++)
    World.RemoveAgent(mission, new Agent {Character = world.Soldier, Side = 1}, companion);
World.RemoveAgent(mission, companion, new Agent {Character = world.Soldier, Side = 1});
Console.WriteLine($"Battle: kills {RestoreLordSettings.KillCount.GetValue(world.Player.StringId)}, " +
                  $"companion fell {RestoreLordSettings.KilledCount.GetValue(world.Companion.StringId)} time(s)");

world.Lord.IsPrisoner = true;
world.Lord.PartyBelongedToAsPrisoner = world.PlayerParty.Party;
// Each day the escape roll comes before the daily tick, so the tick still runs on the day of
// escape. At the roll's 1% a day, the lord escapes within 365 days with chance 1 − 0.99^365 ≈
// 0.97.
for (var day = 1; day <= 365 && world.Lord.IsPrisoner; day++)
{
    new PrisonerReleaseCampaignBehavior().DailyHeroTick(world.Lord);
    if (!world.Lord.IsPrisoner)
        Console.WriteLine($"Day {day}: {world.Lord.Name} escaped");
    CampaignEvents.DailyTickEvent.Invoke();
}
Console.WriteLine($"Lord's party: {world.LordParty.Party.NumberOfAllMembers} of {world.LordParty.Party.PartySizeLimit}");

// On their own the models give a size limit of 100, 100 hit points with no lines and a survival
// chance of 0.5, so any other figure or line printed here comes from the loaded module.
var models = Campaign.Current.Models;
Console.WriteLine($"Player's party size limit: {world.PlayerParty.Party.PartySizeLimit}");
var hitPoints = models.CharacterStatsModel.MaxHitpoints(world.Companion.CharacterObject, true);
Console.WriteLine($"Companion's hit points: {hitPoints.ResultNumber}");
foreach (var line in hitPoints.Lines)
    Console.WriteLine($"  {line.Text}: {line.Value}");
Console.WriteLine("Soldier's survival chance: " +
                  models.PartyHealingModel.GetSurvivalChance(world.PlayerParty.Party, world.Soldier, DamageTypes.Cut, false));
Console.WriteLine($"Companion's AI level at skill 150: {new AgentStatCalculateModel().CalculateAILevel(companion, 150)}");

// SaveAndLoad clears both counters between saving and loading, so these figures come back only
// through the behaviours' SyncData.
world.SaveAndLoad();
Console.WriteLine($"Saved and loaded: kills {RestoreLordSettings.KillCount.GetValue(world.Player.StringId)}, " +
                  $"companion fell {RestoreLordSettings.KilledCount.GetValue(world.Companion.StringId)} time(s)");
