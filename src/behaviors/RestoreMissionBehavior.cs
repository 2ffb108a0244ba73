/*
 * Counts, during missions, the kills made by the player's clan members and companions and the
 * times such heroes fall. The counts go into RestoreLordSettings.KillCount and KilledCount, which
 * the campaign behaviour saves and the party size, health and survival patches read.
 */
using RestoreLordTroops.mcm;
using RestoreLordTroops.patches;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace RestoreLordTroops.behaviors
{
    public class RestoreMissionBehavior : MissionBehavior
    {
        public override MissionBehaviorType BehaviorType => MissionBehaviorType.Other;
        
        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState,
            KillingBlow killingBlow)
        {
            // Both counts need an affector and a player agent, so a removal with no affector, or
            // one while Agent.Main is null, isn't counted.
            if (affectorAgent != null && affectedAgent != null && Agent.Main != null)
            {
                if (Helper.IsPlayerClanCompanion(affectorAgent) &&
                    affectedAgent.IsHuman && affectedAgent.IsEnemyOf(Agent.Main))
                {
                    // Every kill goes into one entry under the main hero's id, whichever companion
                    // made it.
                    if (RestoreLordSettings.KillCount.ContainsKey(Hero.MainHero.StringId))
                    {
                        RestoreLordSettings.KillCount[Hero.MainHero.StringId]+=1;
                    }
                    else
                    {
                        RestoreLordSettings.KillCount.Add(Hero.MainHero.StringId, 1);
                    }
                }
                if (Helper.IsPlayerClanCompanion(affectedAgent) )
                {
                    // Fallen heroes are counted per character id; agentState isn't checked, so a
                    // knocked-out hero counts the same as a killed one.
                    if (RestoreLordSettings.KilledCount.ContainsKey(affectedAgent.Character.StringId))
                    {
                        RestoreLordSettings.KilledCount[affectedAgent.Character.StringId]+=1;
                    }
                    else
                    {
                        RestoreLordSettings.KilledCount.Add(affectedAgent.Character.StringId, 1);
                    }
                }
            }
        }
    }
}
