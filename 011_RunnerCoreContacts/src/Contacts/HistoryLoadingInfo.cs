namespace Runner.Core.Contacts
{
    /// <summary>
    /// State of loading a contact's message history. The Runner's chat, which loads the history, is not in
    /// this repository, so nothing is kept here yet.
    /// </summary>
    public class HistoryLoadingInfo
    {
    }
}
