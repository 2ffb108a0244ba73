/*
 * Builds and registers a global MCM settings page holding one difficulty dropdown, saved as XML
 * under its own folder. A lazily created singleton keeps the built settings, and calling Settings
 * registers them, then runs first-time setup while FirstRunDone is false.
 */
using MCM.Abstractions.Attributes;
using MCM.Abstractions.Attributes.v2;
using MCM.Abstractions.Base.Global;
using MCM.Abstractions.Base.PerSave;
using MCM.Common;
using System.Collections.Generic;
using System.IO;

namespace RestoreLordTroops.mcm
{
    public class RestoreLordSettings
    {
        public bool FirstRunDone { get; set; }

        public static Dictionary<string, int> KillCount = new Dictionary<string, int>();

        public static Dictionary<string, int> KilledCount = new Dictionary<string, int>();

        /// <summary>
        /// Five entries with index 0 selected by default; the menu reads and replaces this static
        /// field through the ProxyRef built in Settings.
        /// </summary>
        public static Dropdown<string> DifficultyChoose = new Dropdown<string>(new string[]
        {
            "冒险家", "勇士","霸主", "地狱", "神话"
        }, 0);

        private MCM.Abstractions.Base.Global.FluentGlobalSettings _globalSettings;



        private static RestoreLordSettings _instance;
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static RestoreLordSettings Instance => _instance ?? (_instance = new RestoreLordSettings());


        public void Settings()
        {
            var settingsBuilder = MCM.Abstractions.FluentBuilder.BaseSettingsBuilder.Create(new TaleWorlds.Localization.TextObject("RestoreLordTroops").ToString(), "重生地狱模式")?.SetFormat("xml").SetFolderName("重生地狱模式").SetSubFolder("重生地狱模式");
            // The getter and setter both target the static DifficultyChoose, so a menu change
            // overwrites that field directly.
            settingsBuilder.CreateGroup("难度选择", groupBuilder => groupBuilder.AddDropdown("test_dropdown", "难度", 0, new ProxyRef<Dropdown<string>>(() => DifficultyChoose, o => DifficultyChoose = o), dropdownBuilder =>
            dropdownBuilder.SetHintText("我不建议你选择比冒险家更高的难度，你还是选最简单的模式吧")
            .SetOrder(0)));

            _globalSettings = settingsBuilder.BuildAsGlobal();
            _globalSettings.Register();

            if (!FirstRunDone) FirstSetUp();
        }

        private void FirstSetUp()
        {
            // Sets the flag on the singleton, not necessarily on the object that called Settings.
            Instance.FirstRunDone = true;
        }
    }
}
