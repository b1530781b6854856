/*
 * Leaf of the command tree that holds one ScpiArtifact and answers a lookup only when the path is
 * exactly its own Id.
 */
namespace DALVIRA.SWManagers.SCPI
{
    public class CommandNode : AbstractNode
    {
        private SoftwareManager.SWMPrimitives.ScpiArtifact _command;

        public SoftwareManager.SWMPrimitives.ScpiArtifact Command
        {
            get => _command;
            // Only fills an empty slot, so a stored artifact is never replaced through this
            // setter.
            private set
            {
                if (_command == null)
                {
                    _command = value;
                }
            }
        }

        private bool _isDefaultCommand;

        public bool IsDefaultCommand => _isDefaultCommand;

        public CommandNode(string name, SoftwareManager.SWMPrimitives.ScpiArtifact command)
        {
            Id = name;
            _command = command;
            // command must be non-null, since its IsDefaultCommand is read here.
            _isDefaultCommand = command.IsDefaultCommand;
        }

        public override (int, CommandNode) GetCommandNode(string[] parts)
        {
            // Example: with Id "VOLT", the path ["VOLT"] gives (1, this), while [] or ["VOLT",
            // "LEV"] give (0, null).
            return parts.Length == 1 && Id == parts[0] ? (1, this) : (0, null);
        }
    }
}
