/*
 * Manages the GUI artifacts and hands them out on request. The constructor marks the manager as
 * dummy and registers one TypeBasedWindow and one SystemMenuWindow, each given the manager.
 * RequestArtifact resolves an id to a non-abstract IGUIArtifact class in this assembly. It then
 * returns the registered artifact that matches type, id and parameter, or builds and registers a
 * new one. The State setter is the one place that raises OnManagerStateChanged.
 */
using DALVIRA.Abstraction;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DALVIRA.ArkGUIManager
{
    public class ArkGUIManager : IManager
    {
        private ManagerState _state;

        public string ID
        {
            get
            {
                return "ArkGUIManager";
            }
        }

        /// <summary>
        /// Methods carrying this attribute, such as the three in TypeBasedWindow, are the ones the
        /// manager marks as callable.
        /// </summary>
        public Type MethodMark
        {
            get
            {
                return typeof(ArcMethodAttribute);
            }
        }

        public ManagerState State {
            get
            {
                return _state;
            }
            private set
            {
                _state = value;
                // In the constructor no handler can be attached yet, so setting dummy there raises
                // nothing.
                OnManagerStateChanged?.Invoke(this, new ManagerEventArgs { State = _state });
            }
        }

        private List<IArtifact> Artifacts = new List<IArtifact>();

        public event ManagerEvent OnManagerStateChanged;
        public event ManagerRequestEvent OnAsyncManagerRequestArtifact;
        public event RequestArtifactMethods OnRequestArtifactMethods;

        public ArkGUIManager()
        {
            State = ManagerState.dummy;
            Artifacts.Add(new SubWindows.TypeBasedWindow(this));
            Artifacts.Add(new SubWindows.SystemMenuWindow(this));
        }

        /// <summary>
        /// The id must already be lower case, because it is compared with the lowered class name.
        /// For example, "typebasedwindow" finds TypeBasedWindow, while "TypeBasedWindow" finds
        /// nothing and the method returns null.
        /// </summary>
        public IArtifact RequestArtifact(string type, string id, string param)
        {
            IArtifact ret = null;
            foreach (var type_ in Assembly.GetExecutingAssembly().ExportedTypes)
            {
                if (type_.GetInterface(typeof(IGUIArtifact).FullName) != null && !type_.IsAbstract && type_.Name.ToLower() == id)
                {
                    // Matching ignores case in all three fields. RequestArtifact("dialog",
                    // "typebasedwindow", "") finds the window registered in the constructor.
                    var result = Artifacts.FindAll(
                        artifact =>
                        {
                            return
                                String.Compare(artifact.Type, type, true) == 0 &&
                                String.Compare(artifact.ID, id, true) == 0 &&
                                String.Compare(artifact.Parameter, param, true) == 0;
                        }
                        );
                    // Zero matches, or more than one, both lead to building a new instance
                    // instead.
                    if (result.Count == 1)
                    {
                        ret = result[0];
                        break;
                    }
                    else
                    {
                        // A type without a public parameterless constructor, as both windows
                        // shown here, gives no new instance, and the request is answered null.
                        var newArtifact = type_.GetConstructor(System.Type.EmptyTypes)?.Invoke(new object[] { }) as IArtifact;
                        if (newArtifact != null)
                            Artifacts.Add(newArtifact);
                        ret = newArtifact;
                        break;
                    }
                }
            }
            return ret;
        }
    }
}
