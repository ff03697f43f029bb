using System;
using System.Diagnostics;

namespace ProcInfo
{
	class Program
	{
		/// <summary>
		/// One memory amount in three units. B is the raw byte count; KB and MB are B divided by
		/// 1024 once and twice.
		/// </summary>
		private struct BKBMB
		{
			public long B;
			public double KB, MB;
		}
		private struct ProcStartInfo
		{
			public string Arguments;
			public string Domain;
			public string FileName;
			public string UserName;
			public string Verb;
			public string WorkDir;
			public bool NoWindow;
			public bool LoadUserProfile;
			public bool UseShellExecute;
			public string WindowStyle;
		}
		private struct ProcThreads
		{
			public bool Available;
			public int Id;
			public int BasePriority;
			public int CurrentPriority;
			public bool PriorityBoostEnabled;
			public int PriorityLevel;
			public long StartAddress;
			public DateTime StartTime;
			public TimeSpan PrivilegedProcessorTime;
			public TimeSpan TotalProcessorTime;
			public TimeSpan UserProcessorTime;
			public string ThreadState;
		}
		private struct ProcModules
		{
			public string ModuleName;
			public string FileName;
			public bool VersionInfoAvail;
			public FileVersionInfo VersionInfo;
			public string VersionInfoOptStr;
			public long BaseAddress;
			public long EntryPointAddress;
			public BKBMB MemorySize;
		}
		/// <summary>
		/// One process snapshot. Only the sections whose ProcInfoParams flag is set are filled; the
		/// rest keep default values (0, null, false, DateTime.MinValue).
		/// </summary>
		private struct ProcItem
		{
			public string Name;
			public int Id;
			public int BasePriority;
			public int HandleCount;
			public int Handle;
			public int MaxWorkingSet;
			public int MinWorkingSet;
			public bool Responding;
			public int SessionId;
			public DateTime StartTime;
			public TimeSpan TotalProcessorTime;
			public TimeSpan UserProcessorTime;
			public bool MainWindowAvail;
			public int MainWindowHandle;
			public string MainWindowTitle;
			public ProcStartInfo StartInfo;
			public BKBMB NonpagedSystemMemorySize;
			public BKBMB PagedMemorySize;
			public BKBMB PagedSystemMemorySize;
			public BKBMB PeakPagedMemorySize;
			public BKBMB PeakVirtualMemorySize;
			public BKBMB PeakWorkingSet;
			public BKBMB WorkingSet;
			public BKBMB PrivateMemorySize;
			public BKBMB VirtualMemorySize;
			public int ThreadCount;
			public ProcThreads[] Threads;
			public bool MainModuleAvail;
			public string MainModuleModuleName;
			public string MainModuleFileName;
			public long MainModuleBaseAddress;
			public int ModuleCount;
			public ProcModules[] Modules;
		}
		/// <summary>
		/// Command-line flags that choose which sections are collected and printed. bRemote is true
		/// whenever a host name was given.
		/// </summary>
		private struct ProcInfoParams
		{
			public bool bRemote;
			public bool bUseDefault;
			public bool bSortByName;
			public bool bTimes;
			public bool bMemory;
			public bool bStartInfo;
			public bool bMisc;
			public bool bModules;
			public bool bVerInfo;
			public bool bThreads;
			public bool bSingleLine;
			public bool bSLProcId;
		}
		public class ProcItemNameComparerClass : System.Collections.IComparer
		{
			/// <summary>
			/// The casts throw InvalidCastException for anything other than ProcItem.
			/// String.CompareTo orders names using the current culture.
			/// </summary>
			int System.Collections.IComparer.Compare(object x, object y)
			{
				ProcItem a, b;
				a = (ProcItem)x;
				b = (ProcItem)y;
				return a.Name.CompareTo(b.Name);
			}
		}
		public class ProcItemIdComparerClass : System.Collections.IComparer
		{
			int System.Collections.IComparer.Compare(object x, object y)
			{
				ProcItem a, b;
				a = (ProcItem)x;
				b = (ProcItem)y;
				// Comparing instead of subtracting keeps the result correct for any two int
				// values.
				if (a.Id < b.Id)
					return -1;
				else if (a.Id > b.Id)
					return 1;
				else
					return 0;
			}
		}
		public class ProcItemModuleNameComparerClass : System.Collections.IComparer
		{
			int System.Collections.IComparer.Compare(object x, object y)
			{
				ProcModules a, b;
				a = (ProcModules)x;
				b = (ProcModules)y;
				return a.ModuleName.CompareTo(b.ModuleName);
			}
		}

		/// <summary>
		/// Fills PI from P for the sections selected in PIP. Guarded reads are caught per field and
		/// replaced by markers (-1, 0, "" or false), so one inaccessible field does not end the
		/// list. The only value returned is true.
		/// </summary>
		private static bool GetProcItemData(ProcInfoParams PIP, Process P, ref ProcItem PI)
		{
			PI.Name = P.ProcessName;
			PI.Id = P.Id;
			// Process.Responding is not supported for processes on another machine, so remote
			// entries are set to responding and the display hides the field.
			if (!PIP.bRemote)
				PI.Responding = P.Responding;
			else
				PI.Responding = true;
			PI.BasePriority = P.BasePriority;
			try
			{
				PI.HandleCount = P.HandleCount;
			}
			catch
			{
				PI.HandleCount = -1;
			}
			if (PIP.bMisc == true)
			{
				// misc process info
				PI.SessionId = P.SessionId;
				try
				{
					// IntPtr.ToInt32 throws when the value does not fit in 32 bits, and reading
					// Handle can fail for processes this account cannot open. -1 marks the value
					// as missing, and ShowProcItem then skips the line.
					PI.Handle = P.Handle.ToInt32();
				}
				catch
				{
					PI.Handle = -1;
				}
				if (!PIP.bRemote)
				{
					try
					{
						PI.MainWindowHandle = P.MainWindowHandle.ToInt32();
					}
					catch
					{
						PI.MainWindowHandle = -1;
					}
					PI.MainWindowTitle = P.MainWindowTitle;
					// A window counts as present when the handle is positive or the title is
					// non-empty. A failed handle read (-1) together with an empty title gives
					// false.
					if ((PI.MainWindowHandle > 0) || (PI.MainWindowTitle != ""))
						PI.MainWindowAvail = true;
					else
						PI.MainWindowAvail = false;
				}
				else
					PI.MainWindowAvail = false;
				try
				{
					// Both limits share one try, so a failure reading either one sets both to -1.
					PI.MaxWorkingSet = P.MaxWorkingSet.ToInt32();
					PI.MinWorkingSet = P.MinWorkingSet.ToInt32();
				}
				catch
				{
					PI.MaxWorkingSet = -1;
					PI.MinWorkingSet = -1;
				}
				try
				{
					PI.MainModuleModuleName = P.MainModule.ModuleName;
					PI.MainModuleFileName = P.MainModule.FileName;
					try
					{
						PI.MainModuleBaseAddress = P.MainModule.BaseAddress.ToInt64();
					}
					catch
					{
						PI.MainModuleBaseAddress = -1;
					}
				}
				catch
				{
					PI.MainModuleModuleName = "";
				}
				// All three values are needed. If MainModule threw, the name is "" and the check
				// fails. If only the base address read failed, its -1 marker fails it.
				if ((PI.MainModuleModuleName != "") && (PI.MainModuleFileName != "") && (PI.MainModuleBaseAddress > -1))
					PI.MainModuleAvail = true;
				else
					PI.MainModuleAvail = false;
			} // misc process info

			if (PIP.bTimes == true)
			{
				// process times
				try
				{
					PI.StartTime = P.StartTime;
				}
				catch
				{
					// DateTime.FromBinary(1) is one tick past DateTime.MinValue with unspecified
					// kind. It marks an unreadable start time and is printed as it is.
					PI.StartTime = DateTime.FromBinary(1);
				}
				try
				{
					PI.TotalProcessorTime = P.TotalProcessorTime;
				}
				catch
				{
					// Processor times that cannot be read are shown as zero, so a zero here does
					// not prove the process used no CPU.
					PI.TotalProcessorTime = TimeSpan.FromMilliseconds(0);
				}
				try
				{
					PI.UserProcessorTime = P.UserProcessorTime;
				}
				catch
				{
					PI.UserProcessorTime = TimeSpan.FromMilliseconds(0);
				}
			} // process times

			if (PIP.bMemory == true)
			{
				// memory usage
				PI.NonpagedSystemMemorySize.B = P.NonpagedSystemMemorySize64;
				// The division is done in double so fractions are kept, e.g. 5,242,880 bytes gives
				// 5,120.0 KB and 5.00 MB.
				PI.NonpagedSystemMemorySize.KB = (double)P.NonpagedSystemMemorySize64 / 1024.0;
				PI.NonpagedSystemMemorySize.MB = (double)P.NonpagedSystemMemorySize64 / 1024.0 / 1024.0;
				PI.PagedSystemMemorySize.B = P.PagedSystemMemorySize64;
				PI.PagedSystemMemorySize.KB = (double)P.PagedSystemMemorySize64 / 1024.0;
				PI.PagedSystemMemorySize.MB = (double)P.PagedSystemMemorySize64 / 1024.0 / 1024.0;
				PI.PeakPagedMemorySize.B = P.PeakPagedMemorySize64;
				PI.PeakPagedMemorySize.KB = (double)P.PeakPagedMemorySize64 / 1024.0;
				PI.PeakPagedMemorySize.MB = (double)P.PeakPagedMemorySize64 / 1024.0 / 1024.0;
				PI.PagedMemorySize.B = P.PagedMemorySize64;
				PI.PagedMemorySize.KB = (double)P.PagedMemorySize64 / 1024.0;
				PI.PagedMemorySize.MB = (double)P.PagedMemorySize64 / 1024.0 / 1024.0;
				PI.PeakVirtualMemorySize.B = P.PeakVirtualMemorySize64;
				PI.PeakVirtualMemorySize.KB = (double)P.PeakVirtualMemorySize64 / 1024.0;
				PI.PeakVirtualMemorySize.MB = (double)P.PeakVirtualMemorySize64 / 1024.0 / 1024.0;
				PI.VirtualMemorySize.B = P.VirtualMemorySize64;
				PI.VirtualMemorySize.KB = (double)P.VirtualMemorySize64 / 1024.0;
				PI.VirtualMemorySize.MB = (double)P.VirtualMemorySize64 / 1024.0 / 1024.0;
				PI.PeakWorkingSet.B = P.PeakWorkingSet64;
				PI.PeakWorkingSet.KB = (double)P.PeakWorkingSet64 / 1024.0;
				PI.PeakWorkingSet.MB = (double)P.PeakWorkingSet64 / 1024.0 / 1024.0;
				PI.WorkingSet.B = P.WorkingSet64;
				PI.WorkingSet.KB = (double)P.WorkingSet64 / 1024.0;
				PI.WorkingSet.MB = (double)P.WorkingSet64 / 1024.0 / 1024.0;
				PI.PrivateMemorySize.B = P.PrivateMemorySize64;
				PI.PrivateMemorySize.KB = (double)P.PrivateMemorySize64 / 1024.0;
				PI.PrivateMemorySize.MB = (double)P.PrivateMemorySize64 / 1024.0 / 1024.0;
			} // memory usage

			if (PIP.bStartInfo == true)
			{
				// start info
				try
				{
					PI.StartInfo.Arguments = P.StartInfo.Arguments;
					PI.StartInfo.Domain = P.StartInfo.Domain;
					PI.StartInfo.FileName = P.StartInfo.FileName;
					PI.StartInfo.UserName = P.StartInfo.UserName;
					PI.StartInfo.Verb = P.StartInfo.Verb;
					PI.StartInfo.WorkDir = P.StartInfo.WorkingDirectory;
					PI.StartInfo.NoWindow = P.StartInfo.CreateNoWindow;
					PI.StartInfo.LoadUserProfile = P.StartInfo.LoadUserProfile;
					PI.StartInfo.UseShellExecute = P.StartInfo.UseShellExecute;
					PI.StartInfo.WindowStyle = P.StartInfo.WindowStyle.ToString();
				}
				catch
				{
					PI.StartInfo.Arguments = "";
					PI.StartInfo.Domain = "";
					PI.StartInfo.FileName = "";
					PI.StartInfo.UserName = "";
					PI.StartInfo.Verb = "";
					PI.StartInfo.WorkDir = "";
					PI.StartInfo.WindowStyle = "";
					PI.StartInfo.NoWindow = false;
					PI.StartInfo.LoadUserProfile = false;
					PI.StartInfo.UseShellExecute = false;
				}
			} // start info

			// Modules are never read for remote processes, so ModuleCount stays 0 and Modules
			// stays null.
			if ((!PIP.bRemote) && (PIP.bModules == true))
			{
				// modules
				try
				{
					ProcessModuleCollection M;
					M = P.Modules;
					PI.ModuleCount = M.Count;
					// Modules stays null when this section is skipped or P.Modules throws. The
					// display walks the array only when ModuleCount is above zero, so the count
					// and the array must stay in step.
					Array.Resize(ref PI.Modules, M.Count);
					for (int im = 0; im < M.Count; im++)
					{
						PI.Modules[im].ModuleName = M[im].ModuleName;
						PI.Modules[im].FileName = M[im].FileName;
						PI.Modules[im].VersionInfoAvail = false;
						if (PIP.bVerInfo == true)
						{
							try
							{
								PI.Modules[im].VersionInfo = M[im].FileVersionInfo;
								// Version info counts as available only when all three strings are
								// present. Otherwise VersionInfoAvail stays false and no version
								// lines are printed for this module.
								if ((PI.Modules[im].VersionInfo.FileVersion != null) &&
									(PI.Modules[im].VersionInfo.ProductVersion != null) &&
									(PI.Modules[im].VersionInfo.ProductName != null))
								{
									PI.Modules[im].VersionInfoOptStr = "";
									if (PI.Modules[im].VersionInfo.IsDebug == true)
										PI.Modules[im].VersionInfoOptStr += "Debug, ";
									if (PI.Modules[im].VersionInfo.IsPatched == true)
										PI.Modules[im].VersionInfoOptStr += "Patched, ";
									if (PI.Modules[im].VersionInfo.IsPreRelease == true)
										PI.Modules[im].VersionInfoOptStr += "PreRelease, ";
									if (PI.Modules[im].VersionInfo.IsPrivateBuild == true)
										PI.Modules[im].VersionInfoOptStr += "PrivateBuild, ";
									if (PI.Modules[im].VersionInfo.IsSpecialBuild == true)
										PI.Modules[im].VersionInfoOptStr += "SpecialBuild, ";
									// This drops the trailing ", " left by the last flag, e.g.
									// "Debug, Patched, " becomes "Debug, Patched". With no flag
									// set the length is 0, the string stays empty and the Options
									// line is not printed.
									if (PI.Modules[im].VersionInfoOptStr.Length > 2)
										PI.Modules[im].VersionInfoOptStr = PI.Modules[im].VersionInfoOptStr.Remove(PI.Modules[im].VersionInfoOptStr.Length - 2, 2);
									PI.Modules[im].VersionInfoAvail = true;
								}
							}
							catch
							{
								PI.Modules[im].VersionInfoAvail = false;
							}
						}
						try
						{
							PI.Modules[im].BaseAddress = M[im].BaseAddress.ToInt64();
						}
						catch
						{
							PI.Modules[im].BaseAddress = -1;
						}
						try
						{
							PI.Modules[im].EntryPointAddress = M[im].EntryPointAddress.ToInt64();
						}
						catch
						{
							PI.Modules[im].EntryPointAddress = -1;
						}
						if (PIP.bMemory == true)
						{
							// Module memory is filled only with /mi. Otherwise the display prints
							// 0 bytes for each module.
							PI.Modules[im].MemorySize.B = M[im].ModuleMemorySize;
							PI.Modules[im].MemorySize.KB = (double)M[im].ModuleMemorySize / 1024.0;
							PI.Modules[im].MemorySize.MB = (double)M[im].ModuleMemorySize / 1024.0 / 1024.0;
						}
					}
				}
				catch
				{
					// If reading any module fails part way, the count drops to 0 and the partly
					// filled array is ignored by the display.
					PI.ModuleCount = 0;
				}
			} // modules

			if (PIP.bThreads == true)
			{
				// threads
				ProcessThreadCollection T;
				T = P.Threads;
				PI.ThreadCount = T.Count;
				Array.Resize(ref PI.Threads, T.Count);
				for (int im = 0; im < T.Count; im++)
				{
					// The id is read outside the try, so it is kept and printed even when the rest
					// of the thread's data fails and Available is false.
					PI.Threads[im].Id = T[im].Id;
					try
					{
						PI.Threads[im].BasePriority = T[im].BasePriority;
						PI.Threads[im].CurrentPriority = T[im].CurrentPriority;
						// For remote processes priority boost and level keep their defaults. The
						// display hides them under the same condition.
						if (!PIP.bRemote)
							PI.Threads[im].PriorityBoostEnabled = T[im].PriorityBoostEnabled;
						if (!PIP.bRemote)
							PI.Threads[im].PriorityLevel = (int)T[im].PriorityLevel;
						try
						{
							PI.Threads[im].StartAddress = T[im].StartAddress.ToInt64();
						}
						catch
						{
							// An unreadable thread start address becomes 0, while unreadable
							// module addresses become -1.
							PI.Threads[im].StartAddress = 0;
						}
						if (PIP.bTimes == true)
						{
							try
							{
								PI.Threads[im].StartTime = T[im].StartTime;
							}
							catch
							{
								PI.Threads[im].StartTime = DateTime.FromBinary(1);
							}
							try
							{
								PI.Threads[im].PrivilegedProcessorTime = T[im].PrivilegedProcessorTime;
							}
							catch
							{
								PI.Threads[im].PrivilegedProcessorTime = TimeSpan.FromMilliseconds(0);
							}
							try
							{
								PI.Threads[im].TotalProcessorTime = T[im].TotalProcessorTime;
							}
							catch
							{
								PI.Threads[im].TotalProcessorTime = TimeSpan.FromMilliseconds(0);
							}
							try
							{
								PI.Threads[im].UserProcessorTime = T[im].UserProcessorTime;
							}
							catch
							{
								PI.Threads[im].UserProcessorTime = TimeSpan.FromMilliseconds(0);
							}
						}
						PI.Threads[im].ThreadState = T[im].ThreadState.ToString();
						PI.Threads[im].Available = true;
					}
					catch
					{
						// A thread marked unavailable is printed with its id only.
						PI.Threads[im].Available = false;
					}
				}
			} // threads

			return true;
		}
		/// <summary>
		/// An empty sHostName means the local machine. Returns false only when the process list
		/// itself cannot be read, after printing the error message.
		/// </summary>
		private static bool GetProcList(string sHostName, ProcInfoParams PIP, ref ProcItem[] ProcItemList)
		{
			Process[] P;
			ProcItem PI = new ProcItem();
			try
			{
				if (sHostName == "")
					P = Process.GetProcesses();
				else
					P = Process.GetProcesses(sHostName);
			}
			catch (Exception E)
			{
				Console.WriteLine("{0}", E.Message);
				return false;
			}
			Array.Resize(ref ProcItemList, P.Length);
			for (int im = 0;im < P.Length;im++)
			{
				PI = new ProcItem();
				GetProcItemData(PIP, P[im], ref PI);
				ProcItemList[im] = PI;
			}
			return true;
		}
		private static bool GetProcById(string sHostName, ProcInfoParams PIP, int iProc, ref ProcItem[] ProcItemList)
		{
			Process P;
			// The single slot is created before the lookup so that on success the item can be
			// filled in place by ref.
			Array.Resize(ref ProcItemList, 1);
			try
			{
				if (sHostName == "")
					P = Process.GetProcessById(iProc);
				else
					P = Process.GetProcessById(iProc, sHostName);
			}
			catch (Exception E)
			{
				Console.WriteLine("{0}", E.Message);
				return false;
			}
			return GetProcItemData(PIP, P, ref ProcItemList[0]);
		}
		/// <summary>
		/// Returns false for an empty result as well as for an error, so Main reports "Process not
		/// found." in both cases.
		/// </summary>
		private static bool GetProcByName(string sHostName, ProcInfoParams PIP, string sProc, ref ProcItem[] ProcItemList)
		{
			Process[] P;
			ProcItem PI = new ProcItem();
			try
			{
				if (sHostName == "")
					P = Process.GetProcessesByName(sProc);
				else
					P = Process.GetProcessesByName(sProc, sHostName);
			}
			catch (Exception E)
			{
				Console.WriteLine("{0}", E.Message);
				return false;
			}
			if (P.Length < 1)
				return false;
			Array.Resize(ref ProcItemList, P.Length);
			for (int im = 0; im < P.Length; im++)
			{
				PI = new ProcItem();
				GetProcItemData(PIP, P[im], ref PI);
				ProcItemList[im] = PI;
			}
			return true;
		}
		private static void ShowProcItem(ProcInfoParams PIP, ProcItem PI)
		{
			System.Collections.IComparer ProcItemModuleNameCmp;
			ProcItemModuleNameCmp = new ProcItemModuleNameComparerClass();
			Console.WriteLine("{0}", PI.Name);
			Console.WriteLine("  Process-Id:    {0}", PI.Id);
			Console.WriteLine("  Handle count:  {0}", PI.HandleCount);
			Console.WriteLine("  Base priority: {0}", PI.BasePriority);
			if (!PIP.bRemote)
				Console.WriteLine("  Responding:    {0}", PI.Responding.ToString());
			if (PIP.bMisc == true)
			{
				if (PI.Handle > -1)
					Console.WriteLine("  Handle:        {0}", PI.Handle);
				// Session 0 is not printed.
				if (PI.SessionId > 0)
					Console.WriteLine("  Terminal Services Session-Id: {0}", PI.SessionId);
				if (PI.MainWindowAvail == true)
				{
					Console.WriteLine("  Main window:");
					Console.WriteLine("    Handle: {0}", PI.MainWindowHandle);
					Console.WriteLine("    Title:  {0}", PI.MainWindowTitle);
				}
				if (PI.MainModuleAvail == true)
				{
					Console.WriteLine("  Main module:");
					Console.WriteLine("    Module Name:  {0}", PI.MainModuleModuleName);
					Console.WriteLine("    Filename:     {0}", PI.MainModuleFileName);
					Console.WriteLine("    Base address: {0} (0x{1})", PI.MainModuleBaseAddress, PI.MainModuleBaseAddress.ToString("x"));
				}
			}

			// Times are printed only for local processes, even though they are also collected for
			// remote ones.
			if ((!PIP.bRemote) && (PIP.bTimes == true))
			{
				// process times
				Console.WriteLine("  Process times:");
				Console.WriteLine("    Process start time:       {0}", PI.StartTime);
				Console.WriteLine("    Total processor time:     {0}", PI.TotalProcessorTime);
				Console.WriteLine("    User processor time:      {0}", PI.UserProcessorTime);
			} // process times

			if (PIP.bMemory == true)
			{
				// memory usage
				Console.WriteLine("  Process memory:");
				Console.WriteLine("    Memory usage:      {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.WorkingSet.B, PI.WorkingSet.KB, PI.WorkingSet.MB);
				Console.WriteLine("    Max. memory usage: {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.PeakWorkingSet.B, PI.PeakWorkingSet.KB, PI.PeakWorkingSet.MB);
				Console.WriteLine("    Virtual memory:    {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.PrivateMemorySize.B, PI.PrivateMemorySize.KB, PI.PrivateMemorySize.MB);
				Console.WriteLine("    Virtual memory size:         {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.VirtualMemorySize.B, PI.VirtualMemorySize.KB, PI.VirtualMemorySize.MB);
				Console.WriteLine("    Nonpaged system memory size: {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.NonpagedSystemMemorySize.B, PI.NonpagedSystemMemorySize.KB, PI.NonpagedSystemMemorySize.MB);
				Console.WriteLine("    Paged system memory size:    {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.PagedSystemMemorySize.B, PI.PagedSystemMemorySize.KB, PI.PagedSystemMemorySize.MB);
				Console.WriteLine("    Paged memory size:           {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.PagedMemorySize.B, PI.PagedMemorySize.KB, PI.PagedMemorySize.MB);
				Console.WriteLine("    Peak paged memory size:      {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.PeakPagedMemorySize.B, PI.PeakPagedMemorySize.KB, PI.PeakPagedMemorySize.MB);
				Console.WriteLine("    Peak virtual memory size:    {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					PI.PeakVirtualMemorySize.B, PI.PeakVirtualMemorySize.KB, PI.PeakVirtualMemorySize.MB);
			} // memory usage

			if (PIP.bStartInfo == true)
			{
				// start info
				Console.WriteLine("  Start information:");
				if (PI.StartInfo.Arguments != "")
					Console.WriteLine("    Arguments:         {0}", PI.StartInfo.Arguments);
				if (PI.StartInfo.Domain != "")
					Console.WriteLine("    Domain:            {0}", PI.StartInfo.Domain);
				if (PI.StartInfo.FileName != "")
					Console.WriteLine("    Filename:          {0}", PI.StartInfo.FileName);
				if (PI.StartInfo.UserName != "")
					Console.WriteLine("    Username:          {0}", PI.StartInfo.UserName);
				if (PI.StartInfo.Verb != "")
					Console.WriteLine("    Verb:              {0}", PI.StartInfo.Verb);
				if (PI.StartInfo.WorkDir != "")
					Console.WriteLine("    Working directory: {0}", PI.StartInfo.WorkDir);
				Console.WriteLine("    No window:         {0}", PI.StartInfo.NoWindow);
				Console.WriteLine("    Load user profile: {0}", PI.StartInfo.LoadUserProfile);
				Console.WriteLine("    Use shell execute: {0}", PI.StartInfo.UseShellExecute);
				Console.WriteLine("    Window style:      {0}", PI.StartInfo.WindowStyle);
			} // start info

			if ((!PIP.bRemote) && (PIP.bModules == true))
			{
				// modules
				Console.WriteLine("  Modules information:");
				Console.WriteLine("    Modules:   {0}", PI.ModuleCount);
				if (PI.ModuleCount > 0)
				{
					// The sort reorders PI.Modules in place. PI is a copy, but the array is shared
					// with the caller's item.
					Array.Sort(PI.Modules, ProcItemModuleNameCmp);
					for (int im = 0; im < PI.Modules.Length; im++)
					{
						Console.WriteLine("    Module name: {0}", PI.Modules[im].ModuleName);
						Console.WriteLine("      Module filename:     {0}", PI.Modules[im].FileName);
						Console.WriteLine("      Base address:        {0} (0x{1})", PI.Modules[im].BaseAddress, PI.Modules[im].BaseAddress.ToString("x"));
						Console.WriteLine("      Entry point address: {0} (0x{1})", PI.Modules[im].EntryPointAddress, PI.Modules[im].EntryPointAddress.ToString("x"));
						Console.WriteLine("      Memory size:         {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
							PI.Modules[im].MemorySize.B, PI.Modules[im].MemorySize.KB, PI.Modules[im].MemorySize.MB);
						if ((PIP.bVerInfo == true) && (PI.Modules[im].VersionInfoAvail == true))
						{
							Console.WriteLine("      Version information:");
							Console.WriteLine("        Product name:    {0}", PI.Modules[im].VersionInfo.ProductName);
							Console.WriteLine("        Product version: {0}", PI.Modules[im].VersionInfo.ProductMajorPart + "." + PI.Modules[im].VersionInfo.ProductMinorPart + "." + PI.Modules[im].VersionInfo.ProductBuildPart + "." + PI.Modules[im].VersionInfo.ProductPrivatePart);
							if (PI.Modules[im].VersionInfo.FileDescription != "")
								Console.WriteLine("        Description:     {0}", PI.Modules[im].VersionInfo.FileDescription);
							if (PI.Modules[im].VersionInfo.Comments != "")
								Console.WriteLine("        Comments:        {0}", PI.Modules[im].VersionInfo.Comments);
							if (PI.Modules[im].VersionInfo.CompanyName != "")
								Console.WriteLine("        Company name:    {0}", PI.Modules[im].VersionInfo.CompanyName);
							if (PI.Modules[im].VersionInfo.LegalCopyright != "")
								Console.WriteLine("        Copyright:       {0}", PI.Modules[im].VersionInfo.LegalCopyright);
							if (PI.Modules[im].VersionInfo.LegalTrademarks != "")
								Console.WriteLine("        Trademarks:      {0}", PI.Modules[im].VersionInfo.LegalTrademarks);
							if (PI.Modules[im].VersionInfo.OriginalFilename != "")
								Console.WriteLine("        Original name:   {0}", PI.Modules[im].VersionInfo.OriginalFilename);
							if (PI.Modules[im].VersionInfo.InternalName != "")
								Console.WriteLine("        Internal name:   {0}", PI.Modules[im].VersionInfo.InternalName);
							Console.WriteLine("        File version:    {0}", PI.Modules[im].VersionInfo.FileMajorPart + "." + PI.Modules[im].VersionInfo.FileMinorPart + "." + PI.Modules[im].VersionInfo.FileBuildPart + "." + PI.Modules[im].VersionInfo.FilePrivatePart);
							if (PI.Modules[im].VersionInfo.PrivateBuild != "")
								Console.WriteLine("        Private build:   {0}", PI.Modules[im].VersionInfo.PrivateBuild);
							if (PI.Modules[im].VersionInfo.SpecialBuild != "")
								Console.WriteLine("        Special build:   {0}", PI.Modules[im].VersionInfo.SpecialBuild);
							if (PI.Modules[im].VersionInfoOptStr != "")
								Console.WriteLine("        Options:         {0}", PI.Modules[im].VersionInfoOptStr);
						}
					}
				}
			} // modules

			if (PIP.bThreads == true)
			{
				// threads
				Console.WriteLine("  Thread information:");
				Console.WriteLine("    Threads:   {0}", PI.ThreadCount);
				for (int im = 0; im < PI.Threads.Length; im++)
				{
					Console.WriteLine("    Thread-Id: {0}", PI.Threads[im].Id);
					if (PI.Threads[im].Available == true)
					{
						Console.WriteLine("      Start address:    {0} (0x{1})", PI.Threads[im].StartAddress, PI.Threads[im].StartAddress.ToString("x"));
						Console.WriteLine("      Base priority:    {0}", PI.Threads[im].BasePriority);
						Console.WriteLine("      Current priority: {0}", PI.Threads[im].CurrentPriority);
						if (!PIP.bRemote)
							Console.WriteLine("      Priority boost:   {0}", PI.Threads[im].PriorityBoostEnabled.ToString());
						if (!PIP.bRemote)
							Console.WriteLine("      Priority level:   {0}", PI.Threads[im].PriorityLevel);
						// Thread state is printed only inside this block, so it needs a local
						// process and /ti even though it is always collected.
						if ((!PIP.bRemote) && (PIP.bTimes == true))
						{
							Console.WriteLine("      Start time:       {0}", PI.Threads[im].StartTime);
							Console.WriteLine("      Thread state:     {0}", PI.Threads[im].ThreadState);
							Console.WriteLine("      Privileged processor time: {0}", PI.Threads[im].PrivilegedProcessorTime);
							Console.WriteLine("      Total processor time:      {0}", PI.Threads[im].TotalProcessorTime);
							Console.WriteLine("      User processor time:       {0}", PI.Threads[im].UserProcessorTime);
						}
					}
				}
			} // threads
		}
		private static void ShowProcList(ProcInfoParams PIP, ProcItem[] ProcItemList)
		{
			System.Collections.IComparer ProcItemNameCmp;
			ProcItemNameCmp = new ProcItemNameComparerClass();
			System.Collections.IComparer ProcItemIdCmp;
			ProcItemIdCmp = new ProcItemIdComparerClass();
			// Sorts the caller's array in place.
			if (PIP.bSortByName == true)
				Array.Sort(ProcItemList, ProcItemNameCmp);
			else
				Array.Sort(ProcItemList, ProcItemIdCmp);
			for (int ip = 0;ip < ProcItemList.Length;ip++)
			{
				ShowProcItem(PIP, ProcItemList[ip]);
				// A blank line separates entries, with none after the last one.
				if (ip < ProcItemList.Length-1)
					Console.WriteLine("");
			}
		}
		private static void ShowDefaultProcList(ProcInfoParams PIP, ProcItem[] ProcItemList)
		{
			System.Collections.IComparer ProcItemIdCmp;
			ProcItemIdCmp = new ProcItemIdComparerClass();
			// The default layout always sorts by id.
			Array.Sort(ProcItemList, ProcItemIdCmp);
			for (int ip = 0; ip < ProcItemList.Length; ip++)
			{
				Console.WriteLine("{0}", ProcItemList[ip].Name);
				Console.WriteLine("  Process-Id: {0}", ProcItemList[ip].Id);
				if (!PIP.bRemote)
					Console.WriteLine("  Responding: {0}", ProcItemList[ip].Responding.ToString());
				Console.WriteLine("  Handles: {0}", ProcItemList[ip].HandleCount);
				// With /d both threads and modules are collected, so these counts are filled. For
				// remote processes modules are never read, the count stays 0 and the line is
				// hidden.
				Console.WriteLine("  Threads: {0}", ProcItemList[ip].ThreadCount);
				if (!PIP.bRemote)
					Console.WriteLine("  Modules: {0}", ProcItemList[ip].ModuleCount);
				Console.WriteLine("  Base priority: {0}", ProcItemList[ip].BasePriority);
				if (ProcItemList[ip].MainWindowAvail == true)
				{
					Console.WriteLine("  Main window:");
					Console.WriteLine("    Handle: {0}", ProcItemList[ip].MainWindowHandle);
					Console.WriteLine("    Title:  {0}", ProcItemList[ip].MainWindowTitle);
				}
				if (ProcItemList[ip].MainModuleAvail == true)
				{
					Console.WriteLine("  Main module:");
					Console.WriteLine("    Module Name:  {0}", ProcItemList[ip].MainModuleModuleName);
					Console.WriteLine("    Filename:     {0}", ProcItemList[ip].MainModuleFileName);
				}
				if (!PIP.bRemote)
				{
					Console.WriteLine("  Process times:");
					Console.WriteLine("    Process start time:       {0}", ProcItemList[ip].StartTime);
					Console.WriteLine("    Total processor time:     {0}", ProcItemList[ip].TotalProcessorTime);
					Console.WriteLine("    User processor time:      {0}", ProcItemList[ip].UserProcessorTime);
				}
				Console.WriteLine("  Process memory:");
				Console.WriteLine("    Memory usage:      {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					ProcItemList[ip].WorkingSet.B, ProcItemList[ip].WorkingSet.KB, ProcItemList[ip].WorkingSet.MB);
				Console.WriteLine("    Max. memory usage: {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					ProcItemList[ip].PeakWorkingSet.B, ProcItemList[ip].PeakWorkingSet.KB, ProcItemList[ip].PeakWorkingSet.MB);
				Console.WriteLine("    Virtual memory:    {0:N0} Byte ({1:N1} KB / {2:N2} MB)",
					ProcItemList[ip].PrivateMemorySize.B, ProcItemList[ip].PrivateMemorySize.KB, ProcItemList[ip].PrivateMemorySize.MB);
				if (ip < ProcItemList.Length - 1)
					Console.WriteLine("");
			}
		}
		private static void ShowSingleLineProcList(ProcInfoParams PIP, ProcItem[] ProcItemList)
		{
			System.Collections.IComparer ProcItemNameCmp;
			ProcItemNameCmp = new ProcItemNameComparerClass();
			System.Collections.IComparer ProcItemIdCmp;
			ProcItemIdCmp = new ProcItemIdComparerClass();
			if (PIP.bSortByName == true)
				Array.Sort(ProcItemList, ProcItemNameCmp);
			else
				Array.Sort(ProcItemList, ProcItemIdCmp);
			for (int ip = 0; ip < ProcItemList.Length; ip++)
			{
				// With bSLProcId the line reads "name (id)".
				if (PIP.bSLProcId == true)
					Console.WriteLine("{0} ({1})", ProcItemList[ip].Name, ProcItemList[ip].Id);
				else
				Console.WriteLine("{0}", ProcItemList[ip].Name);
			}
		}
		private static void ShowHelp()
		{
			Console.WriteLine("ProcInfo 1.0");
			Console.WriteLine("Shows process information.");
			Console.WriteLine("Copyright © 2007 John Doe");
			Console.WriteLine("<info@author.example> (www.author.example)");
			Console.WriteLine("");
			Console.WriteLine("Usage:");
			Console.WriteLine("  PROCINFO");
			Console.WriteLine("  PROCINFO [/h Host][/a][/m][/mi][/oi][/si][/t][/ti][/vi][/sn] [/p ProcessName|ProcessId]");
			Console.WriteLine("  PROCINFO [/h Host][/a][/sn] [/p ProcessName|ProcessId]");
			Console.WriteLine("  PROCINFO </s> [/h Host][/i][/sn] [/p ProcessName|ProcessId]");
			Console.WriteLine("");
			Console.WriteLine("Options:");
			Console.WriteLine("  /a      Show all process, module and thread information");
			Console.WriteLine("  /d      Show default information");
			Console.WriteLine("  /h      Show process information for specified host");
			Console.WriteLine("  /m      Show loaded modules");
			Console.WriteLine("  /mi     Show memory information for processes and threads");
			Console.WriteLine("  /oi     Show miscelaneous process information");
			Console.WriteLine("  /p      Show only process information for the specified process");
			Console.WriteLine("  /si     Show process start information");
			Console.WriteLine("  /t      Show executed threads");
			Console.WriteLine("  /ti     Show process and thread times");
			Console.WriteLine("  /vi     Show version information for modules");
			Console.WriteLine("  /s      Single line output (only the process names)");
			Console.WriteLine("  /i      Show process id (works with option /s only)");
			Console.WriteLine("  /sn     Sort the process list by process name");
			Console.WriteLine("");
			Console.WriteLine("PROCINFO without an option shows the default output.");
			Console.WriteLine("PROCINFO without a process name or process id shows all processes.");
			Console.WriteLine("");
			Console.WriteLine("Not all informations are available on remote machines (option /h).");
			Console.WriteLine("\"Host\" is a host name (\"mycomputer\") or an IP address (203.0.113.1).");
		}
		static void Main(string[] args)
		{
			ProcItem[] ProcItemList = new ProcItem[0];
			ProcInfoParams PIP = new ProcInfoParams();
			bool bSuccess;

			if ((CmdLine.OptionExists(args, "?") == true) || (CmdLine.OptionExists(args, "help") == true))
			{
				ShowHelp();
				return;
			}
			CmdLine.GetNonOptionArgs(args);
			string sHost = CmdLine.GetNextNonOptionArg(args, "h");
			// An empty host means the local machine; any host name makes the run remote.
			PIP.bRemote = (sHost != "");
			string sProc = CmdLine.GetNextNonOptionArg(args, "p");
			// /d turns on every collection section and uses the compact default layout. /sn, /s,
			// /i and /a are not read on this path.
			if (CmdLine.OptionExists(args, "d") == true)
			{
				// default process output
				PIP.bUseDefault = true;
				PIP.bTimes = true;
				PIP.bMemory = true;
				PIP.bStartInfo = true;
				PIP.bMisc = true;
				PIP.bModules = true;
				PIP.bVerInfo = true;
				PIP.bThreads = true;
			}
			else
			{
				// output depends on params
				PIP.bUseDefault = false;
				// options
				PIP.bSortByName = CmdLine.OptionExists(args, "sn");
				PIP.bTimes = CmdLine.OptionExists(args, "ti");
				PIP.bMemory = CmdLine.OptionExists(args, "mi");
				PIP.bStartInfo = CmdLine.OptionExists(args, "si");
				PIP.bMisc = CmdLine.OptionExists(args, "oi");
				PIP.bModules = CmdLine.OptionExists(args, "m");
				PIP.bVerInfo = CmdLine.OptionExists(args, "vi");
				PIP.bThreads = CmdLine.OptionExists(args, "t");
				PIP.bSingleLine = CmdLine.OptionExists(args, "s");
				PIP.bSLProcId = CmdLine.OptionExists(args, "i");
				// /a switches on all sections on top of the individual options and also enables
				// ids in single-line output.
				if (CmdLine.OptionExists(args, "a") == true)
				{
					PIP.bTimes = true;
					PIP.bMemory = true;
					PIP.bStartInfo = true;
					PIP.bMisc = true;
					PIP.bModules = true;
					PIP.bVerInfo = true;
					PIP.bThreads = true;
					PIP.bSLProcId = true;
				}
			}
			// get process information(s)
			if (sProc != "")
			{
				int iProcId;
				try
				{
					// Anything that does not parse as an int, such as a name, becomes -1 and is
					// looked up by name. A negative number takes the same path.
					iProcId = Convert.ToInt32(sProc);
				}
				catch
				{
					iProcId = -1;
				}
				if (iProcId > -1) // find by process id
				{
					bSuccess = GetProcById(sHost, PIP, iProcId, ref ProcItemList);
				}
				else // find by name
				{
					bSuccess = GetProcByName(sHost, PIP, sProc, ref ProcItemList);
					// A name can match several processes, so single-line output then shows each
					// one's id.
					PIP.bSLProcId = true;
				}
				if (!bSuccess)
				{
					Console.WriteLine("Process not found.");
					return;
				}
			}
			else
			{
				bSuccess = GetProcList(sHost, PIP, ref ProcItemList);
				if (!bSuccess)
				{
					Console.WriteLine("Error while reading the process list.");
					return;
				}
			}
			// Single-line output takes precedence over the other layouts. With /d, bSingleLine is
			// never set.
			if (PIP.bSingleLine == true)
				ShowSingleLineProcList(PIP, ProcItemList);
			else if (PIP.bUseDefault == true)
				ShowDefaultProcList(PIP, ProcItemList);
			else
				ShowProcList(PIP, ProcItemList);
		}
	}
}
