/*
 * Copies the text, description task and tags of a completion library item into a settable object,
 * which Coder returns to editors.
 */
using System.Collections.Immutable;
using CodeContractor.Completion;

namespace VALVINOR.Engine;

public class CompletionItemImpl : CompletionItem
{
    public string Text
    {
        get;set;
    }

    public  Task<string?>? Description { get; set; }

    public  ImmutableArray<string> Tags
    {
        get;set;
    }

    public CompletionItemImpl(CompletionItem basic)
    {
        Text = basic.Text;
        Description = basic.Description;
        Tags = basic.Tags;
    }
}
