/*
 * Checks that UnhandledExceptionHelper.LogException starts Exceptions.log with a header and writes
 * an entry for the caught exception, and that Log.GetExceptionChain orders nested exceptions.
 */
using System;
using System.IO;
using RalbeBexCommon;
using Xunit;

namespace RemotePowerManagement.Tests
{
    public class ExceptionLogTests
    {
        [Fact]
        public void LogExceptionWritesHeaderAndEntry()
        {
            // Deleting the log first makes LogException create a new file, so the StartsWith check
            // sees the header rather than older entries.
            File.Delete("Exceptions.log");
            try
            {
                throw new InvalidOperationException("outer failure", new FormatException("inner cause"));
            }
            catch (Exception ex)
            {
                UnhandledExceptionHelper.LogException(ex);
            }

            string log = File.ReadAllText("Exceptions.log");
            Assert.StartsWith("PT=124New log file", log);
            Assert.Contains("ExceptionMessage: outer failure", log);
            Assert.Contains("ExceptionSource: System.InvalidOperationException", log);
            // The test method's name is expected in the entry because the exception was thrown
            // inside it.
            Assert.Contains("LogExceptionWritesHeaderAndEntry", log);
            Assert.Contains("BEGIN LOG ENTRY", log);
        }

        [Fact]
        public void ExceptionChainIsInnermostFirst()
        {
            var inner = new FormatException("inner");
            var middle = new InvalidOperationException("middle", inner);
            var outer = new ApplicationException("outer", middle);

            // The expected order is innermost first: inner, then middle, then the outer exception
            // that was passed in.
            Assert.Equal(new Exception[] { inner, middle, outer }, Log.GetExceptionChain(outer));
        }
    }
}
