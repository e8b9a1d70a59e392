/*
 * Runs the registry cleaner from the console. It subscribes a printing handler to each master
 * event, then turns each input line into a master call until exit or the end of input. The
 * operations run on the master's own thread, so their output arrives while the loop waits for the
 * next line.
 */
using System;
using Common;

namespace RegistryCleaner
{
    /// <summary>
    /// The console start: reads one command a line and prints the master's events.
    /// </summary>
    internal static class Program
    {
        private const string Commands = "Commands: scan, clean, restore, pause, resume, exit";

        private const string Busy = "Busy: an operation is running";

        private static void Main()
        {
            var master = new RegScannerMasterClass();
            // These handlers run on the master's worker thread, not on this one.
            master.ScaningStateChanged += IsOnWorkingState =>
                Console.WriteLine(IsOnWorkingState ? "Scanning started" : "Scanning stopped");
            master.ScaningScanerChanged += CurrentWorkingScaner => Console.WriteLine("Scanner: " + CurrentWorkingScaner);
            master.ScaningPathChanged += Path => Console.WriteLine("  " + Path);
            master.ScaningComplited += () =>
            {
                // Reads the shared list that the scan just filled, printing one line for each
                // error and then the total.
                foreach (var error in HelpfulClass.RegKeyErrors)
                {
                    Console.WriteLine("{0}: {1} [{2}] {3}", error.Scaner, error.KeyPath, error.ValueName,
                                      error.DisplayName);
                }
                Console.WriteLine("Errors found: " + HelpfulClass.RegKeyErrors.Count);
            };
            master.CleaningStateChanged += IsOnWorkingState =>
                Console.WriteLine(IsOnWorkingState ? "Cleaning started" : "Cleaning stopped");
            master.CleaningRegKeyChanged += KeyPath => Console.WriteLine("  Cleaned: " + KeyPath);
            master.CleaningComplited += () => Console.WriteLine("Cleaning completed");
            master.RestoringStateChanged += IsOnWorkingState =>
                Console.WriteLine(IsOnWorkingState ? "Restoring started" : "Restoring stopped");
            master.RestoringRegKeyChanged += KeyPath => Console.WriteLine("  Restored: " + KeyPath);
            master.RestoringComplited += () => Console.WriteLine("Restoring completed");
            Console.WriteLine(Commands);
            string line;
            // ReadLine gives null at the end of input, which ends the loop just as exit does.
            while ((line = Console.ReadLine()) != null)
            {
                // Commands are matched exactly after trimming and are case-sensitive. An unknown
                // command, or an empty line, reprints the list.
                var command = line.Trim();
                // Exit leaves the loop even while an operation runs. The worker is a foreground
                // thread, so the process still waits for it to finish.
                if (command == "exit") break;
                if (command == "scan")
                {
                    // StartScaning returns at once; a false result only means another operation is
                    // still running.
                    if (!master.StartScaning()) Console.WriteLine(Busy);
                }
                else if (command == "clean")
                {
                    if (!master.StartCleaning()) Console.WriteLine(Busy);
                }
                else if (command == "restore")
                {
                    // Restore writes back only what earlier cleans deleted. Pause and resume act
                    // only on code that waits through WaitWhilePause, and Clean and Restore here
                    // do not wait.
                    if (!master.StartRestoring()) Console.WriteLine(Busy);
                }
                else if (command == "pause") master.Pause();
                else if (command == "resume") master.Resume();
                else Console.WriteLine(Commands);
            }
            // A paused operation is let go on, so that the program ends once it has finished.
            master.Resume();
        }
    }
}
