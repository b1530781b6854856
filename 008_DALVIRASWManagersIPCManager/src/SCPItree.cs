/*
 * Builds a static tree of colon-separated command addresses and looks up path segments in it. Each
 * node has a full name and a short name made of the full name's uppercase letters and digits.
 * Names starting with '*' keep the full name as their short name, and names wrapped in brackets
 * are marked optional with the brackets removed. Lookup ignores case, accepts either name, a
 * trailing '?' or an implied suffix 1, and can look through an optional node into its children.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace DALVIRA.SWManagers.IPCManager {
    public class SCPInode {
        private string m_FullNume;
        private string m_ShortName;

        public string FullName => m_FullNume;
        public string ShortName => m_ShortName;

        /// <summary>
        /// Set for names starting with '*'; such nodes match only their exact name or that name
        /// plus '?'.
        /// </summary>
        public bool IsCommonCommand = false;
        public bool IsOptionalKeyword = false;
        /// <summary>
        /// Payload given at registration; AddChild fills it later if the node was first created
        /// without one.
        /// </summary>
        public string strBody;

        public SCPInode(string FullNume, string Name) {
            m_FullNume = FullNume;
            SetShortNameFromLongName(FullNume);
            strBody = Name;
        }

        private void SetShortNameFromLongName(string _FullName) {
            // An empty name throws here, since it has no index 0.
            if (_FullName[0] == '*') {
                m_ShortName = _FullName;
                IsCommonCommand = true;
            }
            else {
                // Collects each uppercase letter and digit, e.g. "CHANnel1" gives "CHAN1" and
                // "[SOURce]" gives "SOUR".
                Regex l_regex = new Regex("([A-Z0-9])");
                MatchCollection l_matches = l_regex.Matches(_FullName);
                foreach (Match l_match in l_matches) {
                    m_ShortName += l_match;
                }

                // Only a name that both starts with '[' and ends with ']' is optional; the short
                // name above already skipped the brackets.
                if (_FullName.IndexOf("[") == 0 && _FullName.IndexOf("]") == (_FullName.Length - 1)) {
                    IsOptionalKeyword = true;
                    m_FullNume = m_FullNume.Replace("[", "");
                    m_FullNume = m_FullNume.Replace("]", "");
                }
            }
        }
    }

    public class SCPItree {
        /// <summary>
        /// One shared root for the whole process, created by CreateRoot or by the first
        /// RegisterCommand.
        /// </summary>
        private static SCPItree m_root;
        private        SCPInode m_node;
        public static SCPItree Root => m_root;
        public  SCPInode Node => m_node;

        /// <summary>
        /// New children go to the front, so when two children could match, the most recently added
        /// one is found first.
        /// </summary>
        LinkedList<SCPItree> childrens;

        public SCPItree(SCPInode Node) {
            m_node = Node;
            childrens = new LinkedList<SCPItree>();
        }

        public static void CreateRoot() {
            if (m_root != null) throw new Exception("tree has root already!");
            m_root = new SCPItree(new SCPInode("root", "root"));
            m_root.childrens = new LinkedList<SCPItree>();
        }

        /// <summary>
        /// Leaves the child list null; HasChild and GetChild then report no children.
        /// </summary>
        public SCPItree() {
        }

        /// <summary>
        /// Lowercases the query and strips brackets, then checks children in list order. For
        /// example, "volt?" matches "VOLTage" through its short name plus '?', and "chan" matches
        /// "CHANnel1" through the implied 1.
        /// </summary>
        public bool HasChild(string NodeName) {
            NodeName = NodeName.ToLower();
            NodeName = NodeName.Replace("[", "");
            NodeName = NodeName.Replace("]", "");
            if (childrens != null)
                foreach (SCPItree l_node in childrens) {
                    if (l_node.Node.IsCommonCommand) {
                        if (l_node.Node.FullName.ToLower() == NodeName ||
                            l_node.Node.ShortName.ToLower() == NodeName) {

                            return true;
                        }

                        if (l_node.Node.FullName.ToLower() + "?" == NodeName ||
                            l_node.Node.ShortName.ToLower() + "?" == NodeName) {

                            return true;
                        }
                    }
                    else if (l_node.Node.FullName.ToLower() == NodeName || l_node.Node.ShortName.ToLower() == NodeName)
                        return true;
                    else if (l_node.Node.FullName.ToLower() == NodeName + "1" || l_node.Node.ShortName.ToLower() == NodeName + "1")
                        return true;
                    else if (l_node.Node.FullName.ToLower() + "?" == NodeName ||
                             l_node.Node.ShortName.ToLower() + "?" == NodeName)
                        return true;
                    else if (l_node.Node.IsOptionalKeyword && l_node.HasOptionalChild(NodeName)) {
                        return true;
                    }
                }

            return false;
        }

        public SCPItree GetChild(string NodeName) {
            // An empty name returns the static root, not this node.
            if (NodeName == "") return m_root;
            NodeName = NodeName.ToLower();
            NodeName = NodeName.Replace("[", "");
            NodeName = NodeName.Replace("]", "");
            if (childrens != null)
                foreach (SCPItree l_node in childrens) {
                    if (l_node.Node.IsCommonCommand) {
                        if (l_node.Node.FullName.ToLower() == NodeName ||
                            l_node.Node.ShortName.ToLower() == NodeName) {

                            return l_node;
                        }

                        if (l_node.Node.FullName.ToLower() + "?" == NodeName ||
                            l_node.Node.ShortName.ToLower() + "?" == NodeName) {

                            return l_node;
                        }
                    }
                    else if (l_node.Node.FullName.ToLower() == NodeName || l_node.Node.ShortName.ToLower() == NodeName)
                        return l_node;
                    else if (l_node.Node.FullName.ToLower() == NodeName + "1" || l_node.Node.ShortName.ToLower() == NodeName + "1")
                        return l_node;
                    else if (l_node.Node.FullName.ToLower() + "?" == NodeName ||
                             l_node.Node.ShortName.ToLower() + "?" == NodeName)
                        return l_node;
                    else if (l_node.Node.IsOptionalKeyword && l_node.HasOptionalChild(NodeName)) {
                        // Returns the grandchild inside the optional node, skipping that level.
                        return l_node.GetFromOptionalChild(NodeName);
                    }
                }

            return null;
        }

        public bool HasOptionalChild() {
            foreach (SCPItree l_child in childrens) {
                if (l_child.Node.IsOptionalKeyword) return true;
            }

            return false;
        }

        public bool HasOptionalChild(string childrenName) {
            // Applies the same matching rules as HasChild to this node's children.
            if (HasChild(childrenName)) return true;
            return false;
        }

        public SCPItree GetFromOptionalChild(string childrenName) {
            return GetChild(childrenName);
        }

        public SCPItree GetOptionalChild() {
            foreach (SCPItree l_child in childrens) {
                if (l_child.Node.IsOptionalKeyword) return l_child;
            }

            return null;
        }

        /// <summary>
        /// Adds a node only when no child matches yet; otherwise it fills a missing body once and
        /// never overwrites one. Returns the matched node, which for an optional child may be a
        /// grandchild.
        /// </summary>
        public SCPItree AddChild(string SCPINodeName, string Name) {
            if (!HasChild(SCPINodeName)) {
                childrens.AddFirst(new SCPItree(new SCPInode(SCPINodeName, Name)));
            }
            else if (Name != null && GetChild(SCPINodeName).Node.strBody == null) {
                GetChild(SCPINodeName).Node.strBody = Name;
            }

            return GetChild(SCPINodeName);
        }

        public static void RegisterCommand(string SCPIAddress, string Name) {
            if (Root == null) CreateRoot();
            SCPItree l_node = Root;
            // E.g. "SOURce:VOLTage" splits into two segments, each added beneath the previous one;
            // empty segments, such as from a leading colon, are skipped.
            String[] l_names = Regex.Split(SCPIAddress, ":");
            if (l_names.Length < 1) return;

            string l_body = null;
            for (var i = 0; i < l_names.Length; i++) {
                // Only the last segment receives Name; earlier segments pass null and so keep any
                // body they already have.
                if (i == l_names.Length - 1) l_body = Name;
                if (l_names[i].Trim() == "") continue;
                l_node = l_node.AddChild(l_names[i].Trim(), l_body);
            }
        }

        /// <summary>
        /// Registers ElementsCount commands, replacing every '#' in both address and name with 1, 2
        /// and so on; e.g. "CHANnel#:GAIN" with a count of 2 yields CHANnel1:GAIN and
        /// CHANnel2:GAIN. Nothing is registered if either string is null or lacks '#'.
        /// </summary>
        public static void RegisterArray(string SCPIAddress, string Name, ushort ElementsCount) {
            if (SCPIAddress == null || Name == null) return;
            string l_marker = "#";
            int l_scpiMarkerIndex = SCPIAddress.IndexOf(l_marker);
            int l_nameMarkerIndex = Name.IndexOf(l_marker);
            if (l_scpiMarkerIndex == -1 || l_nameMarkerIndex == -1) return;

            for (int i = 0; i < ElementsCount; i++) {
                RegisterCommand(
                    SCPIAddress.Replace(l_marker, (i + 1).ToString()),
                    Name.Replace(l_marker, (i + 1).ToString()));

            }
        }


    }
}
