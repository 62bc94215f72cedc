/*
 * Declares a mutable record with integer CharacterCount and CaretOffset properties.
 */
namespace Activities.Desktop.Linux.Core
{
    internal record TextProperties
    {
        public int CharacterCount { get; set; }
        public int CaretOffset { get; set; }
    }
}
