/*
 * Checks that Logger.Log appends an exception to a file named after today's weekday in the current
 * directory. The exception is thrown from a separate helper, and the test then looks for the
 * helper's name after the message.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace WPFMetronom.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// NoInlining keeps ThrowForLog as its own stack frame, so its name can appear in the
        /// logged exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ThrowForLog(string message)
        {
            throw new InvalidOperationException(message);
        }

        [Fact]
        public void Log_AppendsMessageAndThrowingMethodToTodaysFile()
        {
            // The Guid makes the message unique, so the search finds this run's entry rather than
            // an older one in the same weekday file.
            string message = "log test " + Guid.NewGuid();
            try
            {
                ThrowForLog(message);
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
            }

            string path = Path.Combine(Directory.GetCurrentDirectory(), DateTime.Now.DayOfWeek.ToString());
            string text;
            // FileShare.ReadWrite lets this read open the file even if another handle has it open
            // for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                text = reader.ReadToEnd();

            int entry = text.IndexOf(message, StringComparison.Ordinal);
            Assert.True(entry >= 0, "no entry with the message in " + path);
            // Only text from the entry onward is split, so the helper's name must come after the
            // message.
            string[] lines = text.Substring(entry).Split('\n');
            Assert.Contains(lines, l => l.Contains(nameof(ThrowForLog)));
        }
    }
}
