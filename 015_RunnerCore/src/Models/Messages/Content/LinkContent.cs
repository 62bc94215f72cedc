/*
 * Immutable content holding a link message set once by the constructor; Data returns it unchanged,
 * and is null when no message is given.
 */
namespace Runner.Core.Models.Messages.Content
{
    public class LinkContent : IContent
    {
        public LinkContent(string linkMessage = null, bool hasParent = false)
        {
            LinkMessage = linkMessage;
            HasParent = hasParent;
        }
        public bool HasParent { get; }
        public ContentType ContentType => ContentType.Text;
        public string LinkMessage { get; }
        public string Data => LinkMessage;
    }
}
