/*
 * Carries an output node map; the public setter lets handlers replace it.
 */
using SytaRia.Model.Outputs.Nodes;

namespace SytaRia.Model.EventArgs;

public class NodeMapEventArgs : System.EventArgs
{
    public NodeMapEventArgs(OutputNodeMap nodeMap) =>
        NodeMap = nodeMap;

    public OutputNodeMap NodeMap { get; set; }
}
