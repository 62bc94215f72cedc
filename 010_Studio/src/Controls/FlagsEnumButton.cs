/*
 * Edits a [Flags] enum value through a flyout with one checkable menu item for each nonzero member
 * of the enum. Assigning ChoicesSource rebuilds the items and resets EnumValue to the type's zero
 * value. Each EnumValue change re-checks every item and recomputes ButtonContent, and that change
 * in turn is copied into Content. Clicking an item sets or clears its bits in EnumValue, which
 * starts the same update again. Clicks convert through ChoicesSource, so the type must be set
 * before items are used.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Utilities;
using Studio.Behaviors;
using System;
using System.Linq;
using System.Reflection;

namespace Studio.Controls
{
    public class FlagsEnumButton : Button
    {
        public static readonly DirectProperty<FlagsEnumButton, Type> ChoicesSourceProperty =
            AvaloniaProperty.RegisterDirect<FlagsEnumButton, Type>(
                "ChoicesSource",
                o => o.ChoicesSource,
                (o, v) => o.ChoicesSource = v);

        public static readonly DirectProperty<FlagsEnumButton, Enum> EnumValueProperty =
            AvaloniaProperty.RegisterDirect<FlagsEnumButton, Enum>(
                "EnumValue",
                o => o.EnumValue,
                (o, v) => o.EnumValue = v);

        /// <summary>
        /// Registered without a setter, so the text can only change from inside the class, through
        /// the private setter.
        /// </summary>
        public static readonly DirectProperty<FlagsEnumButton, string> ButtonContentProperty =
            AvaloniaProperty.RegisterDirect<FlagsEnumButton, string>(
                "ButtonContent",
                o => o.ButtonContent);

        /// <summary>
        /// Joining with a comma and a newline puts each selected flag name on its own line.
        /// </summary>
        private static readonly string _enumFlagNameSeparator = $",{Environment.NewLine}";

        private readonly MenuFlyout _menuFlyout;

        private string _buttonContent;
        private Type _choicesSource;
        private Enum _enumValue;

        public FlagsEnumButton()
        {
            _menuFlyout = new MenuFlyout
            {
                Placement = PlacementMode.LeftEdgeAlignedTop
            };

            Flyout = _menuFlyout;
        }

        public Type ChoicesSource
        {
            get => _choicesSource;
            set => SetAndRaise(ChoicesSourceProperty, ref _choicesSource, value);
        }

        public Enum EnumValue
        {
            get => _enumValue;
            set => SetAndRaise(EnumValueProperty, ref _enumValue, value);
        }

        public string ButtonContent
        {
            get => _buttonContent;
            private set => SetAndRaise(ButtonContentProperty, ref _buttonContent, value);
        }

        /// <summary>
        /// Styles the control with the Button theme instead of looking for one keyed to this type.
        /// </summary>
        protected override Type StyleKeyOverride => typeof(Button);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == ChoicesSourceProperty)
            {
                var value = (Type)change.NewValue;

                // Remove existing menu items and unsubscribe their event handler
                foreach (var menuItem in _menuFlyout.Items.OfType<MenuItem>())
                {
                    MenuItemBehavior.SetIsCheckable(menuItem, false);
                    // The old items are unchecked and their weak Click handlers removed before the
                    // list is cleared, so discarded items no longer call MenuItem_Click.
                    WeakEventHandlerManager.Unsubscribe<RoutedEventArgs, FlagsEnumButton>(menuItem, "Click", MenuItem_Click);
                }
                _menuFlyout.Items.Clear();

                if (value != null)
                {
                    // Any non-enum type, or an enum without [Flags], throws instead of producing
                    // items.
                    if (!value.IsEnum || value.GetCustomAttribute<FlagsAttribute>() == null)
                    {
                        throw new InvalidOperationException($"Type '{value.Name}' is not an enum with the [Flags] attribute.");
                    }

                    foreach (var item in Enum.GetValues(value))
                    {
                        // Zero-valued members are skipped. A zero mask would always pass the
                        // (value & mask) == mask check and show as checked.
                        if (Convert.ToInt32(item) == 0)
                        {
                            continue;
                        }

                        var menuItem = new MenuItem
                        {
                            Header = item.ToString(),
                            StaysOpenOnClick = true,
                            Tag = item
                        };

                        MenuItemBehavior.SetIsCheckable(menuItem, true);
                        WeakEventHandlerManager.Subscribe<MenuItem, RoutedEventArgs, FlagsEnumButton>(menuItem, "Click", MenuItem_Click);

                        _menuFlyout.Items.Add(menuItem);
                    }

                    // Resetting to the zero value of the new type raises the EnumValue branch
                    // below, which syncs the new items and the text.
                    EnumValue = (Enum)Enum.ToObject(value, 0);
                }
                else
                {
                    EnumValue = null;
                }
            }
            else if (change.Property == EnumValueProperty)
            {
                var newEnumValue = (Enum)change.NewValue;
                // Convert.ToInt32 returns 0 for null, so a null value leaves every item unchecked.
                var newIntValue = Convert.ToInt32(newEnumValue);

                foreach (var menuItem in _menuFlyout.Items.OfType<MenuItem>())
                {
                    var menuItemValue = Convert.ToInt32(menuItem.Tag);
                    // An item is checked only when all of its bits are set. With value 5, item 4
                    // gives 5 & 4 = 4, so it is checked, and item 2 gives 0, so it is not.
                    MenuItemBehavior.SetIsChecked(menuItem, (newIntValue & menuItemValue) == menuItemValue);
                }

                if (newEnumValue is null
                    || newIntValue == 0
                    || ChoicesSource is null)
                {
                    // When nothing is set, the text is the type's zero value as a string, such as
                    // a named zero member. It is "None" only when no type is assigned.
                    ButtonContent = ChoicesSource != null ? Enum.ToObject(ChoicesSource, 0).ToString() : "None";  // "None" if an appropriate value can't be evaluated
                }
                else
                {
                    // HasFlag also accepts multi-bit members whose bits are all set, so a combined
                    // member's name is listed next to its parts.
                    var flagNames = Enum.GetValues(ChoicesSource)
                                        .Cast<Enum>()
                                        .Where(flag => Convert.ToInt32(flag) != 0 && newEnumValue.HasFlag(flag));

                    ButtonContent = string.Join(_enumFlagNameSeparator, flagNames);
                }
            }
            else if (change.Property == ButtonContentProperty)
            {
                Content = (string)change.NewValue;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem menuItem)
            {
                var oldIntValue = Convert.ToInt32(EnumValue);
                var menuItemValue = Convert.ToInt32(menuItem.Tag);

                // The checked state is read after the click has toggled it. Checked ORs the item's
                // bits in, and unchecked clears them: old 5 with item 4 unchecked gives 5 & ~4 =
                // 1.
                var newIntValue = MenuItemBehavior.GetIsChecked(menuItem) is true
                    ? oldIntValue | menuItemValue
                    : oldIntValue & ~menuItemValue;

                // Assigning EnumValue re-syncs every item's check mark and the button text through
                // OnPropertyChanged.
                EnumValue = (Enum)Enum.ToObject(ChoicesSource, newIntValue);
            }
        }
    }
}
