// Stand-in for the settings menu (MCM), another mod that no registry serves: the settings that a
// mod builds are registered where the menu (the host) finds them by id and sets them through refs.
using System;
using System.Collections.Generic;
using MCM.Abstractions.Base.Global;
using MCM.Abstractions.FluentBuilder;
using MCM.Common;

// Only named in the mod's using lines.
namespace MCM.Abstractions.Attributes { internal class Unused { } }
namespace MCM.Abstractions.Attributes.v2 { internal class Unused { } }
namespace MCM.Abstractions.Base.PerSave { internal class Unused { } }

namespace MCM.Common
{
    public interface IRef
    {
        object Value { get; set; }
    }

    public class ProxyRef<T> : IRef
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;

        public ProxyRef(Func<T> getter, Action<T> setter)
        {
            _getter = getter;
            _setter = setter;
        }

        public T Value
        {
            get => _getter();
            set => _setter(value);
        }

        object IRef.Value
        {
            get => Value;
            set => Value = (T) value;
        }
    }

    public class Dropdown<T> : List<T>
    {
        public int SelectedIndex { get; }
        public T SelectedValue => this[SelectedIndex];

        public Dropdown(IEnumerable<T> values, int selectedIndex) : base(values)
        {
            SelectedIndex = selectedIndex;
        }
    }
}

namespace MCM.Abstractions.FluentBuilder
{
    public class BaseSettingsBuilder
    {
        public string Id { get; private set; }
        public List<SettingsPropertyGroupBuilder> Groups { get; } = new List<SettingsPropertyGroupBuilder>();

        public static BaseSettingsBuilder Create(string id, string displayName) => new BaseSettingsBuilder {Id = id};

        // The menu here writes no settings file.
        public BaseSettingsBuilder SetFormat(string format) => this;

        public BaseSettingsBuilder SetFolderName(string folderName) => this;

        public BaseSettingsBuilder SetSubFolder(string subFolder) => this;

        public BaseSettingsBuilder CreateGroup(string name, Action<SettingsPropertyGroupBuilder> builder)
        {
            var group = new SettingsPropertyGroupBuilder();
            builder(group);
            Groups.Add(group);
            return this;
        }

        public FluentGlobalSettings BuildAsGlobal() => new FluentGlobalSettings(this);
    }

    public class SettingsPropertyGroupBuilder
    {
        public List<SettingsPropertyBuilder> Properties { get; } = new List<SettingsPropertyBuilder>();

        public SettingsPropertyGroupBuilder AddDropdown(string id, string name, int selectedIndex, IRef @ref,
            Action<SettingsPropertyBuilder> builder)
        {
            var property = new SettingsPropertyBuilder {Name = name, Ref = @ref};
            builder(property);
            Properties.Add(property);
            return this;
        }
    }

    public class SettingsPropertyBuilder
    {
        public string Name { get; set; }
        public IRef Ref { get; set; }

        // The menu here shows each property's name and value only, in the order added.
        public SettingsPropertyBuilder SetHintText(string hintText) => this;

        public SettingsPropertyBuilder SetOrder(int order) => this;
    }
}

namespace MCM.Abstractions.Base.Global
{
    public class FluentGlobalSettings
    {
        // Where the menu finds the registered settings, by id.
        public static readonly Dictionary<string, FluentGlobalSettings> Registered =
            new Dictionary<string, FluentGlobalSettings>();

        public BaseSettingsBuilder Definition { get; }

        internal FluentGlobalSettings(BaseSettingsBuilder definition)
        {
            Definition = definition;
        }

        public void Register() => Registered[Definition.Id] = this;
    }
}
