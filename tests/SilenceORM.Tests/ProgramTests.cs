/*
 * Runs the TestConsole program's entry point in process with Console.Out captured, and checks that
 * it prints a line for each seeded TB_Profile row. Dispose removes the "{prg-" rows.
 */
using System;
using System.IO;
using TestConsole;
using Xunit;

namespace SilenceORM.Tests
{
    public class ProgramTests : IDisposable
    {
        public void Dispose()
        {
            Db.RemoveUsers("{prg-");
        }

        [Fact]
        public void MainListsEveryRowOfTBProfile()
        {
            Db.AddUser(900001, "{prg-1}", "alice");
            Db.AddUser(900002, "{prg-2}", "bob");
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                typeof(User).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                // This sits in finally so that a failing Main does not leave later tests writing
                // into the captured writer.
                Console.SetOut(console);
            }

            Assert.Contains("用户名：alice，GUID：{prg-1}" + Environment.NewLine, output.ToString());
            Assert.Contains("用户名：bob，GUID：{prg-2}" + Environment.NewLine, output.ToString());
        }
    }
}
