/*
 * End-to-end tests that run the built ProcInfo.dll through dotnet with different option lists and
 * check the text it writes to standard output. xUnit builds a new class instance for each test, so
 * every test gets two fresh sleep processes with known PIDs, and Dispose kills them afterwards.
 * Run starts the program, asserts a zero exit code and returns stdout for regex and substring
 * checks. Several expectations assume Linux paths such as /usr/bin/sleep and libc.so.6.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace ProcInfo.Tests
{
	// Runs the built program (ProcInfo.dll beside this assembly) on two sleep processes that each test starts.
	public class ProgramTests : IDisposable
	{
		/// <summary>
		/// Field initializers start these before each test body runs, and the 300-second sleep
		/// keeps them alive while the test queries them.
		/// </summary>
		private readonly Process Sleep = Process.Start("sleep", "300");
		private readonly Process Sleep2 = Process.Start("sleep", "300");

		public void Dispose()
		{
			Sleep.Kill();
			Sleep2.Kill();
		}

		private static string Run(params string[] args)
		{
			ProcessStartInfo PSI = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
			// ArgumentList passes each value as its own argument, so option strings are not split
			// or re-quoted.
			PSI.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ProcInfo.dll"));
			foreach (string arg in args)
				PSI.ArgumentList.Add(arg);
			using Process P = Process.Start(PSI);
			// Stderr is drained asynchronously while stdout is read synchronously, so a full pipe
			// on either stream cannot stall the child.
			Task<string> Err = P.StandardError.ReadToEndAsync();
			string sOut = P.StandardOutput.ReadToEnd();
			P.WaitForExit();
			// On a nonzero exit, the captured stderr becomes the failure message.
			Assert.True(P.ExitCode == 0, Err.Result);
			return sOut;
		}

		[Fact]
		public void HelpListsEveryOption()
		{
			foreach (string sOption in new[] { "/?", "/help" })
			{
				string sOut = Run(sOption);
				Assert.Contains("Usage:", sOut);
				foreach (string s in new[] { "/a", "/d", "/h", "/m", "/mi", "/oi", "/p", "/si", "/t", "/ti", "/vi", "/s", "/i", "/sn" })
					Assert.Contains("\n  " + s + " ", sOut);
			}
		}

		[Fact]
		public void ListIsSortedByIdOrByNameWithSn()
		{
			string sOut = Run();
			// Handle count and base priority may be negative, so they are matched loosely, while
			// Responding must read True.
			Assert.Matches($"sleep\n  Process-Id:    {Sleep.Id}\n  Handle count:  -?\\d+\n  Base priority: -?\\d+\n  Responding:    True\n", sOut);
			int[] Ids = Regex.Matches(sOut, @"Process-Id:    (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
			// The list must equal its ascending order, so the default output is sorted by process
			// id.
			Assert.Equal(Ids.Order(), Ids);
			// Name lines are those not indented; with /sn they must be in current-culture string
			// order.
			string[] Names = Run("/sn").Split('\n').Where(l => l != "" && !l.StartsWith(" ")).ToArray();
			Assert.Equal(Names.Order(StringComparer.CurrentCulture), Names);
		}

		[Fact]
		public void OneProcessByIdOrName()
		{
			string sOut = Run("/p", Sleep.Id.ToString());
			Assert.StartsWith($"sleep\n  Process-Id:    {Sleep.Id}\n", sOut);
			Assert.Single(Regex.Matches(sOut, "Process-Id:"));
			sOut = Run("/p", "sleep");
			Assert.Contains($"Process-Id:    {Sleep.Id}\n", sOut);
			Assert.Contains($"Process-Id:    {Sleep2.Id}\n", sOut);
			// An unknown numeric id only has to end with the message, but an unknown name must
			// print nothing else.
			Assert.EndsWith("Process not found.\n", Run("/p", "999999"));
			Assert.Equal("Process not found.\n", Run("/p", "no-such-process-name"));
		}

		[Fact]
		public void SingleLineShowsNamesAndIdsWithI()
		{
			string sOut = Run("/s");
			Assert.Contains("\nsleep\n", sOut);
			Assert.DoesNotContain("Process-Id", sOut);
			Assert.Contains($"\nsleep ({Sleep.Id})\n", Run("/s", "/i"));
		}

		[Fact]
		public void HostIsThisMachineByNameOnly()
		{
			string sOut = Run("/h", Environment.MachineName);
			Assert.Contains($"Process-Id:    {Sleep.Id}\n", sOut);
			// Querying by host name drops the Responding line.
			Assert.DoesNotContain("Responding:", sOut);
			Assert.EndsWith("Error while reading the process list.\n", Run("/h", "no-such-host.invalid"));
		}

		[Fact]
		public void TimesMemoryAndThreads()
		{
			string sOut = Run("/p", Sleep.Id.ToString(), "/ti", "/mi", "/t");
			Assert.Contains("  Process times:\n    Process start time:", sOut);
			Match M = Regex.Match(sOut, @"  Process memory:\n    Memory usage: +([\d,.]+) Byte");
			Assert.True(M.Success, sOut);
			Assert.True(long.Parse(M.Groups[1].Value, NumberStyles.AllowThousands, CultureInfo.CurrentCulture) > 0);
			// sleep has a single thread, and on Linux a main thread's id equals the process id.
			Assert.Contains($"  Thread information:\n    Threads:   1\n    Thread-Id: {Sleep.Id}\n", sOut);
		}

		[Fact]
		public void StartInfoAndDefaultSummary()
		{
			Assert.Contains("  Start information:\n    No window:         False\n", Run("/p", Sleep.Id.ToString(), "/si"));
			string sOut = Run("/p", Sleep.Id.ToString(), "/d");
			Assert.Contains($"sleep\n  Process-Id: {Sleep.Id}\n", sOut);
			Assert.Contains("  Threads: 1\n", sOut);
			Assert.Contains("  Process memory:\n", sOut);
		}

		[Fact]
		public void ModulesWithVersionInfo()
		{
			Assert.Contains("    Module name: libc.so.6\n", Run("/p", Sleep.Id.ToString(), "/m", "/vi"));
			// Uses this test process's own id, whose modules are expected to have a non-empty
			// product name.
			Assert.Matches(@"      Version information:\n        Product name:    \S", Run("/p", Environment.ProcessId.ToString(), "/m", "/vi"));
		}

		[Fact]
		public void MainModuleAndBaseAddresses()
		{
			Assert.Matches(@"  Main module:\n    Module Name:  sleep\n    Filename:     /usr/bin/sleep\n    Base address: [1-9]", Run("/p", Sleep.Id.ToString(), "/oi"));
			string sOut = Run("/p", Sleep.Id.ToString(), "/m");
			Assert.Contains("Base address:        ", sOut);
			Assert.DoesNotContain("Base address:        -1 ", sOut);
		}

		[Fact]
		public void AllShowsEverySection()
		{
			string sOut = Run("/p", Sleep.Id.ToString(), "/a");
			foreach (string s in new[] { "  Start information:\n", "    Module name: libc.so.6\n", "    Threads:   1\n", "  Process memory:\n", "  Process times:\n" })
				Assert.Contains(s, sOut);
		}

		[Fact]
		public void OptionsTakeAnyPrefixAndCaseAndTheNextNonOptionValue()
		{
			// -H takes ".", the next non-option value, even though -S comes between them; --P
			// takes the id, and case and the number of dashes do not matter.
			Assert.Equal($"sleep ({Sleep.Id})\n", Run("-H", "-S", ".", "--P", "--I", Sleep.Id.ToString()));
		}
	}
}
