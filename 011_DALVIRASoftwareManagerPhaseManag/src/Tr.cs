/*
 * Holds English caption texts as public static strings, named by the prefixes label, box or
 * control and grouped by blank lines.
 */
using Newtonsoft.Json.Linq;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    public static class Tr
    {
        /// <summary>
        /// The fields are not readonly, so any code can reassign a caption at run time, and readers
        /// get whatever value is current when they read it.
        /// </summary>
        public static string labelSystemMenu = "System Menu";
        public static string controlSystem = "System";
        public static string controlIOconfig = "I/O Config";
        public static string controlUserInterface = "User Interface";
        public static string controlPower = "Power On Config";
        public static string controlRestDefaults = "Restore Defaults";
        public static string controlAlignments = "Alignments";
        public static string controlLicensing = "Licensing";
        public static string controlSecurity = "Security";
        public static string controlDiagnostics = "Diagnostics";
        public static string controlService = "Service";
        /// <summary>
        /// A box field begins each group. The control fields that follow it, up to the next blank
        /// line, belong to that group by position only, since nothing in the class links them.
        /// </summary>
        public static string boxOSLinks = "OS Links";
        public static string controlWinPanel = "Control";
        public static string controlHomeDir = "Home";
        public static string controlBrowser = "Brows";
        public static string controlCalculator = "Calc";
        public static string controlCmd = "CMD";

        public static string boxApp = "Application Controls";
        public static string controlMinimApp = "Mini";
        public static string controlCloseApp = "Close";

        public static string boxShow = "Show Info";
        public static string controlShowSystem = "Show System Info";
        public static string controlShowHW = "Show Hardware Info";
        public static string controlShowOptions = "Show Options Info";
        public static string controlShowLXI = "Show LXI Info";

        /// <summary>
        /// A text need not match its field name: controlSound holds On/Off.
        /// </summary>
        public static string boxSound = "Sound";
        public static string controlSound = "On/Off";

        public static string boxSwUpdate = "Software Update";
        public static string controlSwUpdate = "Check For Update";

        /// <summary>
        /// These last captions stand outside any box group.
        /// </summary>
        public static string controlBack = "Back";
        public static string controlGRIB = "GRIB";
        public static string controlSCPI = "SCPI";
        public static string controlWebPasswordReset = "WebPasswordReset";
        public static string controlSystemIDN = "System IDN Response";
        public static string controlLXI = "LXI";
    }
}
