/*
 * Immutable pairing of an option name with its description text.
 */
namespace VALVINOR.Logic.Steps
{
    public record StepOption(string OptionName, string OptionDescription);
}
