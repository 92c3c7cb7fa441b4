using System;
using BELDARIO.Exam.BLL;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The started system, as the example's start makes it; shared by every test that needs it.
    /// </summary>
    public class StartFixture
    {
        public StartFixture()
        {
            Example.Program.Start();
        }

        /// <summary>Runs the action with the school visiting the centre (CenterVisitMode), then back in school mode.</summary>
        public static void Visiting(Action action)
        {
            SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.CenterVisitMode;
            try
            {
                action();
            }
            finally
            {
                SystemInfo.SchoolMode = SystemInfo.SchoolExamMode.SchoolMode;
            }
        }
    }

    [CollectionDefinition("started")]
    public class StartedCollection : ICollectionFixture<StartFixture>
    {
    }
}
