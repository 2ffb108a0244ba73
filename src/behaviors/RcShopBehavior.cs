/*
 * Adds a trade option to the town menu that opens a separate shop. Each time the option is chosen,
 * market items whose string id is in the XMLHelper list move out of the town's item roster into a
 * static shop roster. That roster is then opened as a trade screen with the town. It lasts across
 * visits and is emptied only when a town with a different name is entered; SyncData stores
 * nothing, so the roster isn't part of the save.
 */
using System.Collections.Generic;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;


namespace RestoreLordTroops.behaviors
{
    public class RcShopBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// These static fields are shared by all instances of the behaviour.
        /// </summary>
        static ItemRoster roster = new ItemRoster();
        static string settleName = "default";
        private static XMLHelper XmlHelper;

        public RcShopBehavior()
        {
            // Each new behaviour replaces the shared XmlHelper, which reads the XML file again.
            XmlHelper = new XMLHelper();
        }

        public override void SyncData(IDataStore dataStore)
        {
        }

        public override void RegisterEvents()
        {
            // The menu option is only added when OnGameLoadedEvent fires.
            CampaignEvents.OnGameLoadedEvent.AddNonSerializedListener(this, OnSessionLoad);
        }

        private void OnSessionLoad(CampaignGameStarter campaignGameStart)
        {
            AddGameMenus(campaignGameStart);
        }

        private void AddGameMenus(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddGameMenuOption("town", "kaladiTrade", "重生商城",
                game_menu_trade_on_condition,
                game_menu_town_town_market_on_consequence);
        }

        private static bool game_menu_trade_on_condition(MenuCallbackArgs args)
        {
            bool disabled;
            TextObject disabledText;
            // The access model's answer, together with its disabled flag and reason, goes to
            // SetOptionProperties, which decides how the option is shown.
            bool showDisabled = Campaign.Current.Models.SettlementAccessModel.CanMainHeroDoSettlementAction(
                Settlement.CurrentSettlement, SettlementAccessModel.SettlementAction.Trade, out disabled,
                out disabledText);
            args.optionLeaveType = GameMenuOption.LeaveType.Trade;
            return MenuHelper.SetOptionProperties(args, showDisabled, disabled, disabledText);
        }

        private static void game_menu_town_town_market_on_consequence(MenuCallbackArgs args)
        {
            ItemRoster settleRoster = Settlement.CurrentSettlement.ItemRoster;
            var currentName = Settlement.CurrentSettlement.Name.ToString();
            // Towns are compared by name, so two settlements with the same name share one shop
            // roster.
            if (currentName != settleName)
            {
                roster.Clear();
                settleName = currentName;
            }

            // Matching items move from the town's market into the shop roster each time the menu
            // opens, so the market loses them; a copy is enumerated, as the market changes in the loop.
            foreach (ItemRosterElement element in new List<ItemRosterElement>(settleRoster))
            {
                string itemId = element.EquipmentElement.Item.StringId;
                if (XmlHelper.ItemIdList.Contains(itemId))
                {
                    roster.Add(element);
                    settleRoster.Remove(element);
                }
            }

            InventoryManager.OpenScreenAsTrade(roster, Settlement.CurrentSettlement.Town, InventoryManager.InventoryCategoryType.None);
        }
    }
}
