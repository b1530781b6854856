/*
 * A dialog tagged with the system menu code.
 */
namespace DALVIRA.ArkGUIManager.SubWindows
{
    class SystemMenu : Dialog
    {
        public SystemMenu(short id) : base(id)
        {
            _type = DialogType.SystemMenu;
        }
    }
}
