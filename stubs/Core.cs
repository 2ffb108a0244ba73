// Stand-in for the game's base libraries (TaleWorlds.Library, Localization, ModuleManager, Core):
// the game can't be had here, so these do the plain work that the mod calls.
using System;
using System.IO;
using TaleWorlds.Localization;

namespace TaleWorlds.Library
{
    public class InformationMessage
    {
        public string Information;

        public InformationMessage(string information)
        {
            Information = information;
        }
    }

    public static class InformationManager
    {
        // The game's message log is the console here.
        public static void DisplayMessage(InformationMessage message)
        {
            Console.WriteLine(message.Information);
        }
    }

    public static class MathF
    {
        public static float Pow(float x, float y) => (float) Math.Pow(x, y);

        public static int Min(int a, int b) => Math.Min(a, b);
    }
}

namespace TaleWorlds.Localization
{
    public class TextObject
    {
        private readonly string _text;

        public TextObject(string text)
        {
            _text = text;
        }

        /// <summary>
        /// Gives the text exactly as passed in. The game's TextObject also resolves localisation
        /// ids and variables in it.
        /// </summary>
        public override string ToString() => _text;
    }
}

namespace TaleWorlds.ModuleManager
{
    public static class ModuleHelper
    {
        /// <summary>
        /// Set by the host; a null folder leaves the path relative to the current directory.
        /// </summary>
        public static string GameFolder { get; set; }

        public static string GetXmlPath(string moduleId, string xmlName) =>
            Path.Combine(GameFolder ?? "", "Modules", moduleId, "ModuleData", xmlName + ".xml");
    }
}

namespace TaleWorlds.Core
{
    public class GameType
    {
    }

    public class Game
    {
        public GameType GameType { get; set; }
    }

    public interface IGameStarter
    {
    }

    public static class MBRandom
    {
        private static readonly Random Random = new Random();

        public static float RandomFloat => (float) Random.NextDouble();
    }

    public enum DamageTypes
    {
        Cut
    }

    public class BasicCharacterObject
    {
        public string StringId { get; set; }
        public TextObject Name { get; set; }
        public virtual bool IsHero => false;
    }

    public class ItemObject
    {
        public string StringId { get; set; }
        public TextObject Name { get; set; }
    }

    public struct EquipmentElement
    {
        public ItemObject Item;

        public EquipmentElement(ItemObject item)
        {
            Item = item;
        }
    }

    public struct ItemRosterElement
    {
        public EquipmentElement EquipmentElement;
        public int Amount;

        public ItemRosterElement(ItemObject item, int amount)
        {
            EquipmentElement = new EquipmentElement(item);
            Amount = amount;
        }
    }
}
