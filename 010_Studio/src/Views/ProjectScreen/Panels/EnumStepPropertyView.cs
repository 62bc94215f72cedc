using System.Reactive.Disposables;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.ViewModels.ProjectScreen.Panels;
using VALVINOR.Enums;

namespace Studio.Views.ProjectScreen.Panels;

/// <summary>
/// An enum value: one choice of its display names.
/// </summary>
[ViewContract("EnumStepPropertyView")]
public class EnumStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
{
    public EnumStepPropertyView()
    {
        var comboBox = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new(4, 0) };
        Content = comboBox;
        this.WhenActivated(d =>
        {
            var spv = ViewModel!.StepPropertyValue;
            var type = spv.Property.Type;
            comboBox.ItemsSource = EnumHelper.GetDisplayValues(type);
            spv.WhenAnyValue(v => v.Value)
                .Select(value => value is Enum e ? EnumHelper.GetDisplayValue(e) : null)
                .BindTo(comboBox, c => c.SelectedItem)
                .DisposeWith(d);
            comboBox.WhenAnyValue(c => c.SelectedItem)
                .OfType<string>()
                .Subscribe(name => spv.Value = EnumHelper.ConvertFromDisplayValue(name, type))
                .DisposeWith(d);
        });
    }
}

/// <summary>
/// A [Flags] enum value: a check box for each of its nonzero options; the value is the ticked ones together.
/// </summary>
[ViewContract("MultipleEnumStepPropertyView")]
public class MultipleEnumStepPropertyView : ReactiveUserControl<StepPropertyValueEditorViewModel>
{
    public MultipleEnumStepPropertyView()
    {
        var panel = new WrapPanel { Margin = new(4, 0) };
        Content = panel;
        this.WhenActivated(d =>
        {
            var spv = ViewModel!.StepPropertyValue;
            var type = spv.Property.Type;
            panel.Children.Clear();
            foreach (Enum option in Enum.GetValues(type))
            {
                var bits = Convert.ToInt64(option);
                if (bits == 0)
                {
                    continue;
                }

                var box = new CheckBox { Content = EnumHelper.GetDisplayValue(option), Margin = new(0, 0, 8, 0), Tag = bits };
                panel.Children.Add(box);
                spv.WhenAnyValue(v => v.Value)
                    .Select(value => value is Enum e && (Convert.ToInt64(e) & bits) == bits)
                    .BindTo(box, b => b.IsChecked)
                    .DisposeWith(d);
                box.IsCheckedChanged += (_, _) =>
                {
                    var all = panel.Children.OfType<CheckBox>()
                        .Where(b => b.IsChecked == true)
                        .Aggregate(0L, (value, b) => value | (long)b.Tag!);
                    spv.Value = Enum.ToObject(type, all);
                };
            }
        });
    }
}
