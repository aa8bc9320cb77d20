/*
 * Checks that Helpers appends errors to ErrorLog.txt in the base directory, and that
 * GetEnumDescription picks a Description attribute over the member name.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using VelraVia;
using Xunit;

namespace Concierge.Tests.VelraVia
{
    public class HelpersTests
    {
        private enum Sample
        {
            [Description("Shown text")]
            Described,
            Plain
        }

        [Fact]
        public void DebugErrorsToLogFile_AppendsTheErrorWithItsExtraLines()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");
            // The log file is appended across runs, so a fresh GUID marks this run's entry.
            string marker = Guid.NewGuid().ToString();

            Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), new InvalidOperationException(marker), new[] { "extra " + marker });

            string log = File.ReadAllText(file);
            Assert.Contains("System.InvalidOperationException: " + marker, log);
            Assert.Contains("extra " + marker, log);
            // Expects text tied to the test assembly, passed as the first argument, to appear in
            // the entry.
            Assert.Contains("Concierge.Tests", log);
        }

        [Fact]
        public void GetEnumDescription_GivesTheDescriptionElseTheName()
        {
            // Described carries the attribute and yields its text; Plain has none and falls back
            // to its name.
            Assert.Equal("Shown text", Sample.Described.GetEnumDescription());
            Assert.Equal("Plain", Sample.Plain.GetEnumDescription());
        }
    }
}
