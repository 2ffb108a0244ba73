// The game's part, shared by the example and the tests: loads the module as the game does, sets the
// settings menu's choice and starts a campaign in a small world of the stand-ins of stubs/.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using RestoreLordTroops.mcm;
using MCM.Abstractions.Base.Global;
using MCM.Common;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace RestoreLordTroops.Example
{
    public static class Host
    {
        // SubModule.xml names the DLL and the class; the game then loads it and builds its settings.
        public static MBSubModuleBase LoadModule(string moduleFolder)
        {
            var subModule = XDocument.Load(Path.Combine(moduleFolder, "SubModule.xml")).Descendants("SubModule").First();
            string Value(string name) => subModule.Element(name).Attribute("value").Value;
            var assembly = Assembly.LoadFrom(Path.Combine(moduleFolder, Value("DLLName")));
            var module = (MBSubModuleBase) assembly.CreateInstance(Value("SubModuleClassType"));
            module.OnSubModuleLoad();
            module.OnBeforeInitialModuleScreenSetAsRoot();
            return module;
        }

        // The menu hands the chosen tier back through the registered property's ref.
        public static string ChooseTier(int tier)
        {
            var property = FluentGlobalSettings.Registered["RestoreLordTroops"].Definition.Groups[0].Properties[0];
            property.Ref.Value = new Dropdown<string>((Dropdown<string>) property.Ref.Value, tier);
            return $"{property.Name}: {((Dropdown<string>) property.Ref.Value).SelectedValue}";
        }
    }

    public class World
    {
        public readonly MBSubModuleBase Module;
        public readonly CampaignGameStarter Starter = new CampaignGameStarter();
        public readonly Clan PlayerClan = new Clan();
        public readonly Clan LordClan = new Clan {Kingdom = new Kingdom()};
        public readonly Hero Player;
        public readonly Hero Companion;
        public readonly Hero Lord;
        public readonly MobileParty PlayerParty;
        public readonly MobileParty LordParty;
        public readonly CharacterObject Soldier = new CharacterObject("soldier", "Soldier");
        public readonly Settlement Town = new Settlement("Pravend") {Town = new Town()};

        // Starts a campaign as the game does and loads it as from a save, then builds the world: the
        // player, a companion, an enemy kingdom's lord with a small party, and a town market.
        public World(MBSubModuleBase module)
        {
            Module = module;
            module.OnGameStart(new Game {GameType = new Campaign()}, Starter);
            foreach (var behavior in Starter.Behaviors)
                behavior.RegisterEvents();
            CampaignEvents.OnGameLoadedEvent.Invoke(Starter);

            Player = Hero.MainHero = new Hero("main_hero", "Player") {Clan = PlayerClan};
            Companion = new Hero("companion", "Companion") {Clan = PlayerClan, IsPlayerCompanion = true};
            DeclareWarAction.Apply(LordClan.Kingdom, PlayerClan);
            Lord = new Hero("lord", "Lord") {Clan = LordClan, Culture = new CultureObject()};
            foreach (var troop in new[] {"Recruit", "Footman", "Archer"})
                Lord.Culture.DefaultPartyTemplate.Stacks.Add(new PartyTemplateStack(new CharacterObject(troop, troop)));
            PlayerParty = new MobileParty(Player);
            PlayerParty.Party.AddElementToMemberRoster(Soldier, 20, false);
            LordParty = new MobileParty(Lord);
            LordParty.Party.AddElementToMemberRoster(Soldier, 5, false);
            foreach (var id in new[] {"rc_sword", "rc_helm", "bread"})
                Town.ItemRoster.Add(new ItemRosterElement(new ItemObject {StringId = id, Name = new TextObject(id)}, 2));
        }

        public Mission StartMission()
        {
            var mission = new Mission();
            Module.OnMissionBehaviorInitialize(mission);
            Agent.Main = new Agent {Character = Player.CharacterObject, IsPlayerUnit = true};
            return mission;
        }

        public static void RemoveAgent(Mission mission, Agent affected, Agent affector)
        {
            foreach (var behavior in mission.MissionBehaviors)
                behavior.OnAgentRemoved(affected, affector, AgentState.Killed, new KillingBlow());
        }

        public void Sync(IDataStore dataStore)
        {
            foreach (var behavior in Starter.Behaviors)
                behavior.SyncData(dataStore);
        }

        // Saves the behaviours' data, clears the counters as a new session would, then loads the save.
        public DataStore SaveAndLoad()
        {
            var store = new DataStore {IsSaving = true};
            Sync(store);
            RestoreLordSettings.KillCount.Clear();
            RestoreLordSettings.KilledCount.Clear();
            store.IsSaving = false;
            Sync(store);
            return store;
        }
    }
}
