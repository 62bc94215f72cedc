/*
 * Picks the icon template for an ExecutableStep by its ImageKind and builds the bitmap or SVG
 * template with the step itself as data.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using VALVINOR.Enums;
using VALVINOR.Logic;

namespace Studio.Data.Templates;

internal class ImageKindStepTemplateSelector : IDataTemplate
{
    public IDataTemplate SvgImageTemplate { get; set; }

    public IDataTemplate BitmapImageTemplate { get; set; }

    public Control? Build(object? param)
    {
        return param switch
        {
            ExecutableStep item => item.ImageKind switch
            {
                ImageKind.Bitmap => BitmapImageTemplate?.Build(param),
                ImageKind.Svg => SvgImageTemplate?.Build(param),
                _ => null,
            },

            _ => null
        };
    }

    /// <summary>
    /// Every ExecutableStep matches, yet Build still returns null for a kind other than Bitmap or
    /// Svg, or when the chosen template is unset.
    /// </summary>
    public bool Match(object? data)
    {
        return data is ExecutableStep;
    }
}
