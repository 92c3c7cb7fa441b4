using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start's walk through the main flow, as the example program runs it after the start.
    /// </summary>
    [Collection("started")]
    public class StartTests
    {
        [Fact]
        public void WalkThroughMainFlowGivesTheStudentTheScoreHisAnswersEarn()
        {
            var output = new StringWriter();

            double total = Example.Program.Walk(output);

            // One right single choice (5), one wrong (0), the subjective answer not yet marked.
            Assert.Equal(5, total);
            string[] lines = output.ToString().Split('\n');
            foreach (var step in new[] { "C1", "B5", "B7", "B8", "D1", "D2", "E9", "E7", "E1", "F6", "G1", "G3", "G5", "G6", "J1", "K1" })
                Assert.Contains(lines, l => l.StartsWith(step + " "));
            Assert.Contains("3 题", lines.Single(l => l.StartsWith("F6 ")));
            Assert.Contains("第 1 题 5 分, 第 2 题 0 分, 第 3 题 待阅", lines.Single(l => l.StartsWith("J1 ")));
        }
    }
}
