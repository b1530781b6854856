/*
 * Inner node of the SCPI command tree: a dictionary of children keyed by keyword, where each child
 * is another Node or a CommandNode leaf. AddCommandNode builds the path one keyword per level and
 * puts the leaf inside the last keyword's node, keyed by that keyword or by "DefaultCommand" for
 * default commands. GetCommandNode walks a keyword path down the same structure and returns the
 * leaf with the number of levels it passed. When a keyword is not a direct child, it searches all
 * children and keeps an answer only if it is unique at the smallest depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALVIRA.SWManagers.SCPI
{
    public class Node : AbstractNode
    {
        /// <summary>
        /// Holds the children by keyword; adding a leaf under an existing key replaces that leaf,
        /// while an existing Node is reused.
        /// </summary>
        protected Dictionary<string, AbstractNode> _level = new Dictionary<string, AbstractNode>();

        public void AddCommandNode(string[] parts, SoftwareManager.SWMPrimitives.ScpiArtifact command, string commandNodeName = "")
        {
            // The key comes from the first part when there is one, else from the caller's name,
            // else "DefaultCommand". For example, parts ["VOLT"] for a non-default command lead to
            // Node "VOLT" holding a leaf "VOLT".
            string id = "DefaultCommand";
            int partsCount = parts.Length;
            if (!string.IsNullOrWhiteSpace(commandNodeName))
                id = commandNodeName;
            if (partsCount > 0)
                id = parts[0];

            switch (partsCount)
            {
                case 0:
                {
                    _level[id] = new CommandNode(id, command);
                    break;
                }

                case 1:
                {
                    if (!_level.ContainsKey(id))
                    {
                        _level[parts[0]] = new Node {Id = parts[0]};
                    }

                    // The last keyword names the leaf after itself unless the command is default;
                    // a default leaf is keyed "DefaultCommand" so that an empty-path lookup can
                    // find it.
                    if (command.IsDefaultCommand)
                        ((Node) _level[parts[0]]).AddCommandNode(parts[1..], command);
                    else
                        ((Node) _level[parts[0]]).AddCommandNode(parts[1..], command, parts[0]);
                    break;
                }

                default:
                {
                    if (!_level.ContainsKey(id))
                    {
                        _level[parts[0]] = new Node {Id = parts[0]};
                    }

                    ((Node) _level[parts[0]]).AddCommandNode(parts[1..], command);
                        
                    break;
                }
            }
        }

        public override (int, CommandNode) GetCommandNode(string[] parts)
        {
            int partsCount = parts.Length;
            
            // An empty path means every keyword was used up, so the default command is wanted: the
            // first default leaf met while going through the children in order, either directly or
            // further down.
            if (partsCount == 0)
            {
                CommandNode defaultNode = null;
                foreach (AbstractNode level in _level.Values)
                {
                    if (level is CommandNode commandNode && commandNode.IsDefaultCommand)
                    {
                        defaultNode = commandNode;
                        return (1, defaultNode);
                    }

                    (int, CommandNode) tuple = level.GetCommandNode(parts);
                    if (tuple.Item2 == null || !tuple.Item2.IsDefaultCommand) continue;
                    return (1, tuple.Item2);
                }

                return (0, null);
            }
            
            string id = parts[0];
            
            switch (partsCount)
            {
                case 1 when _level.ContainsKey(parts[0]):
                    // Passes the same one-element path on, so the child Node finds its leaf under
                    // the same keyword.
                    return _level[parts[0]].GetCommandNode(parts);
                case 1 when !_level.Any():
                    return (0, null);
                case 1:
                    // Children are tried in order; the first one that yields a leaf answers.
                    foreach (AbstractNode level in _level.Values)
                    {
                        (int, CommandNode) tuple = level.GetCommandNode(parts);
                        // Reached when a Node is asked for its own keyword but has no child with
                        // that key. A default leaf then answers: for example, Node "VOLT" holding
                        // only "DefaultCommand" returns that leaf for ["VOLT"].
                        if (tuple.Item2 == null && level is CommandNode commandNode && commandNode.IsDefaultCommand)
                            return (1, commandNode);
                        if (tuple.Item2 != null)
                            return tuple;
                    }
                    return (0, null);
            }

            if (!_level.Any()) 
                return (0, null);
            
                if (_level.ContainsKey(parts[0]))
                {
                    // On an exact keyword match, descend with the rest of the path and count this
                    // level in the depth.
                    var (nodeNesting, command) = _level[parts[0]].GetCommandNode(parts[1..]);
                    return (nodeNesting + 1, command);
                }
                
                // With no exact child, every child is searched with the whole path, so an
                // intermediate keyword may be skipped.
                List<(int, CommandNode)> nodesFound = new List<(int, CommandNode)>();

                foreach (AbstractNode level in _level.Values)
                {
                    if (!_level.ContainsKey(id))
                    {
                        var (nodeNesting, command) = level.GetCommandNode(parts);
                        if (command != null)
                        {
                            nodesFound.Add((nodeNesting, command));
                        }
                        continue;
                    }

                    nodesFound.Add(_level[parts[0]].GetCommandNode(parts[1..parts.Length]));
                }
                
                // Keeps only the hits at the smallest depth. Depths 2, 2, 3 leave two hits and
                // give (0, null); a single hit at depth 1 gives (2, leaf).
                var commandsFound = nodesFound.Where(item => item.Item2 != null).ToList()
                    .Where(item => item.Item1 == nodesFound.Min(tuple => tuple.Item1)).ToList();

                switch (commandsFound.Count)
                {
                    case > 1:
                        return (0, null);
                    
                    case < 1:
                        return (0, null);
                }
                
            var (nd, cmdNode) = commandsFound[0];
            return (nd + 1, cmdNode);
        }
    }
}
