/*
 * Builds a TextBlock from a step's representation template and turns each [PropertyName]
 * placeholder into an inline link TextBlock. The template is rewritten as XAML markup and parsed
 * at runtime. Each link child then gets a foreground that follows the block's enabled state, a
 * text binding through the ValueRepresentationConverter resource, the matching property value as
 * DataContext and the step as Tag. When a third value is a ScriptDocumentView, pointer releases on
 * the links are routed to it through weak subscriptions.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Utilities;
using VALVINOR.Logic;
using Studio.Settings;
using Studio.Views.ProjectScreen;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;

namespace Studio.Data.Converters;

public sealed class StepRepresentationToTextBlockConverter : IMultiValueConverter
{
    /// <summary>
    /// Markup for one link. {0} receives the property name, which later ties the parsed child back
    /// to its property value.
    /// </summary>
    private const string HyperlinkFormat =
    """
    <TextBlock Name="{0}" Classes="property" Background="Transparent" Cursor="Hand" VerticalAlignment="Center"/>
    """;
    /// <summary>
    /// Rebuilt on every read, so the current strings display mode decides whether the block is
    /// capped at 20 high. Single braces stay literal in this raw interpolated string, which leaves
    /// {0} for string.Format.
    /// </summary>
    private string TextBlockFormat => $$"""

    <TextBlock xmlns="https://github.com/avaloniaui"
               xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
               Name="Representation"
               MinHeight="16"
               {{(ApplicationSettings.Default.StringsDisplayMode == StringsDisplayMode.Short ? "MaxHeight=\"20\"" : string.Empty)}}
               Classes="representation">
        {0}
    </TextBlock>
    """;

    public object? Convert(IList<object?>? values, Type targetType, object? parameter, CultureInfo culture)
    {
        if (values != null && values.Count >= 2
            && values[0] is string representationOriginal
            && values[1] is AbstractStep abstractStep)
        {
            var representation = representationOriginal;
            foreach (var propertyValue in abstractStep.PropertyValues)
            {
                // For example, "Set [Value]" with a property named Value becomes "Set " followed
                // by a TextBlock element named Value.
                representation = representation.Replace($"[{propertyValue.PropertyName}]", string.Format(HyperlinkFormat, propertyValue.PropertyName));
            }


            // Newlines in the template become explicit LineBreak inlines in the parsed markup.
            representation = representation.Replace("\n", "<LineBreak/>");
            representation = string.Format(TextBlockFormat, representation);

            var resultTextBlock = AvaloniaRuntimeXamlLoader.Parse<TextBlock>(representation);
            resultTextBlock.DataContext = abstractStep;

            // One binding is shared by all links. It switches between the enabled and disabled
            // hyperlink brush resources whenever the parsed block's effective enabled state
            // changes.
            var foreground = resultTextBlock.GetObservable(InputElement.IsEffectivelyEnabledProperty)
                                            .Select(isEnabled => isEnabled ? "StepRepresentationHyperlinkForegroundBrush" : "StepRepresentationHyperlinkForegrounDisableddBrush")
                                            .Select(resourceName => Application.Current.FindResource(resourceName))
                                            .ToBinding();

            var textBinding = new Binding("ValueRepresentation", BindingMode.OneWay)
            {
                Converter = (IValueConverter?)Application.Current?.FindResource("ValueRepresentationConverter")
            };

            // Parsed text with no inline collection is returned as is, with no links wired.
            if (resultTextBlock.Inlines is not { } inlines)
            {
                return resultTextBlock;
            }

            // The third value is optional. Without it, the links show their values but handle no
            // clicks.
            var stepView = values.Count > 2 ? values[2] as ScriptDocumentView : null;

            foreach (var inline in inlines)
            {
                if (inline is not InlineUIContainer container)
                {
                    continue;
                }

                container.Child[!TextBlock.ForegroundProperty] = foreground;
                container.Child[!TextBlock.TextProperty] = textBinding;
                // Each child's Name was set from a property name during replacement, so this finds
                // that property's value.
                container.Child.DataContext = abstractStep.PropertyValues.First(x => x.PropertyName == container.Child.Name);
                container.Child.Tag = abstractStep;

                if (stepView == null)
                {
                    continue;
                }

                // The weak subscription keeps these generated controls from holding the view
                // alive.
                WeakEventHandlerManager.Subscribe<InputElement, PointerReleasedEventArgs, ScriptDocumentView>(
                    container.Child, "PointerReleased", stepView.HandleExpressionTextBlockPointerPressedAsync);
            }

            return resultTextBlock;
        }

        // Missing or mistyped inputs leave the target unset.
        return AvaloniaProperty.UnsetValue;
    }
}
