using System.Threading;
using System.Threading.Tasks;
using Activities.Interactive;
using Interactive.Avalonia.Core;
using Interactive.Avalonia.Dialogs;

namespace Interactive.Avalonia
{
    /// <summary>
    /// Shows a MessageBox step as a MessageWindow; done when the window has closed.
    /// </summary>
    public class MessageBox : IMessage<Activities.Interactive.MessageBox>
    {
        public Task ShowAsync(Activities.Interactive.MessageBox message, CancellationToken cancellationToken)
        {
            return WindowRunner.ShowWindowAsync(
                () => new MessageWindow { Message = message.Message, TimeoutSeconds = message.TimeoutSeconds },
                cancellationToken);
        }
    }

    /// <summary>
    /// Shows an InputBox step as an InputWindow and puts the text entered (null when there is none)
    /// into the step's InputText.
    /// </summary>
    public class InputBox : IMessage<Activities.Interactive.InputBox>
    {
        public async Task ShowAsync(Activities.Interactive.InputBox message, CancellationToken cancellationToken)
        {
            message.InputText = await WindowRunner.ShowWindowAsync(
                () => new InputWindow
                {
                    Message = message.Message,
                    TimeoutSeconds = message.TimeoutSeconds,
                    CanUserSelectFile = message.CanUserSelectFile
                },
                window => window.InputText,
                cancellationToken);
        }
    }
}
