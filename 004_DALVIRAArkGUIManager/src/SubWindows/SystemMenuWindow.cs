/*
 * A menu artifact with fixed type "menu", id "systemmenuwindow" and an empty parameter, created by
 * the manager's constructor. Building the subwindow does nothing.
 */
using DALVIRA.Abstraction;
using SWMAbstractions;
using System;
using System.Threading;

namespace DALVIRA.ArkGUIManager.SubWindows
{
    public class SystemMenuWindow : ISubWindow, IGUIArtifact
    {
        protected string filePath = "";
        public CancellationTokenSource cts = new CancellationTokenSource();
        public IManager manager;
        public SystemMenuWindow(IManager curManager)
        {
            manager = curManager;
        }
        // Events
        public event EventHandler OnArtifactEvent;

        public string Type
        {
            get
            {
                return "menu";
            }
        }
        public string ID
        {
            get
            {
                // Equals the lowered class name, so RequestArtifact("menu", "systemmenuwindow",
                // "") returns the registered instance.
                return "systemmenuwindow";
            }
        }
        public string Parameter
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Has no setter and no initializer, so it stays null.
        /// </summary>
        public object[] Data { get; }
        public void BuildSubWindow()
        {

        }
    }
}
