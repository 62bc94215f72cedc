/*
 * Chooses between the bitmap and SVG icon templates for an activity tree item by its ImageKind,
 * passing the item to the chosen template as its data.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Studio.ViewModels.ProjectScreen.Panels.Activities;

namespace Studio.Data.Templates;

internal class ImageKindTreeTemplateSelector : IDataTemplate
{
    public IDataTemplate? SvgImageTemplate { get; set; }

    public IDataTemplate? BitmapImageTemplate { get; set; }

    public Control? Build(object? param)
    {
        switch (param)
        {
            case ActivityTreeItemViewModel item:
                // A kind other than Bitmap or Svg, or a template left unset, returns null, so
                // Build gives no control even though Match accepted the item.
                return item.ImageKind switch
                {
                    VALVINOR.Enums.ImageKind.Bitmap => BitmapImageTemplate?.Build(param),
                    VALVINOR.Enums.ImageKind.Svg => SvgImageTemplate?.Build(param),
                    _ => null,
                };

            default:
                return null;
        }
    }

    public bool Match(object? data)
    {
        return data is ActivityTreeItemViewModel;
    }
}
