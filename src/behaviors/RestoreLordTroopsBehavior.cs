/*
 * Refills lord parties once a day after their owner is released from captivity. A release sets the
 * hero's flag in _isReleasedDict. The daily tick checks every mobile party against that flag and
 * other limits, tops the party up toward a difficulty-based share of its size limit from its
 * culture's default party template, and then clears the flag. The flag dictionary and both
 * kill-count dictionaries are saved with the campaign, and the other patches read DifficultyIndex,
 * ShouldApplyMostDifficult, IsEnemy and PartyLimitRate from here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using HarmonyLib;
using Helpers;
using RestoreLordTroops.mcm;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.Localization;
using static RestoreLordTroops.patches.PrisonPatch;

namespace RestoreLordTroops.behaviors
{
    public class RestoreLordTroopsBehavior : CampaignBehaviorBase
    {
        private static Dictionary<string, bool> _isReleasedDict = new Dictionary<string, bool>();
        /// <summary>
        /// Both arrays are indexed by DifficultyIndex, which must stay within 0 to 4.
        /// </summary>
        private static readonly float[] DifficultyRate = {0.2f, 0.4f, 0.6f, 0.8f, 1.0f};
        public static readonly int[] PartyLimitRate = {50, 30, 15, 5, 2};

        public static int DifficultyIndex => 
            RestoreLordSettings.DifficultyChoose.SelectedIndex;
        
        public override void RegisterEvents()
        {
            CampaignEvents.HeroPrisonerReleased.AddNonSerializedListener(this, OnHeroReleased);
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, DailyTick);
        }
        
        public override void SyncData(IDataStore dataStore)
        {
            dataStore.SyncData("IsReleaseDict", ref _isReleasedDict);
            dataStore.SyncData("RCKillCount", ref RestoreLordSettings.KillCount);
            dataStore.SyncData("RCKilledCount", ref RestoreLordSettings.KilledCount);
        }

        private void DailyTick()
        {
            if (Campaign.Current.TimeControlMode == CampaignTimeControlMode.Stop) return;
            foreach (var party in Campaign.Current.MobileParties)
            {
                RestoreLordTroops(party); // 恢复部队
            }
        }

        private void RestoreLordTroops(MobileParty party)
        {
            if (!ShouldRestoreLordTroops(party))
                return;

            int troopsToAdd = CalculateTroopsToAdd(party);

            if (troopsToAdd <= 0)
            {
                return;
            }

            DistributeTroopsAmongStacks(party, troopsToAdd);
        }
        private int CalculateTroopsToAdd(MobileParty party)
        {
            // The target is the difficulty share of the size limit minus current members. For
            // example, a limit of 100 at index 2 gives (int)(100 * 0.6) = 60, so 45 members get 15
            // more, while 70 members give a negative result and nothing is added.
            return (int)(party.Party.PartySizeLimit * DifficultyRate[DifficultyIndex]) -
                   party.Party.NumberOfAllMembers;
        }
        private void DistributeTroopsAmongStacks(MobileParty party, int troopsToAdd)
        {
            var templateStacks = party.Owner.Culture.DefaultPartyTemplate.Stacks;
        
            if (templateStacks.Count <= 0) return;
            int remainingTroops = troopsToAdd;
            // Each stack gets an even share plus a random offset from -2 to DifficultyIndex + 1,
            // capped by what is left. For example, 15 troops over 4 stacks gives 3 each plus the
            // offset, so a stack may get none, and the total can fall short of troopsToAdd but
            // never exceed it.
            int troopsPerStack = troopsToAdd / templateStacks.Count;
            Random random = new Random();

            foreach (var stack in templateStacks)
            {
                int amountToAdd = Math.Min(remainingTroops, troopsPerStack + random.Next(-2, DifficultyIndex + 2));
                if (amountToAdd > 0)
                {
                    party.Party.AddElementToMemberRoster(stack.Character, amountToAdd, false);
                    remainingTroops -= amountToAdd;
                    InformationManager.DisplayMessage(new InformationMessage($"{party.Owner.Name}的部队恢复了{amountToAdd}个{stack.Character.Name}"));
                }
            }

            // Clearing the flag limits the refill to once per release, until OnHeroReleased sets
            // the flag again.
            _isReleasedDict[party.Owner.StringId] = false;
        }
        
        private bool ShouldRestoreLordTroops(MobileParty party)
        {
            if (party?.Owner == null)
                return false;

            if (party.Owner == Hero.MainHero)
                return false;
            
            // At the two hardest levels only parties at war with the player's side are refilled.
            if (ShouldApplyMostDifficult() && !IsEnemy(party))
                return false;
            
            var hero = party.Owner;
            if (!_isReleasedDict.TryGetValue(hero.StringId, out bool isReleased) || !isReleased)
                return false;

            if (party.Owner.Culture == null)
                return false;

            // Parties above 80% of their size limit are skipped; for example, with a limit of 100,
            // 81 members is too many.
            if (party.Party.NumberOfAllMembers > party.Party.PartySizeLimit * 0.8)
                return false;

            return true;
        }

        public static bool ShouldApplyMostDifficult() => 
            DifficultyIndex >= DifficultyRate.Length - 2;
        
        public static bool IsEnemy(MobileParty party)
        {
            // 检验是否是敌人的方法
            // 玩家氏族
            var playerClan = Clan.PlayerClan;
            // 被判断阵营
            var partyClan = party.Owner.Clan;
            // War is checked clan to clan, kingdom to clan, clan to kingdom and kingdom to
            // kingdom, so a clan outside any kingdom still counts when it is at war with the
            // player's kingdom.
            return playerClan != null && partyClan != null && (partyClan.IsAtWarWith(playerClan) ||
                                                               playerClan.Kingdom?.IsAtWarWith(partyClan) == true ||
                                                               playerClan.IsAtWarWith(partyClan.Kingdom) ||
                                                               playerClan.Kingdom?.IsAtWarWith(partyClan.Kingdom) == true);
        }
        
        private void OnHeroReleased(Hero hero, PartyBase party, IFaction capturerFaction, EndCaptivityDetail detail)
        {
            _isReleasedDict[hero.StringId] = true;
        }

    }
}
