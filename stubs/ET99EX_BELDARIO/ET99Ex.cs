// Stand-in for the ET99 EX USB licence dongle (a device, ET99EX_BELDARIO): finds no dongle.
namespace ET99EX_BELDARIO
{
    public class ET99ExJClass
    {
        /// <summary>Version info read from the dongle; none without one.</summary>
        public object verinf => null;

        /// <summary>False: no dongle found.</summary>
        public bool FindToKen(string pid, string userPin, string key) => false;
    }
}
