/*
 * Picks a flag icon control for a language, accepting either a Language value or its display
 * string. Match and Build must agree on these two forms. Build turns the item into a Language and
 * then builds one of four settable templates for it.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using VALVINOR.Enums;
using Studio.Settings;

namespace Studio.Views.SettingsScreen;

/// <summary>
/// Template selector for <see cref="Language"/>.
/// </summary>
public sealed class LanguageIconTemplateSelector :
    IDataTemplate
{

    /// <summary>
    /// <para xml:lang="en">
    /// Template for <see cref="Language.Russian"/>.
    /// </para>
    /// <para xml:lang="ru">
    /// Шаблон для <see cref="Language.Russian"/>.
    /// </para>
    /// </summary>
    public IDataTemplate RussiaIconTemplate
    {
        get;
        set;
    }

    /// <summary>
    /// <para xml:lang="en">
    /// Template for <see cref="Language.English"/>.
    /// </para>
    /// <para xml:lang="ru">
    /// Шаблон для <see cref="Language.English"/>.
    /// </para>
    /// </summary>
    public IDataTemplate UnitedKingdomIconTemplate
    {
        get;
        set;
    }

    /// <summary>
    /// <para xml:lang="en">
    /// Template for <see cref="Language.Portuguese"/>.
    /// </para>
    /// <para xml:lang="ru">
    /// Шаблон для <see cref="Language.Portuguese"/>.
    /// </para>
    /// </summary>
    public IDataTemplate BrazilIconTemplate
    {
        get;
        set;
    }

    /// <summary>
    /// <para xml:lang="en">
    /// Template for <see cref="Language.Spanish"/>.
    /// </para>
    /// <para xml:lang="ru">
    /// Шаблон для <see cref="Language.Spanish"/>.
    /// </para>
    /// </summary>
    public IDataTemplate SpainIconTemplate
    {
        get;
        set;
    }

    /// <inheritdoc/>
    public Control? Build(object? item)
    {
        Language language;

        // A display string is turned back into its Language value before it is matched to a flag.
        if (item is string displayValue)
        {
            language = EnumHelper.ConvertFromDisplayValue<Language>(displayValue);
        }
        else if (item is Language tempLanguage)
        {
            language = tempLanguage;
        }
        else
        {
            // Items of any other type get no control.
            return null;
        }

        // The chosen template is built with null data because the flag does not depend on the
        // item. An unset template or a language not listed returns null. For example,
        // Language.Portuguese builds BrazilIconTemplate.
        return language switch
        {
            Language.Russian => RussiaIconTemplate?.Build(null),
            Language.English => UnitedKingdomIconTemplate?.Build(null),
            Language.Portuguese => BrazilIconTemplate?.Build(null),
            Language.Spanish => SpainIconTemplate?.Build(null),
            _ => null
        };
    }

    /// <inheritdoc/>
    public bool Match(object? data)
    {
        // Accepts exactly the two forms Build can handle, so a new accepted item type needs a
        // branch in both methods.
        return data is string or Language;
    }
}
