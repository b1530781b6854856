/*
 * Turns one SCPI request string into the artifact it names and its parameter list. The text is
 * split at spaces into a command and parameters, and the command is looked up in the Tree
 * singleton. Parameters are split at commas, or kept as a lone "?" for queries. (null, null) means
 * the text was malformed, while a null artifact with a parameter list means the command was not
 * found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALVIRA.SWManagers.SCPI
{
    public class Parser
    {
        private const string RequestSeparator = " ";
        private const string KeywordSeparator = ":";
        private const string ParameterSeparator = ",";
        private const string QuerySeparator = ";";

        private const string Query = "?";
        
        private static readonly char Newline = '\n';

        public Parser() { }

        public (SoftwareManager.SWMPrimitives.ScpiArtifact, List<string>) ParseInputRequest(string request)
        {
            //Check if request valid
            if (string.IsNullOrWhiteSpace(request))
                return (null, null);

            // A newline is allowed only as the last character and is dropped: "*ESR?\n" becomes
            // "*ESR?", while "A\nB" is rejected.
            if (request.Contains(Newline))
            {
                if (request[^1] != Newline)
                    return (null, null);

                request = request.Remove(request.Length - 1);
            }
            //Seperate command from parameters
            string[] commandWithParameters = request.Split(RequestSeparator);

            string command, parameters;
            switch (commandWithParameters.Length)
            {
                // A single word ending in "?" is a query, so "*ESR?" gives command "*ESR" and
                // parameter "?". A single word with "?" anywhere else matches no case and is
                // rejected.
                case 1 when commandWithParameters[0].Contains(Query) && commandWithParameters[0].LastIndexOf(Query) == commandWithParameters[0].Length - 1:
                    command = commandWithParameters[0].Replace(Query, "");
                    parameters = Query;
                    break;
                // With no space and no "?", a command without parameters (such as *OPC) gets one
                // empty parameter.
                case 1 when !commandWithParameters[0].Contains(Query):
                    command = commandWithParameters[0];
                    parameters = "";
                    break;
                case 2:
                    command = commandWithParameters[0];
                    parameters = commandWithParameters[1];
                    break;
                case 3:
                    command = commandWithParameters[0];
                    // Three words keep their space: "SYST:DATE 1 2" gives the parameter text "1
                    // 2".
                    parameters = $"{commandWithParameters[1]} {commandWithParameters[2]}";
                    break;
                default:
                    return (null, null);
            }

            //Parse command keywords
            SoftwareManager.SWMPrimitives.ScpiArtifact cmd = ParseCommand(command);

            //Parse parameters
            List<string> prmts = ParseParameters(parameters);

            return (cmd, prmts);
        }

        private SoftwareManager.SWMPrimitives.ScpiArtifact ParseCommand(string command)
        {
            //check if it is query command
            if (command.Contains(Query))
            {
                // When parameters follow a space, any "?" stays on the command and must be its
                // last character.
                if (command.LastIndexOf(Query, StringComparison.Ordinal) != command.Length - 1)
                    return null;
            }
            
            //Get command from tree
            CommandNode cmdNode = Tree.Source.GetCommandNode(command);

            return cmdNode?.Command;
        }

        private List<string> ParseParameters(string parameters)
        {
            if (parameters == Query)
                return new List<string> {Query};
            
            // An empty string gives one empty entry, and "1.5,2" gives ["1.5", "2"].
            return parameters.Split(ParameterSeparator).ToList();
        }
    }
}
