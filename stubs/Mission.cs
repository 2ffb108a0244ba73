// Stand-in for the game's module loading and battles (TaleWorlds.MountAndBlade): the game can't
// be had here, so the host loads the module and plays the battle through these.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        public virtual void OnMissionBehaviorInitialize(Mission mission)
        {
        }
    }

    public class Mission
    {
        public List<MissionBehavior> MissionBehaviors { get; } = new List<MissionBehavior>();

        public void AddMissionBehavior(MissionBehavior missionBehavior) => MissionBehaviors.Add(missionBehavior);
    }

    public enum MissionBehaviorType
    {
        Other
    }

    public abstract class MissionBehavior
    {
        public abstract MissionBehaviorType BehaviorType { get; }

        public virtual void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState,
            KillingBlow killingBlow)
        {
        }
    }

    public class Agent
    {
        public static Agent Main { get; set; }
        public BasicCharacterObject Character { get; set; }
        public bool IsHuman { get; set; } = true;
        public bool IsPlayerUnit { get; set; }
        public int Side { get; set; }
        public bool IsHero => Character?.IsHero == true;

        /// <summary>
        /// In the game agents are enemies by their teams, but this stub only compares Side, so any
        /// two unequal Side values are enemies and an agent left at the default is on side 0.
        /// </summary>
        public bool IsEnemyOf(Agent agent) => agent.Side != Side;
    }

    public enum AgentState
    {
        Killed
    }

    public struct KillingBlow
    {
    }

    public class AgentStatCalculateModel
    {
        public float CalculateAILevel(Agent agent, int relevantSkillLevel) =>
            Math.Min(Math.Max(relevantSkillLevel / 300f, 0f), 1f);
    }
}
