/*
 * Builds a machine fingerprint by reading the processor ID and the disk drive model from WMI,
 * joining them and passing the result through MD5.Encrypt. Each getter keeps the value from the
 * last WMI instance it enumerates. If no instance is returned, the getter falls back to a single
 * space. GetMoAddress is not part of the fingerprint.
 */
using BELDARIO.Exam.BLL.Security;
using System.Management;

namespace BELDARIO.Exam.BLL.OtherComponents
{
    public class MachineCode
    {
        public static string GetMachineCode()
        {
            // CPU text comes first, then the disk model, so replacing either the processor or the
            // last enumerated disk changes the resulting code.
            return MD5.Encrypt(GetCpuInfo() + GetHDid());
        }

        /// <summary>
        /// 获取CPU序列号代码
        /// </summary>
        /// <returns>cpu序列号</returns>
        public static string GetCpuInfo()
        {
            string cpuInfo = " ";

            using (ManagementClass cimobject = new ManagementClass("Win32_Processor"))
            {
                // On multi-processor machines each instance overwrites cpuInfo, so only the last
                // one enumerated is kept.
                foreach (ManagementObject mo in cimobject.GetInstances())
                {
                    cpuInfo = mo.Properties["ProcessorId"].Value.ToString();
                    mo.Dispose();
                }
            }

            return cpuInfo.ToString();
        }

        /// <summary>
        /// 获取硬盘ID
        /// </summary>
        /// <returns>硬盘ID</returns>
        public static string GetHDid()
        {
            string HDid = " ";
            using (ManagementClass cimobject1 = new ManagementClass("Win32_DiskDrive"))
            {
                // With several disks attached, only the model of the last drive enumerated
                // survives, so adding a drive can change the fingerprint.
                foreach (ManagementObject mo1 in cimobject1.GetInstances())
                {
                    HDid = (string)mo1.Properties["Model"].Value;
                    mo1.Dispose();
                }
            }

            return HDid.ToString();
        }

        /// <summary>
        /// 获取Mo适配器地址
        /// </summary>
        /// <returns></returns>
        public static string GetMoAddress()
        {
            string moAddress = " ";
            using (ManagementClass cimobject2 = new ManagementClass("Win32_NetworkAdapterConfiguration"))
            {
                foreach (ManagementObject mo2 in cimobject2.GetInstances())
                {
                    // Adapters without IP enabled are skipped. Among the enabled ones, the last
                    // adapter's MAC address wins.
                    if ((bool)mo2["IPEnabled"] == true)
                        moAddress = mo2["MacAddress"].ToString();
                    mo2.Dispose();
                }
            }

            return moAddress.ToString();
        }
    }
}
