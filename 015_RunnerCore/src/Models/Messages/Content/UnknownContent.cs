/*
 * Placeholder content with Unknown type, no parent and empty Data.
 */
using System;

namespace Runner.Core.Models.Messages.Content
{
    public class UnknownContent : IContent
    {
        public ContentType ContentType => ContentType.Unknown;
        public bool HasParent => false;
        public string Data => String.Empty;
    }
}
