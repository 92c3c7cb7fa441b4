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
    }

    [CollectionDefinition("started")]
    public class StartedCollection : ICollectionFixture<StartFixture>
    {
    }
}
