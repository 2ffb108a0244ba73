/*
 * Static checks that place game objects on the player's side: whether a hero or agent is the
 * player, whether a hero or agent is among the player's clan or companions, and how a mission
 * agent resolves to its campaign hero. It also has a dictionary lookup that defaults to zero. The
 * agent overload of IsPlayerClanCompanion resolves the hero through GetHero, so both overloads
 * apply the same clan rule.
 */
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

// 命名空间声明
namespace RestoreLordTroops
{
    /// <summary>
    /// 提供游戏对象检查的辅助方法集合
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// 检查英雄是否为玩家角色
        /// </summary>
        /// <param name="hero">要检查的英雄对象</param>
        /// <returns>如果是玩家角色返回true，否则返回false</returns>
        public static bool IsPlayer(Hero hero)
        {
            return hero == Hero.MainHero;
        }

        /// <summary>
        /// 检查单位代理是否为玩家控制的单位
        /// </summary>
        /// <param name="agent">要检查的单位代理</param>
        /// <returns>如果是玩家单位返回true，否则返回false</returns>
        public static bool IsPlayer(Agent agent)
        {
            return agent != null && agent.IsPlayerUnit;
        }

        /// <summary>
        /// 检查英雄是否属于玩家的队伍或氏族
        /// </summary>
        /// <param name="hero">要检查的英雄对象</param>
        /// <returns>如果属于玩家队伍或氏族返回true，否则返回false</returns>
        public static bool IsPlayerClanCompanion(Hero hero)
        {
            // Since && binds tighter than ||, this is true for any companion other than the main
            // hero, or for anyone whose clan equals the main hero's clan, which includes the main
            // hero.
            return hero != null && Hero.MainHero != null &&
                   (hero != Hero.MainHero && hero.IsPlayerCompanion || 
                    hero.Clan == Hero.MainHero.Clan);
        }

        public static Hero GetHero(Agent agent)
        {
            if (agent?.Character == null || !agent.IsHero)
                return null;
            // The as cast yields null for a character that isn't a CharacterObject, and the method
            // then returns null.
            return (agent.Character as CharacterObject)?.HeroObject;
        }

        public static int GetValue(this Dictionary<string, int> dictionary, string key)
        {
            if (key == null)
                return 0;
            // A missing key leaves value at its default, so a null key and an absent key both give
            // 0.
            dictionary.TryGetValue(key, out int value);
            return value;
        }
        
        public static bool IsPlayerClanCompanion(Agent agent)
        {
            if (agent == null || agent.Character == null || !agent.IsHero)
                return false;
            return IsPlayerClanCompanion(GetHero(agent));
        }
    }
}
