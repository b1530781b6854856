/*
 * Lets RequestArtifact find GUI artifacts, which also expose an array of data.
 */
using SWMAbstractions;

namespace DALVIRA.ArkGUIManager
{
    public interface IGUIArtifact : DALVIRA.Abstraction.IArtifact
    {
        object[] Data { get; }
    }
}
