using System;
using System.IO;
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
            var output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Security.Program.Main(new string[0]));
            }
            finally
            {
                Console.SetOut(old);
            }
            Assert.Contains("usage: Security.exe COMMAND", output.ToString());
        }
    }
}
