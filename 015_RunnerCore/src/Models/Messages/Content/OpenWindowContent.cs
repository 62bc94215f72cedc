/*
 * Content for opening a window with a title and description; Data exposes the description, or an
 * empty string when it is null.
 */
using System;

namespace Runner.Core.Models.Messages.Content
{
    public class OpenWindowContent : IContent
    {
        public ContentType ContentType => ContentType.OpenWindow;
        public string Title { get; set; }
        public string Description { get; set; }
        public bool HasParent => false;
        public string Data => Description ?? String.Empty;
    }
}
