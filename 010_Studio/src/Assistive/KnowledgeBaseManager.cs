using System.Diagnostics;
using Studio.Resources;

namespace Studio.Assistive;

/// <summary>
/// Opens knowledge-base pages in the system's browser.
/// </summary>
public static class KnowledgeBaseManager
{
    public static void OpenMainPage() => OpenInBrowser(KnowledgeBaseLinks.MainPage);

    public static void OpenActivationInstructionsPage() => OpenInBrowser(KnowledgeBaseLinks.ActivationInstructions);

    public static void OpenActivityPageInBrowser(VALVINOR.Logic.ExecutableStep step) => OpenActivityPageInBrowser(step.PageAdress);

    /// <summary>
    /// An activity's page: its address under the knowledge base's main page.
    /// </summary>
    public static void OpenActivityPageInBrowser(string pageAdress) =>
        OpenInBrowser(new Uri(new Uri(KnowledgeBaseLinks.MainPage), pageAdress).ToString());

    /// <summary>
    /// Hands the address to the desktop (xdg-open on Linux).
    /// </summary>
    public static void OpenInBrowser(string url) =>
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
}
