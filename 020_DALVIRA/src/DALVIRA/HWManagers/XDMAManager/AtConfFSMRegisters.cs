using System;

namespace DALVIRA.HWManagers.XDMAManager
{
    /// <summary>
    /// Register transfers of the command channel: the host writes CR and the command page, and
    /// reads SR, in the block memory laid out by eFsmRegisterOffset.
    /// </summary>
    public partial class AtConfFSM
    {
        private unsafe void SetControlRegister(ref ControlRegister _Register)
        {
            BitConverter.TryWriteBytes(new Span<byte>(buffer, (int)eFsmRegisterOffset.CR, (int)eFsmRegisterSize.CR), _Register.register);
            fixed (byte* LPointer = buffer)
                driver.Write(nodeParam, (ulong)eFsmRegisterOffset.CR, LPointer, (ulong)eFsmRegisterOffset.CR, (int)eFsmRegisterSize.CR);
        }

        /// <summary>
        /// The page goes out first and the control word after it, so the unit finds the whole
        /// command in place when it sees SET_COMMAND.
        /// </summary>
        private unsafe void SetCommand(ref ControlRegister _Register, byte[] _Command)
        {
            _Command.CopyTo(buffer, (int)eFsmRegisterOffset.DATA);
            fixed (byte* LPointer = buffer)
                driver.Write(nodeParam, (ulong)eFsmRegisterOffset.DATA, LPointer, (ulong)eFsmRegisterOffset.DATA, _Command.Length);
            SetControlRegister(ref _Register);
        }

        /// <summary>
        /// Reads SR into _Register; false when the read fails.
        /// </summary>
        private unsafe bool GetCommand(ref StatusRegister _Register)
        {
            uint LValue = 0;
            if (driver.Read(nodeParam, 0, &LValue, (ulong)eFsmRegisterOffset.SR, (int)eFsmRegisterSize.SR) != 0)
                return false;
            _Register.register = LValue;
            return true;
        }

        /// <summary>
        /// Waits until the unit has cleared SR.
        /// </summary>
        private void GetCommandZero(ref StatusRegister _Register)
        {
            while (GetCommand(ref _Register) && _Register.register != 0)
                System.Threading.Thread.Sleep(0);
        }
    }
}
