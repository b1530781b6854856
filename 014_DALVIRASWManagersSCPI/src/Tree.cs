/*
 * Singleton root of the SCPI command tree that Parser queries. AddCommand registers each artifact
 * twice, along its long and its short colon-separated name, so either spelling reaches the same
 * artifact. GetCommandNode tries four steps in order: an exact root key for names with "*", an
 * exact first keyword, a root key containing the first keyword, and finally a search of every
 * branch with the whole path that keeps the shallowest match without "*".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVIRA.SoftwareManager.SWMPrimitives;

namespace DALVIRA.SWManagers.SCPI
{
    public sealed class Tree
    {
        private static readonly Tree _source;

        static Tree()
        {
            _source = new Tree();
        }

        private Tree()
        {
        }

        public static Tree Source => _source;

        private Dictionary<string, AbstractNode> level = new Dictionary<string, AbstractNode>();

        public void AddCommand(ScpiArtifact command)
        {
            string longName = command.LongName;
            string shortName = command.ShortName;
            string[] longNameNodes = longName.Split(":");
            string[] shortNameNodes = shortName.Split(":");
            // A leading ":" is dropped only when both names have it; otherwise it leaves an empty
            // first keyword.
            if (longName.IndexOf(":", StringComparison.Ordinal) == 0 && shortName.IndexOf(":", StringComparison.Ordinal) == 0)
            {
                longName = longName.Substring(1, longName.Length - 1);
                longNameNodes = longName.Split(":");
                shortName = shortName.Substring(1, shortName.Length - 1);
                shortNameNodes = shortName.Split(':');
            }
            // Adds into existing branches when both first keywords already exist; otherwise each
            // branch is reused when present and built new when missing.
            if (level.ContainsKey(longNameNodes[0]) && level.ContainsKey(shortNameNodes[0]))
            {
                ((Node)level[longNameNodes[0]]).AddCommandNode(longNameNodes[1..], command);
                ((Node)level[shortNameNodes[0]]).AddCommandNode(shortNameNodes[1..], command);
            }
            else
            {
                // Keeps any existing branch with this key, so commands added under it earlier
                // remain.
                var tmp = level.ContainsKey(longNameNodes[0]) ? (Node)level[longNameNodes[0]] : new Node{ Id = longNameNodes[0] };
                // A name with one keyword, such as "*ESE", passes an empty path, so its leaf lands
                // under "DefaultCommand" inside the root node.
                tmp.AddCommandNode(longNameNodes[1..], command);
                level[longNameNodes[0]] = tmp;
                level[longNameNodes[0]].Id = longNameNodes[0];

                // With identical long and short names, this reaches the same node and writes the
                // leaf again under the same key.
                var tmp2 = level.ContainsKey(shortNameNodes[0]) ? (Node)level[shortNameNodes[0]] : new Node { Id = shortNameNodes[0] };
                tmp2.AddCommandNode(shortNameNodes[1..], command);
                level[shortNameNodes[0]] = tmp2;
                level[shortNameNodes[0]].Id = shortNameNodes[0];
            }

        }

        public CommandNode GetCommandNode(string longName)
        {
            if (longName == null)
            {
                return null;
            }

            if (longName.IndexOf(":", StringComparison.Ordinal) == 0)
            {
                longName = longName.Substring(1, longName.Length - 1);
            }
            string[] commandNames = longName.Split(":");

            // Names with "*" match only a whole root key, such as "*ESE".
            if (longName.Contains("*"))
            {
                if (level.ContainsKey(longName))
                {
                    return level[longName].GetCommandNode(commandNames).Item2;
                }

                return null;
            }

            if (level.ContainsKey(commandNames[0]))
            {
                // The rest of the path goes to the branch: "SOUR:VOLT" looks up ["VOLT"] in branch
                // "SOUR".
                return level[commandNames[0]].GetCommandNode(commandNames[1..]).Item2;
            }

            // Substring match on the key; a branch is used only when it holds the rest of the
            // path.
            foreach (var node in level)
            {
                // A first keyword "SOUR" enters a branch keyed "SOURce"; Contains is ordinal, so
                // "sour" does not.
                if (node.Key.Contains(commandNames[0]))
                {
                    var found = node.Value.GetCommandNode(commandNames[1..]);
                    if (found.Item2 != null)
                    {
                        return found.Item2;
                    }
                }
            }

            List<(int, AbstractNode)> nodesFound = new List<(int, AbstractNode)>();
            foreach (var node in level.Values)
            {
                // The whole path is passed, so the first keyword may sit anywhere below the root.
                var res = node.GetCommandNode(commandNames);
                if (res.Item2 != null)
                {
                    // Star commands are left out of this fallback, so they resolve only by an
                    // exact key.
                    if (!((CommandNode)res.Item2).Command.ID.Contains("*"))
                    {
                        nodesFound.Add((res.Item1, res.Item2));
                    }
                }
            }
            var filteredNodes = nodesFound.Where(item => item.Item2 != null).ToList();
            // Ties at the smallest depth take the first branch in enumeration order.
            var commandsFound = filteredNodes.Where(item => item.Item1 == filteredNodes.Min(tuple => tuple.Item1)).ToList();
            
            if (commandsFound.Count == 0)
                return null;
            return (CommandNode)commandsFound[0].Item2;

        }
    }
}
