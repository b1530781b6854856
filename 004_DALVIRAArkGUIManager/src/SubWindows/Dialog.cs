/*
 * Base for the dialogs that TypeBasedWindow creates, holding a caller's id and a type code.
 */
using System.Collections.Generic;

namespace DALVIRA.ArkGUIManager.SubWindows
{
    class Dialog
    {
        private readonly short _id;
        
        public short Type 
        {
            get
            {
                return (short)_type;
            }
        }
        
        protected DialogType _type = DialogType.Undefined;

        public Dialog(short id)
        {
            _id = id;
        }

        /// <summary>
        /// Returns the id, then the type code. A FileDialog made with id 7 gives {7, 1}.
        /// </summary>
        public virtual List<object> GetData()
        {
            return new List<object> { _id, Type };
        }
    }
}
