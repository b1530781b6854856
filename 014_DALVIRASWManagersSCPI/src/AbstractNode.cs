/*
 * Base of the command tree: an Id plus a path lookup returning (depth, leaf).
 */
namespace DALVIRA.SWManagers.SCPI
{
    public abstract class AbstractNode
    {
        public string Id { get; set; }
        public abstract (int, CommandNode) GetCommandNode(string[] parts);
    }
}
