// Stand-in for Sysinternals PsExec, which starts a process on a remote Windows machine. It takes
// \\machine [-u user -p password] command [args] and runs the command on this machine when machine
// is this machine's name, under the current account (the user and password are accepted and not
// used), passing on the command's output and exit code. Any other machine fails with a message.
// Mono's Process.Start splits the arguments as a shell does, so \\machine may arrive as \machine.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace PsExecStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int index = 1;
            while (index + 1 < args.Length && (args[index] == "-u" || args[index] == "-p"))
            {
                index += 2;
            }
            if (args.Length <= index || !args[0].StartsWith(@"\", StringComparison.Ordinal))
            {
                Console.Error.WriteLine(@"Usage: psexec \\machine [-u user -p password] command [arguments]");
                return 1;
            }

            string machineName = args[0].TrimStart('\\');
            if (!string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine(string.Format(CultureInfo.CurrentCulture,
                    "The machine '{0}' cannot be reached: this stand-in runs commands on '{1}' only.", machineName, Environment.MachineName));
                return 1;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo(args[index], string.Join(" ", args.Skip(index + 1).Select(Quote)));
            startInfo.UseShellExecute = false;
            try
            {
                // The output is not redirected, so the command writes straight to ours.
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                Console.Error.WriteLine(string.Format(CultureInfo.CurrentCulture, "The command '{0}' could not be started: {1}", args[index], ex.Message));
                return 1;
            }
        }

        private static string Quote(string argument)
        {
            if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
            {
                return argument;
            }
            return "\"" + argument.Replace("\"", "\\\"") + "\"";
        }
    }
}
