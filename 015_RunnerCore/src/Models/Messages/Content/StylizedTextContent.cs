/*
 * Text content tagged with a style; through IContent it reports StylizedText, but through a
 * TextContent reference it reports plain Text.
 */
namespace Runner.Core.Models.Messages.Content
{
    public class StylizedTextContent : TextContent, IContent
    {
        public StylizedTextContent(string text) : base(text) { }

        public new ContentType ContentType => ContentType.StylizedText;
        public StylizedTextType Style { get; set; }
    }
}
