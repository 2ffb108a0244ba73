/*
 * Module entry point. At load it applies every Harmony patch in this assembly. When a campaign
 * game starts, it adds the shop and troop-restoring campaign behaviours, and it adds the
 * kill-counting mission behaviour to each mission.
 */
using HarmonyLib;
using RestoreLordTroops.behaviors;
using RestoreLordTroops.mcm;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace RestoreLordTroops
{
    public class MySubModule : MBSubModuleBase
    {
        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            if (game.GameType is Campaign)
            {
                // The cast only runs for campaign games, whose starter is a CampaignGameStarter.
                var campaignGameStarter = (CampaignGameStarter) gameStarterObject;
                AddBehaviors(campaignGameStarter);
            }
        }
        
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            var harmony = new Harmony("lanvonia.RestoreLordTroops");
            harmony.PatchAll();
        }
        
        private void AddBehaviors(CampaignGameStarter gameStarterObject)
        {
            gameStarterObject.AddBehavior(new RcShopBehavior());
            gameStarterObject.AddBehavior(new RestoreLordTroopsBehavior());
        }
        
        public override void OnMissionBehaviorInitialize(Mission mission)
        {
            base.OnMissionBehaviorInitialize(mission);
            mission.AddMissionBehavior(new RestoreMissionBehavior());
        }
        
        protected override void OnBeforeInitialModuleScreenSetAsRoot()
        {
            // Runs before the initial module screen becomes root, so it runs before any game
            // starts.
            RestoreLordSettings.Instance.Settings();
        }
    }
}
