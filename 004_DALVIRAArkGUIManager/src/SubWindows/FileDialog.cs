/*
 * A dialog tagged with the file dialog code; its data is the base id and type.
 */
using System.Collections.Generic;

namespace DALVIRA.ArkGUIManager.SubWindows
{
    class FileDialog : Dialog
    {
        private string _name;

        public FileDialog(short id) : base(id)
        {
            _type = DialogType.FileDialog;
        }

        private string Name { set => _name = value; }

        public override List<object> GetData()
        {
            return base.GetData();
        }
    }
}
