using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;

namespace UI.Controls;

/// <summary>
/// A side bar with a toggle that opens it (<see cref="IsOpen"/>: icons and labels) or closes it
/// (icons only), the <see cref="MenuItems"/> at the top and the <see cref="SubMenuItems"/> at the
/// bottom; the content fills the rest. <see cref="IsSidebarVisible"/> hides the whole bar.
/// </summary>
public class HamburgerMenu : ContentControl
{
    public static readonly StyledProperty<bool> IsOpenProperty =
        AvaloniaProperty.Register<HamburgerMenu, bool>(nameof(IsOpen), defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<bool> IsSidebarVisibleProperty =
        AvaloniaProperty.Register<HamburgerMenu, bool>(nameof(IsSidebarVisible), true);

    public static readonly DirectProperty<HamburgerMenu, AvaloniaList<HamburgerMenuItem>> MenuItemsProperty =
        AvaloniaProperty.RegisterDirect<HamburgerMenu, AvaloniaList<HamburgerMenuItem>>(nameof(MenuItems), o => o.MenuItems);

    public static readonly DirectProperty<HamburgerMenu, AvaloniaList<HamburgerMenuItem>> SubMenuItemsProperty =
        AvaloniaProperty.RegisterDirect<HamburgerMenu, AvaloniaList<HamburgerMenuItem>>(nameof(SubMenuItems), o => o.SubMenuItems);

    public bool IsOpen
    {
        get => GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public bool IsSidebarVisible
    {
        get => GetValue(IsSidebarVisibleProperty);
        set => SetValue(IsSidebarVisibleProperty, value);
    }

    public AvaloniaList<HamburgerMenuItem> MenuItems { get; } = new();

    public AvaloniaList<HamburgerMenuItem> SubMenuItems { get; } = new();
}
