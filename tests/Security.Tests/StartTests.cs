using Xunit;

// The commands write to Console.Out, which the tests swap: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    public class StartTests
    {
        [Fact]
        public void NoCommandListsTheCommands()
        {
            Assert.Contains("usage: Security.exe COMMAND", TestSupport.Run(0));
        }
    }
}
