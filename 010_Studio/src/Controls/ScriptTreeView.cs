using Avalonia;
using Avalonia.Controls;
using Studio.Settings;

namespace Studio.Controls
{
    /// <summary>
    /// The script shown as a tree: a TreeView whose containers are <see cref="ScriptTreeViewItem"/>s that take its
    /// <see cref="ScriptViewVariant"/>.
    /// </summary>
    public class ScriptTreeView : TreeView
    {
        public static readonly StyledProperty<ScriptViewVariant> ScriptViewVariantProperty =
            AvaloniaProperty.Register<ScriptTreeView, ScriptViewVariant>(nameof(ScriptViewVariant), ScriptViewVariant.Strings);

        public ScriptViewVariant ScriptViewVariant
        {
            get => GetValue(ScriptViewVariantProperty);
            set => SetValue(ScriptViewVariantProperty, value);
        }

        protected override Type StyleKeyOverride => typeof(TreeView);

        protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) =>
            new ScriptTreeViewItem { ScriptViewVariant = ScriptViewVariant };

        protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) =>
            NeedsContainer<ScriptTreeViewItem>(item, out recycleKey);
    }
}
