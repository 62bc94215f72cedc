// Stand-in for MessageBox.Avalonia (served only for Avalonia 12): the buttons a ButtonEnum stands for.
using System.Collections.Generic;
using MsBox.Avalonia.Enums;

namespace MsBox.Avalonia.Models
{
    /// <summary>
    /// One button of the box: its caption and the result it closes the box with.
    /// </summary>
    public sealed record ButtonDefinition(string Name, ButtonResult Result)
    {
        public static IReadOnlyList<ButtonDefinition> For(ButtonEnum buttons) => buttons switch
        {
            ButtonEnum.YesNo => new ButtonDefinition[] { new("Yes", ButtonResult.Yes), new("No", ButtonResult.No) },
            ButtonEnum.YesNoCancel => new ButtonDefinition[] { new("Yes", ButtonResult.Yes), new("No", ButtonResult.No), new("Cancel", ButtonResult.Cancel) },
            _ => new ButtonDefinition[] { new("OK", ButtonResult.Ok) }
        };
    }
}
