using UI.Flowchart.Enums;
using UI.Flowchart.ViewModels.Connectors;
using UI.Flowchart.ViewModels.StepNodes;

namespace UI.Flowchart.Models;

/// <summary>
/// An arrow end was dropped onto a node (Connected) or away from the node it had (Disconnected).
/// </summary>
public sealed class ConnectionChangedEventArgs : EventArgs
{
    public ConnectionChangedEventArgs(ConnectionAction action, NodeViewModel node, ArrowConnectorViewModel arrowConnector)
    {
        Action = action;
        Node = node;
        ArrowConnector = arrowConnector;
    }

    public ConnectionAction Action { get; }
    public NodeViewModel Node { get; }
    public ArrowConnectorViewModel ArrowConnector { get; }
}
