/*
 * Raises an exception on request, chosen by option. Option 0 throws a new Exception carrying Text.
 * Any other option throws the object held in the Exception property. The Options attributes tie
 * Text to option 0 and Exception to option 1. GetRepresentation uses the same zero-or-other test.
 */
using System;
using VALVINOR.Core.Attributes;
using VALVINOR.Enums;
using VALVINOR.Core.Base;
using VALVINOR.Engine;
using VALVINOR.Properties;

namespace VALVINOR.Core.Base;

/// <summary>
/// The throw exception.
/// </summary>
[LocalizableScreenName(nameof(LocalizedStrings.Activities_ThrowExceprion_ScreenName))]
[LocalizablePath(nameof(LocalizedStrings.Activities_ThrowExceprion_Path))]
[LocalizableDescription(nameof(LocalizedStrings.Activities_ThrowExceprion_Description))]
[Image(typeof(ThrowException), "VALVINOR.BaseActivities.Icons.throw_exception.svg")]
[LocalizableOptionList(nameof(LocalizedStrings.Activities_ThrowExceprion_Option0), nameof(LocalizedStrings.Activities_ThrowExceprion_Option1))]
[DisallowExceptionHandling(true)]
[PlatformCompatibility(PlatformCompatibilityTypes.Windows, PlatformCompatibilityTypes.Linux)]
[PathIndex(10, 80)]
public class ThrowException : Activity {
    #region Properties

    /// <summary>
    /// Used only with option 0, where it becomes the message of the new exception.
    /// </summary>
    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ThrowExceprion_Text_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_ThrowExceprion_Text_Description))]
    [IsRequired(true)]
    [Options(0)]
    public string Text { get; set; }

    [LocalizableScreenName(nameof(LocalizedStrings.Activities_ThrowExceprion_Exception_ScreenName))]
    [LocalizableDescription(nameof(LocalizedStrings.Activities_ThrowExceprion_Exception_Description))]
    [IsRequired(true)]
    [Options(1)]
    public Exception Exception { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// The execute by settings.
    /// </summary>
    /// <param name="optionID">
    /// The option id.
    /// </param>
    public override void Execute(int? optionID) {
        // A null optionID is not equal to 0, so it falls to the else branch and throws the
        // Exception property.
        if (optionID == 0) {
            throw new Exception(Text);
        } else {
            // Throwing an existing object resets its stack trace to this point. If the property is
            // null, the runtime throws a NullReferenceException instead.
            throw Exception;
        }
    }

    /// <summary>
    /// Chooses the text with the same test as Execute, so null maps to the option 1 representation.
    /// </summary>
    public override string GetRepresentation(int? optionID) {
        return optionID == 0 ?
           LocalizedStrings.Activities_ThrowExceprion_Representation_Option0
           : LocalizedStrings.Activities_ThrowExceprion_Representation_Option1;
    }

    #endregion
}
