namespace Runner.Core.Models.Messages.Content
{
    /// <summary>
    /// The content of one chat message.
    /// </summary>
    public interface IContent
    {
        ContentType ContentType { get; }

        /// <summary>
        /// The message answers another one.
        /// </summary>
        bool HasParent { get; }

        /// <summary>
        /// The content as text.
        /// </summary>
        string Data { get; }
    }

    public enum ContentType
    {
        Unknown,
        Text,
        StylizedText,
        OpenWindow
    }

    public enum StylizedTextType
    {
        Normal,
        Bold,
        Italic
    }
}
