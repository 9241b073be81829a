/*
 * Tests SktDebug's static tracing: level filtering, file and line tags, cutting long messages,
 * byte dumps and result checks. Each test's constructor saves the level, the channel and the
 * file/line level, then adds the external channel so that trace lines reach the lines queue;
 * Dispose writes the saved values back. xUnit builds a new instance for each test, so lines holds
 * only that test's output. Disabled parallelization keeps other tests from writing into it at the
 * same time.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Xunit;

namespace ElriZo.Capture.Tests
{
    /// <summary>
    /// Each test reads the traces through the external callback, and puts back the level, the
    /// channel, the file/line level and the callback when it ends.
    /// </summary>
    public class SktDebugTests : IDisposable
    {
        /// <summary>
        /// One-element arrays, because the DBGSKT_GET calls write their value into element 0.
        /// </summary>
        private readonly int[] level = new int[1];
        private readonly int[] channel = new int[1];
        private readonly int[] fileLineLevel = new int[1];
        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();

        public SktDebugTests()
        {
            SktDebug.DBGSKT_GETLEVEL(level);
            SktDebug.DBGSKT_GETCHANNEL(channel);
            SktDebug.DBGSKT_GETFILELINELEVEL(fileLineLevel);
            // The callback is set before the external bit goes into the channel, so no line is
            // routed before there is somewhere to send it.
            SktDebug.DBGSKT_SETTRACEEXTERNAL(lines.Enqueue);
            SktDebug.DBGSKT_SETCHANNEL(channel[0] | SktDebug.DBGSKT_CHANNEL.DBG_DEBUG_EXTERNAL);
        }

        public void Dispose()
        {
            SktDebug.DBGSKT_SETLEVEL(level[0]);
            SktDebug.DBGSKT_SETCHANNEL(channel[0]);
            SktDebug.DBGSKT_SETFILELINELEVEL(fileLineLevel[0]);
            SktDebug.DBGSKT_SETTRACEEXTERNAL(null);
        }

        /// <summary>
        /// Matches the text anywhere in any line captured so far.
        /// </summary>
        private bool Shown(string text) => lines.Any(line => line.Contains(text));

        /// <summary>
        /// Collects what Trace writes, so a test can compare the output channel's text with the
        /// line the callback got.
        /// </summary>
        private class WrittenListener : TraceListener
        {
            public readonly StringBuilder Written = new StringBuilder();

            public override void Write(string message) => Written.Append(message);

            public override void WriteLine(string message) => Written.AppendLine(message);
        }

        [Fact]
        public void SelfTestPassesOnTheDefaultSettings()
        {
            // Runs on the settings in force when the test starts; the line "You should not see
            // this" must be filtered out.
            Assert.True(SktDebug.DBGSKT_TEST());
            Assert.True(Shown("DEBUG LIB TEST"));
            Assert.True(Shown("Restore Dbg Level to:0x"));
            Assert.False(Shown("You should not see this"));
        }

        [Fact]
        public void OutputChannelAndExternalCallbackGetTheSameLine()
        {
            var listener = new WrittenListener();
            Trace.Listeners.Add(listener);
            try
            {
                SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "to both channels");
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            string line = lines.Single(l => l.Contains("to both channels"));
            // Each line ends with ":Capture ", the text and "\n", and the same text appears in the
            // listener's output.
            Assert.EndsWith(":Capture to both channels\n", line);
            Assert.Contains(line, listener.Written.ToString());
        }

        [Fact]
        public void MessagePassesWhenAllItsBitsAreEnabledOrItIsTaggedAlways()
        {
            // With the level at ERROR|CORE, the core error shows, while the core trace and the
            // listener error don't. The listener message tagged ALWAYS shows even though its
            // listener bit is off.
            SktDebug.DBGSKT_SETLEVEL(SktDebug.DBGSKT_LEVEL.DBGSKT_ERROR | SktDebug.DBGSKT_CORE);
            SktDebug.DBGSKT_MSG(SktDebug.DBGSKT_COREE, "core error");
            SktDebug.DBGSKT_MSG(SktDebug.DBGSKT_CORET, "core trace");
            SktDebug.DBGSKT_MSG(SktDebug.DBGSKT_LISTENERE, "listener error");
            SktDebug.DBGSKT_MSG(SktDebug.DBGSKT_LISTENER | SktDebug.DBGSKT_LEVEL.DBGSKT_ALWAYS, "listener always");

            Assert.True(Shown("core error"));
            Assert.False(Shown("core trace"));
            Assert.False(Shown("listener error"));
            Assert.True(Shown("listener always"));
        }

        [Fact]
        public void FileAndLineShowOnlyForLevelsWithinTheFileLineLevel()
        {
            // Under the saved file/line level, the error line gets "(0) !!Error!!" before its text
            // and the trace line gets no tag.
            SktDebug.DBGSKT_MSG(SktDebug.DBGSKT_COREE, "error with line");
            SktDebug.DBGSKT_MSG(SktDebug.DBGSKT_CORET, "trace without line");

            Assert.EndsWith(":Capture (0) !!Error!! error with line\n", lines.Single(l => l.Contains("error with line")));
            Assert.EndsWith(":Capture trace without line\n", lines.Single(l => l.Contains("trace without line")));
        }

        [Fact]
        public void LongMessageIsCutToTheMaximumLength()
        {
            // The message is twice the maximum length, so it has to be cut.
            SktDebug.DBGSKT_MSG(DebugTraceLevel.Info, "long:" + new string('x', 2 * SktDebug.DBGSKT_MAX_LENGTH));

            string line = lines.Single(l => l.Contains("long:"));
            // The cut line is DBGSKT_MAX_LENGTH - 1 characters long and ends in "x...\n", so the
            // ellipsis and newline fit within the limit.
            Assert.Equal(SktDebug.DBGSKT_MAX_LENGTH - 1, line.Length);
            Assert.EndsWith("x...\n", line);
        }

        [Fact]
        public void DumpByteShowsTheLowByteOfEachElementInHex()
        {
            // Only the low byte of each element is dumped, with no separators: 0x1A3 becomes A3,
            // 0x0F becomes 0F and 'A' becomes 41.
            SktDebug.DBGSKT_DUMPBYTE(DebugTraceLevel.Info, "bytes:", new[] { (char)0x1A3, (char)0x0F, 'A' }, 3);

            Assert.True(Shown("bytes:A30F41\n"));
        }

        [Fact]
        public void ResultChecksTraceOnlyFailures()
        {
            Assert.True(SktDebug.DBGSKT_EXPECTING(5, "five", 5));
            Assert.False(SktDebug.DBGSKT_EXPECTING(-2, "minus two", 5));
            Assert.Equal(0, SktDebug.DBGSKT_SUCCESS(-19, 0));
            Assert.Equal(-19, SktDebug.DBGSKT_SUCCESS(0, -19));
            Assert.Equal(0, SktDebug.DBGSKT_EVAL(0, "fine"));
            Assert.Equal(-37, SktDebug.DBGSKT_EVAL(-37, "denied"));

            // Three lines are traced: one from the failing EXPECTING, one from a SUCCESS call and
            // one from the failing EVAL; passing calls add nothing. EXPECTING prints -2 in 64-bit
            // hex, while the SUCCESS line prints -19 in 32-bit hex.
            Assert.Equal(3, lines.Count);
            Assert.True(Shown("!!Error!! minus two returned -2(0xfffffffffffffffe) instead of 5(0x5)"));
            Assert.True(Shown("!!Error!! -19 returned -19(0xffffffed)"));
            Assert.True(Shown("!!Error!! Error: -37 denied"));
        }
    }
}
