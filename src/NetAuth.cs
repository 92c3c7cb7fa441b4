/*
 * Asks a local service over a named pipe whether the trial period is still running. As a side
 * effect, it pushes the version that service reports into SystemInfo. Any communication or parsing
 * failure is swallowed and reported as false.
 */
using System;
using System.ServiceModel;
using BELDARIO.Exam.BLL.AuthServiceReference;

namespace BELDARIO.Exam.BLL
{
    public static class NetAuth
    {
        public static bool ProbationIsValidByPipe()
        {
            bool flag = false;
            NetNamedPipeBinding nnBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            try
            {
                Class1Client service = new Class1Client(nnBinding, new EndpointAddress("net.pipe://localhost/auth"));
                if (service.State != CommunicationState.Opened)
                {
                    service.Open();
                }
                string validTimeAsString = service.GetValidTime();
                if (!String.IsNullOrEmpty(validTimeAsString))
                {
                    // The service sends a Windows file time as decimal text, and the trial counts
                    // as valid while the local clock is before it.
                    DateTime validTime = DateTime.FromFileTime(Convert.ToInt64(validTimeAsString));
                    if (DateTime.Now < validTime)
                    {
                        flag = true;
                    }
                }
                // Runs whether or not the time check passed, but is skipped if any earlier call
                // threw.
                SystemInfo.SetVersion((SystemInfo.VersionType)service.GetVersion());
            }
            catch (Exception)
            { }
            return flag;
        }
    }
}
