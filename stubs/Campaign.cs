// Stand-in for the game's campaign (TaleWorlds.CampaignSystem and its namespaces, Helpers): the
// game can't be had here, so this is a plain campaign world that the host builds and drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
        public static Campaign Current { get; private set; }
        public CampaignTimeControlMode TimeControlMode { get; set; } = CampaignTimeControlMode.StoppablePlay;
        public List<MobileParty> MobileParties { get; } = new List<MobileParty>();
        public CampaignModels Models { get; } = new CampaignModels();

        // Each campaign has its own events, so the listeners of an earlier one are not called.
        internal readonly MbEvent DailyTick = new MbEvent();
        internal readonly MbEvent<CampaignGameStarter> GameLoaded = new MbEvent<CampaignGameStarter>();
        internal readonly MbEvent<Hero, PartyBase, IFaction, EndCaptivityDetail> PrisonerReleased =
            new MbEvent<Hero, PartyBase, IFaction, EndCaptivityDetail>();

        public Campaign()
        {
            Current = this;
        }
    }

    public class CampaignModels
    {
        public SettlementAccessModel SettlementAccessModel { get; } = new SettlementAccessModel();
        public DefaultPartySizeLimitModel PartySizeLimitModel { get; } = new DefaultPartySizeLimitModel();
        public DefaultCharacterStatsModel CharacterStatsModel { get; } = new DefaultCharacterStatsModel();
        public DefaultPartyHealingModel PartyHealingModel { get; } = new DefaultPartyHealingModel();
    }

    public enum CampaignTimeControlMode
    {
        Stop,
        StoppablePlay
    }

    public static class CampaignEvents
    {
        public static MbEvent DailyTickEvent => Campaign.Current.DailyTick;
        public static MbEvent<CampaignGameStarter> OnGameLoadedEvent => Campaign.Current.GameLoaded;
        public static MbEvent<Hero, PartyBase, IFaction, EndCaptivityDetail> HeroPrisonerReleased =>
            Campaign.Current.PrisonerReleased;
    }

    public class MbEvent
    {
        private Action _listeners;

        /// <summary>
        /// The owner is ignored in all three event types here: listeners are only appended to one
        /// delegate and nothing removes them. The game's MbEvent keeps each owner so that owner's
        /// listeners can be cleared.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action action) => _listeners += action;

        public void Invoke() => _listeners?.Invoke();
    }

    public class MbEvent<T>
    {
        private Action<T> _listeners;

        public void AddNonSerializedListener(object owner, Action<T> action) => _listeners += action;

        public void Invoke(T arg) => _listeners?.Invoke(arg);
    }

    public class MbEvent<T1, T2, T3, T4>
    {
        private Action<T1, T2, T3, T4> _listeners;

        public void AddNonSerializedListener(object owner, Action<T1, T2, T3, T4> action) => _listeners += action;

        public void Invoke(T1 arg1, T2 arg2, T3 arg3, T4 arg4) => _listeners?.Invoke(arg1, arg2, arg3, arg4);
    }

    public class CampaignGameStarter : IGameStarter
    {
        private readonly List<GameMenuOption> _menuOptions = new List<GameMenuOption>();
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();

        public void AddBehavior(CampaignBehaviorBase behavior) => Behaviors.Add(behavior);

        public void AddGameMenuOption(string menuId, string optionId, string optionText,
            GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence)
        {
            _menuOptions.Add(new GameMenuOption
            {
                MenuId = menuId, Text = new TextObject(optionText), OnCondition = condition, OnConsequence = consequence
            });
        }

        public IEnumerable<GameMenuOption> GetMenuOptions(string menuId) => _menuOptions.Where(o => o.MenuId == menuId);
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    public interface IDataStore
    {
        bool SyncData<T>(string key, ref T data);
    }

    /// <summary>
    /// The save: saving writes each value under its key, loading reads it back into the ref.
    /// </summary>
    public class DataStore : IDataStore
    {
        private readonly Dictionary<string, byte[]> _saved = new Dictionary<string, byte[]>();
        public bool IsSaving { get; set; }

        public bool SyncData<T>(string key, ref T data)
        {
            var serializer = new DataContractSerializer(typeof(T));
            if (IsSaving)
            {
                var stream = new MemoryStream();
                serializer.WriteObject(stream, data);
                _saved[key] = stream.ToArray();
                return true;
            }
            if (!_saved.TryGetValue(key, out var bytes))
                return false;
            data = (T) serializer.ReadObject(new MemoryStream(bytes));
            return true;
        }
    }

    public interface IFaction
    {
        HashSet<IFaction> Wars { get; }

        bool IsAtWarWith(IFaction faction);
    }

    public class Clan : IFaction
    {
        public static Clan PlayerClan => Hero.MainHero?.Clan;
        public Kingdom Kingdom { get; set; }
        public HashSet<IFaction> Wars { get; } = new HashSet<IFaction>();

        public bool IsAtWarWith(IFaction faction) => Wars.Contains(faction);
    }

    public class Kingdom : IFaction
    {
        public HashSet<IFaction> Wars { get; } = new HashSet<IFaction>();

        public bool IsAtWarWith(IFaction faction) => Wars.Contains(faction);
    }

    public class Hero
    {
        public static Hero MainHero { get; set; }
        public string StringId { get; }
        public TextObject Name { get; }
        public CharacterObject CharacterObject { get; }
        public Clan Clan { get; set; }
        public CultureObject Culture { get; set; }
        public bool IsPlayerCompanion { get; set; }
        public bool IsPrisoner { get; set; }
        public PartyBase PartyBelongedToAsPrisoner { get; set; }
        public HashSet<PerkObject> Perks { get; } = new HashSet<PerkObject>();

        public Hero(string stringId, string name)
        {
            StringId = stringId;
            Name = new TextObject(name);
            CharacterObject = new CharacterObject(stringId, name) {HeroObject = this};
        }

        public bool GetPerkValue(PerkObject perk) => Perks.Contains(perk);
    }

    public class CharacterObject : BasicCharacterObject
    {
        public Hero HeroObject { get; set; }
        public override bool IsHero => HeroObject != null;

        public CharacterObject(string stringId, string name)
        {
            StringId = stringId;
            Name = new TextObject(name);
        }
    }

    public class CultureObject
    {
        public PartyTemplateObject DefaultPartyTemplate { get; } = new PartyTemplateObject();
    }

    public class PartyTemplateObject
    {
        public List<PartyTemplateStack> Stacks { get; } = new List<PartyTemplateStack>();
    }

    public class PartyTemplateStack
    {
        public CharacterObject Character { get; }

        public PartyTemplateStack(CharacterObject character)
        {
            Character = character;
        }
    }

    /// <summary>
    /// (base + added values) × (1 + sum of factors), keeping each added line with its text.
    /// </summary>
    public struct ExplainedNumber
    {
        private readonly float _baseNumber;
        private float _added;
        private float _factor;
        public List<(string Text, float Value)> Lines { get; }

        /// <summary>
        /// Unlike the game's ExplainedNumber, this one has no includeDescriptions switch and no
        /// minimum or maximum limits. Every Add and AddFactor records a line, and ResultNumber is
        /// never clamped.
        /// </summary>
        public ExplainedNumber(float baseNumber)
        {
            _baseNumber = baseNumber;
            _added = 0f;
            _factor = 0f;
            Lines = new List<(string, float)>();
        }

        public float ResultNumber => (_baseNumber + _added) * (1f + _factor);

        public void Add(float value, TextObject description = null)
        {
            _added += value;
            Lines.Add((description?.ToString(), value));
        }

        public void AddFactor(float factor, TextObject description = null)
        {
            _factor += factor;
            Lines.Add((description?.ToString(), factor));
        }
    }

    public enum EndCaptivityDetail
    {
        ReleasedByEscape
    }
}

namespace TaleWorlds.CampaignSystem.Party
{
    public class MobileParty
    {
        public PartyBase Party { get; }
        public Hero Owner { get; }
        public Settlement CurrentSettlement { get; set; }

        public MobileParty(Hero owner)
        {
            Owner = owner;
            Party = new PartyBase(this);
            Campaign.Current.MobileParties.Add(this);
        }

        /// <summary>
        /// checkSecondaryRole is ignored, so only the owner's own perks count, whereas the game can
        /// also check the holders of the party's roles.
        /// </summary>
        public bool HasPerk(PerkObject perk, bool checkSecondaryRole = false) => Owner?.GetPerkValue(perk) == true;
    }

    public class PartyBase
    {
        public MobileParty MobileParty { get; }
        public Settlement Settlement { get; }
        public Dictionary<CharacterObject, int> MemberRoster { get; } = new Dictionary<CharacterObject, int>();

        public PartyBase(Settlement settlement)
        {
            Settlement = settlement;
        }

        internal PartyBase(MobileParty mobileParty)
        {
            MobileParty = mobileParty;
        }

        public static PartyBase MainParty =>
            Campaign.Current.MobileParties.FirstOrDefault(p => p.Owner == Hero.MainHero)?.Party;

        public Hero Owner => MobileParty?.Owner;
        public bool IsMobile => MobileParty != null;
        public bool IsSettlement => Settlement != null;
        public int NumberOfAllMembers => MemberRoster.Values.Sum();
        // Wounds are not kept here, so every member is healthy.
        public int NumberOfHealthyMembers => NumberOfAllMembers;

        public int PartySizeLimit =>
            (int) Campaign.Current.Models.PartySizeLimitModel.GetPartyMemberSizeLimit(this).ResultNumber;

        public void AddElementToMemberRoster(CharacterObject character, int count, bool insertAtFront)
        {
            MemberRoster.TryGetValue(character, out var current);
            MemberRoster[character] = current + count;
        }
    }
}

namespace TaleWorlds.CampaignSystem.Settlements
{
    public class Settlement
    {
        private Town _town;
        public static Settlement CurrentSettlement { get; set; }
        public TextObject Name { get; }
        public ItemRoster ItemRoster { get; } = new ItemRoster();
        public Clan OwnerClan { get; set; }
        public bool IsCastle { get; set; }
        public bool IsTown => Town != null && !IsCastle;

        public Town Town
        {
            get => _town;
            set
            {
                _town = value;
                value.Settlement = this;
            }
        }

        public Settlement(string name)
        {
            Name = new TextObject(name);
        }
    }

    public class Town
    {
        public Settlement Settlement { get; internal set; }
        public Hero Governor { get; set; }
    }
}

namespace TaleWorlds.CampaignSystem.Roster
{
    public class ItemRoster : IEnumerable<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> _elements = new List<ItemRosterElement>();

        public void Add(ItemRosterElement element)
        {
            var item = element.EquipmentElement.Item;
            var index = _elements.FindIndex(e => e.EquipmentElement.Item == item);
            if (index < 0)
                _elements.Add(element);
            else
                _elements[index] = new ItemRosterElement(item, _elements[index].Amount + element.Amount);
        }

        public void Remove(ItemRosterElement element)
        {
            Add(new ItemRosterElement(element.EquipmentElement.Item, -element.Amount));
            _elements.RemoveAll(e => e.Amount <= 0);
        }

        public void Clear() => _elements.Clear();

        public IEnumerator<ItemRosterElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace TaleWorlds.CampaignSystem.Inventory
{
    public static class InventoryManager
    {
        public enum InventoryCategoryType
        {
            None
        }

        /// <summary>
        /// Prints the roster to the console instead of opening the game's trade screen, and
        /// merchantItemType is ignored.
        /// </summary>
        public static void OpenScreenAsTrade(ItemRoster leftRoster, Town town, InventoryCategoryType merchantItemType)
        {
            Console.WriteLine($"Trade screen in {town.Settlement.Name}:");
            foreach (var element in leftRoster)
                Console.WriteLine($"  {element.EquipmentElement.Item.Name} x{element.Amount}");
        }
    }
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;
        public bool IsEnabled;
        public TextObject Tooltip;
    }

    public class GameMenuOption
    {
        public enum LeaveType
        {
            Trade
        }

        public delegate bool OnConditionDelegate(MenuCallbackArgs args);

        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public string MenuId;
        public TextObject Text;
        public OnConditionDelegate OnCondition;
        public OnConsequenceDelegate OnConsequence;
    }
}

namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public class SettlementAccessModel
    {
        public enum SettlementAction
        {
            Trade
        }

        public bool CanMainHeroDoSettlementAction(Settlement settlement, SettlementAction settlementAction,
            out bool disableOption, out TextObject disabledText)
        {
            // Trade is refused, with the reason, where the owner clan is at war with the player's.
            disableOption = settlement.OwnerClan?.IsAtWarWith(Clan.PlayerClan) == true;
            disabledText = disableOption ? new TextObject("You are at war with the owners of this place.") : null;
            return !disableOption;
        }
    }
}

namespace Helpers
{
    public static class MenuHelper
    {
        public static bool SetOptionProperties(MenuCallbackArgs args, bool canPlayerDo, bool shouldBeDisabled,
            TextObject disabledText)
        {
            // An allowed option shows enabled, a refused one disabled with its reason; else it is hidden.
            args.IsEnabled = canPlayerDo;
            if (!canPlayerDo)
                args.Tooltip = disabledText;
            return canPlayerDo || shouldBeDisabled;
        }
    }

    public static class PerkHelper
    {
        public static void AddPerkBonusForParty(PerkObject perk, MobileParty party, bool isPrimaryBonus,
            ref ExplainedNumber bonuses)
        {
            if (party.Owner?.GetPerkValue(perk) == true)
                bonuses.AddFactor(isPrimaryBonus ? perk.PrimaryBonus : perk.SecondaryBonus, perk.Description);
        }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class EndCaptivityAction
    {
        // Frees the hero and tells the campaign, with the party that held him.
        public static void ApplyByEscape(Hero hero)
        {
            var party = hero.PartyBelongedToAsPrisoner;
            hero.IsPrisoner = false;
            hero.PartyBelongedToAsPrisoner = null;
            CampaignEvents.HeroPrisonerReleased.Invoke(hero, party, party?.Owner?.Clan ?? party?.Settlement?.OwnerClan,
                EndCaptivityDetail.ReleasedByEscape);
        }
    }

    public static class DeclareWarAction
    {
        // A war is seen from both sides.
        public static void Apply(IFaction faction1, IFaction faction2)
        {
            faction1.Wars.Add(faction2);
            faction2.Wars.Add(faction1);
        }
    }
}

namespace TaleWorlds.CampaignSystem.CharacterDevelopment
{
    public class PerkObject
    {
        public TextObject Description { get; }
        public float PrimaryBonus { get; }
        public float SecondaryBonus { get; }

        public PerkObject(string description, float primaryBonus, float secondaryBonus)
        {
            Description = new TextObject(description);
            PrimaryBonus = primaryBonus;
            SecondaryBonus = secondaryBonus;
        }
    }

    public static class DefaultPerks
    {
        public static class Riding
        {
            public static readonly PerkObject MountedPatrols = new PerkObject("Mounted patrols", -0.1f, -0.2f);
        }

        public static class Roguery
        {
            public static readonly PerkObject SweetTalker = new PerkObject("Sweet talker", -0.1f, -0.2f);
            public static readonly PerkObject FleetFooted = new PerkObject("Fleet footed", 0.1f, 0.5f);
            public static readonly PerkObject RansomBroker = new PerkObject("Ransom broker", -0.1f, -0.2f);
        }

        public static class Engineering
        {
            public static readonly PerkObject DungeonArchitect = new PerkObject("Dungeon architect", -0.1f, -0.25f);
        }

        public static class Scouting
        {
            public static readonly PerkObject KeenSight = new PerkObject("Keen sight", -0.1f, -0.1f);
        }
    }
}

namespace TaleWorlds.CampaignSystem.CampaignBehaviors
{
    public class PrisonerReleaseCampaignBehavior
    {
        // The game's own daily escape roll for one prisoner: a small chance each day.
        public void DailyHeroTick(Hero hero)
        {
            // The chance is a fixed 1% a day here, whereas the game works a prisoner's escape
            // chance out from the captivity's circumstances.
            if (hero.IsPrisoner && MBRandom.RandomFloat < 0.01f)
                EndCaptivityAction.ApplyByEscape(hero);
        }
    }
}

namespace TaleWorlds.CampaignSystem.GameComponents
{
    // Plain base values, before the bonuses that the game and mods add.
    public class DefaultCharacterStatsModel
    {
        /// <summary>
        /// Always 100 with no lines for any character, and includeDescriptions is ignored. The
        /// game's model derives hit points from the character.
        /// </summary>
        public ExplainedNumber MaxHitpoints(CharacterObject character, bool includeDescriptions = false) =>
            new ExplainedNumber(100f);
    }

    public class DefaultPartySizeLimitModel
    {
        /// <summary>
        /// Always 100 for any party, and includeDescriptions is ignored. The game's model builds
        /// the limit from the party and its leader.
        /// </summary>
        public ExplainedNumber GetPartyMemberSizeLimit(PartyBase party, bool includeDescriptions = false) =>
            new ExplainedNumber(100f);
    }

    public class DefaultPartyHealingModel
    {
        /// <summary>
        /// Always 0.5, whatever the party, troop or damage. The game's model works the chance out
        /// from them.
        /// </summary>
        public float GetSurvivalChance(PartyBase party, CharacterObject character, DamageTypes damageType,
            bool canDamageKillEvenIfBlunt, PartyBase enemyParty = null) => 0.5f;
    }
}
