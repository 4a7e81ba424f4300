/*
 * Most tests start the example PsgHost.exe under mono as a child process and compare its trimmed
 * standard output, while one builds a Server in process and checks its callbacks with and without
 * debug. RunExample sets the working directory, the PATH and the quoted command line, and Messages
 * captures standard error. A service is saved with PSGSAVECS before it is called by name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using PsgHost;
using PsgServer;
using Xunit;

namespace PsgServices.Tests
{
    public class HostTests
    {
        /// <summary>
        /// With a base directory such as repo/tests/PsgServices.Tests/bin/Debug/net472, this gives
        /// repo/example/PsgHost/bin/Debug/net472, and the five parent steps below then reach
        /// repo/stubs.
        /// </summary>
        static readonly string ExampleDirectory = AppDomain.CurrentDomain.BaseDirectory
            .Replace(Path.Combine("tests", "PsgServices.Tests"), Path.Combine("example", "PsgHost"));
        static readonly string Stubs = Path.GetFullPath(Path.Combine(ExampleDirectory, "..", "..", "..", "..", "..", "stubs"));

        [Fact]
        public void PsgSaveCsSavesDecodedCodeThroughExample()
        {
            string code = "public string hello(string[] param) { return \"Hello \" + param[0]; }";
            // Base64 encodes ASCII bytes, so the code must be plain ASCII; the test expects it
            // decoded unchanged into csharpdll/hello.cs.
            Assert.Equal("OK", RunExample("csharp+", "PSGSAVECS#'x','hello','" + Base64(code) + "','_g1','admin'"));
            Assert.Equal(code, File.ReadAllText(Path.Combine(ExampleDirectory, "csharpdll", "hello.cs")));
        }

        [Fact]
        public void WebServiceCompilesAndRunsThroughExample()
        {
            RunExample("csharp+", "PSGSAVECS#'hello','" + Base64("public string hello(string[] param) { return \"Hello \" + param[0]; }") + "','admin'");
            // The single quotes around world stay in the argument the service receives.
            Assert.Equal("Hello 'world'", RunExample("csharp", "hello#'world','admin'"));
            Assert.Equal("Hello 'again'", RunExample("csharp", "hello#'again','admin'"));

            RunExample("csharp+", "PSGSAVECS#'home','" + Base64("public string home(string[] param) { return Utils.server.getuserprop(Server.loginname, \"HOME\"); }") + "','admin'");
            // The child process inherits this process's environment, so HOME read through
            // getuserprop should match.
            Assert.Equal(Environment.GetEnvironmentVariable("HOME"), RunExample("csharp", "home#'x','admin'"));
            Assert.Equal(Environment.GetEnvironmentVariable("HOME"), RunExample("csharp", "home#'admin'"));

            Assert.Equal("Web service 'nosuch' not exist!", RunExample("csharp", "nosuch#'x','admin'"));
        }

        [Fact]
        public void CallbacksReachHostUnlessDebug()
        {
            Server server = new Server();
            // The unknown method's error goes to standard error, which Messages captures.
            string messages = Messages(() => server.RunCommand("NOSUCH#'x','admin'", "csharp+", Server.CurrentDirectory, "own", new Host()));
            Assert.Contains("Method 'NOSUCH' not found.", messages);

            string connection = Environment.GetEnvironmentVariable("PSG_CONNECTION");
            string home = Environment.GetEnvironmentVariable("HOME");
            Assert.Equal(connection, server.main_connection);
            Assert.Equal(home, server.getuserprop("admin", "HOME"));
            Assert.Equal("c", server.accept("c"));
            Assert.Equal(connection, server.usercon.main_connection);
            Assert.Equal(home, server.usercon.getuserprop("admin", "HOME"));
            Assert.Equal("c", server.usercon.accept("c"));
            Assert.Equal("m" + Environment.NewLine, Messages(() => server.usercon.smsg("m")));

            // With debug set, the test expects the fourth RunCommand argument back as the
            // connection and empty results from the other callbacks.
            server.debug = true;
            Assert.Equal("own", server.main_connection);
            Assert.Equal("", server.getuserprop("admin", "HOME"));
            Assert.Equal("", server.accept("c"));
            Assert.Equal("", Messages(() => server.smsg("m")));
        }

        internal static string Messages(Action action)
        {
            TextWriter error = Console.Error;
            StringWriter messages = new StringWriter();
            // Console.Error is process wide, so the finally restores it even when the action
            // throws.
            Console.SetError(messages);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return messages.ToString();
        }

        static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(text));
        }

        static string RunExample(string type, string command)
        {
            // The double quotes keep the command's commas and single quotes as one argument, so
            // the command must contain no double quote.
            ProcessStartInfo start = new ProcessStartInfo("mono", "PsgHost.exe " + type + " \"" + command + "\"");
            start.WorkingDirectory = ExampleDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["PATH"] = Stubs + Path.PathSeparator + start.EnvironmentVariables["PATH"];
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit so a full pipe buffer cannot block the
                // child.
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }
    }
}
