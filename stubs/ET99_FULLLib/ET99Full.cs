// Stand-in for the ET99 USB licence dongle (a device, ET99_FULLLib): finds no dongle.
using System.Runtime.InteropServices;

namespace ET99_FULLLib
{
    public class ET99FullClass
    {
        /// <summary>The error the COM object raises when no dongle is plugged in.</summary>
        private const int NotFound = unchecked((int)0x80004005);

        public void FindToken(string pid)
        {
            throw new COMException("ET99 dongle not found", NotFound);
        }

        public void OpenToken(string pid, int index)
        {
            throw new COMException("ET99 dongle not found", NotFound);
        }
    }
}
