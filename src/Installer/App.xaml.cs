/*
 * Reads the process's command-line switches at startup and stores them in static properties that
 * only this class can set. Parsing runs before base.OnStartup, so the values are set before the
 * Startup event fires.
 */
using System;
using System.Windows;

namespace ZalroNex.Installer
{
    public partial class App : Application
    {
        public static bool IsUpdateMode { get; private set; } = false;
        public static int UpdatePid { get; private set; } = 0;
        public static string UpdateSourcePath { get; private set; } = string.Empty;
        public static string LangCode { get; private set; } = "en-US";
        public static string TargetDir { get; private set; } = string.Empty;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Switch names match case-insensitively, and unknown arguments are ignored. If a
            // switch is repeated, its last value wins. A value taken from i + 1 is not skipped, so
            // the next pass also checks it as a switch.
            for (int i = 0; i < e.Args.Length; i++)
            {
                if (e.Args[i].Equals("--update", StringComparison.OrdinalIgnoreCase))
                {
                    IsUpdateMode = true;
                }
                else if (e.Args[i].Equals("--pid", StringComparison.OrdinalIgnoreCase) && i + 1 < e.Args.Length)
                {
                    // A non-numeric value leaves UpdatePid at 0.
                    if (int.TryParse(e.Args[i + 1], out int pid))
                    {
                        UpdatePid = pid;
                    }
                }
                else if (e.Args[i].Equals("--source", StringComparison.OrdinalIgnoreCase) && i + 1 < e.Args.Length)
                {
                    UpdateSourcePath = e.Args[i + 1];
                }
                else if (e.Args[i].Equals("--lang", StringComparison.OrdinalIgnoreCase) && i + 1 < e.Args.Length)
                {
                    LangCode = e.Args[i + 1];
                }
                else if (e.Args[i].Equals("--dir", StringComparison.OrdinalIgnoreCase) && i + 1 < e.Args.Length)
                {
                    TargetDir = e.Args[i + 1];
                }
            }

            base.OnStartup(e);
        }
    }
}
