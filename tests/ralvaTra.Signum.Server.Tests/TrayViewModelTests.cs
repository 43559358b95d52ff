using System;
using ralvaTra.Server.ViewModels;
using Xunit;

namespace ralvaTra.Signum.Server.Tests
{
    public class TrayViewModelTests
    {
        /// <summary>
        /// The console keeps the last MaxLines lines, oldest first, once the ring has wrapped.
        /// </summary>
        [Fact]
        public void ConsoleBufferKeepsTheLastLinesInOrder()
        {
            var buffer = new ArrayBuffer<string>(3);
            foreach (var line in new[] { "1", "2", "3", "4", "5" })
                buffer.Append(line);

            Assert.Equal(new[] { "3", "4", "5" }, buffer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Text set to the console is appended line by line; empty text changes nothing.
        /// </summary>
        [Fact]
        public void ConsoleTextIsAppendedLineByLine()
        {
            var console = new ConsoleViewModel();
            int changes = 0;
            console.PropertyChanged += (s, e) => changes++;

            console.ConsoleText = "a\nb";
            console.ConsoleText = "";
            console.ConsoleText = "c";

            Assert.Equal(new[] { "a", "b", "c" }, console.ConsoleText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(2, changes);
        }
    }
}
