/*
 * Text content whose message can be replaced later while its parent flag stays fixed; Data always
 * reflects the current TextMessage.
 */
namespace Runner.Core.Models.Messages.Content
{
    public class TextContent : IContent
    {
        public TextContent(string textMessage = null, bool hasParent = false)
        {
            TextMessage = textMessage;
            HasParent = hasParent;
        }
        public bool HasParent { get; }
        public ContentType ContentType => ContentType.Text;
        public string TextMessage { get; set; }
        public string Data => TextMessage;
    }
}
