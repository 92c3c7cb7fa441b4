/*
 * Runs an endless loop that asks AnswerSheetBLL to refresh the online state every ten seconds.
 */
using System;
using System.Threading;
using BELDARIO.Exam.Enum;
using BELDARIO.Exam.Model.Entity;

namespace BELDARIO.Exam.BLL
{
    public static class Monitor
    {
        /// <summary>
        /// 刷新在线状态
        /// </summary>
        public static void RefreshOnline()
        {
            while (true)
            {
                Thread.Sleep(10 * 1000);

                try
                {
                    // SQL errors are ignored without logging, other errors are logged, and the
                    // loop continues in both cases.
                    AnswerSheetBLL.RefreshOnlineState();
                }
                catch (System.Data.SqlClient.SqlException)
                {

                }
                catch (Exception e)
                {
                    BLL_Root.WriteSystemLog(e.Message);
                }
            }
        }

    }
}
