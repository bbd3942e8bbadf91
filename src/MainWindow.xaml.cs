/*
 * Shows and switches which portal host the installed autoupdater's tray app config points to. On
 * construction and on each refresh, ReadStatus finds the config under the 32-bit Program Files
 * folder and loads its lines into configlines. It then labels the environment from the first host
 * line found and shows whether the tray process is running. The three switch handlers edit
 * configlines in memory. Only when a host line changed do they write the file back and restart the
 * process through Restart. autoupdaterfound gates the steps that use configlines, since
 * configlines stays null when no config exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Text.RegularExpressions;
using System.IO;

using System.Diagnostics;

namespace SwitchAutoupdater
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Path of the tray app executable, derived from configpath in FindFile and used by Restart
        /// to launch it.
        /// </summary>
        private string exepath;
        private string configpath;
        /// <summary>
        /// Set only when the config file exists; while false, configlines is never loaded.
        /// </summary>
        private bool autoupdaterfound;

        /// <summary>
        /// Whole config file, one entry per line; the switch handlers edit it in place and
        /// WriteFile saves it as is.
        /// </summary>
        private string[] configlines;

        public MainWindow()
        {
            InitializeComponent();
            exepath = "";
            configpath = "";
            autoupdaterfound = false;
            ReadStatus();
        }

        public void ReadStatus()
        {
            // Order matters: ReadFile needs configpath from FindFile, and ProdOrTest needs the
            // lines ReadFile loaded.
            FindFile();
            ReadFile();
            ProdOrTest();
            IsRunning();
        }

        public void FindFile()

        {
            if (System.IO.File.Exists(System.IO.Path.Combine(ProgramFilesx86(), "Example Autoupdater\\BT.Setup.Updater.TrayApp.exe.config")))
            {
                configpath = System.IO.Path.Combine(ProgramFilesx86(), "Example Autoupdater\\BT.Setup.Updater.TrayApp.exe.config");
                // Drops the 7 characters of ".config", so
                // "...\BT.Setup.Updater.TrayApp.exe.config" becomes
                // "...\BT.Setup.Updater.TrayApp.exe".
                exepath = configpath.Substring(0, configpath.Length - 7);
                labelfilename.Content = configpath;
                autoupdaterfound = true;
            }
            else
            {
                MessageBox.Show("Es ist offenbar kein Autoupdater installiert");
                // Shutdown returns to the caller, so ReadStatus still runs its remaining steps;
                // those that need the file check autoupdaterfound.
                Application.Current.Shutdown();
            }
        }

        public void ProdOrTest()
        {
            if (autoupdaterfound)
            {
                // Scans top-down and stops at the first line naming any of the three hosts, so
                // that line decides the label; with no match the label keeps its previous value.
                foreach (string line in configlines)
                {
                    if (line.ToUpper().Contains("WWW.PORTAL.EXAMPLE"))
                    {
                        currentStatus.Content = "Prod";
                        currentStatus.Background = Brushes.LightGreen;
                        break;
                    }
                    if (line.ToUpper().Contains("TEST.PORTAL.EXAMPLE"))
                    {
                        currentStatus.Content = "TEST";
                        currentStatus.Background = Brushes.Yellow;
                        break;
                    }
                    if (line.ToUpper().Contains("TINT.PORTAL.EXAMPLE"))
                    {
                        currentStatus.Content = "TINT";
                        currentStatus.Background = Brushes.Red;
                        break;
                    }
                }
            }
        }

        public void ReadFile()
        {

            if (autoupdaterfound)
            {
                configlines = File.ReadAllLines(configpath);
            }
        }

        public void WriteFile()
        {
            if (autoupdaterfound)
            {
                FileInfo fileInfo = new FileInfo(configpath);
                // Clears the read-only attribute first so WriteAllLines can overwrite a file
                // marked read-only.
                fileInfo.IsReadOnly = false;
                File.WriteAllLines(configpath, configlines);
            }
        }


        private static string ProgramFilesx86()
        {
            // A 64-bit process, or a 32-bit one under WOW64 (which sets PROCESSOR_ARCHITEW6432),
            // reads ProgramFiles(x86); otherwise ProgramFiles already is the 32-bit folder.
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }

            return Environment.GetEnvironmentVariable("ProgramFiles");
        }

        public void IsRunning()

        {
            foreach (Process p in Process.GetProcesses())
            {
                // ProcessName carries no .exe extension and the comparison is case-sensitive; the
                // first match sets the label to Ja.
                if (p.ProcessName == "BT.Setup.Updater.TrayApp")
                {
                    currentActivity.Content = "Ja";
                    currentActivity.Background = Brushes.LightGreen;
                    return;
                }
            }
            currentActivity.Content = "Nein";
            currentActivity.Background = Brushes.Red;
        }


        private void setProd_Click(object sender, RoutedEventArgs e)
        {
            if (autoupdaterfound)
            {
                bool changed = false;
                for (int i = 0; i < configlines.Count(); i++)
                {
                    // Each line up to the host line has NONE, in any case, replaced with
                    // Transport; setTint_Click reverses this. Lines after the host line are not
                    // scanned.
                    if (configlines[i].ToUpper().Contains("NONE"))
                    {
                        configlines[i] = Regex.Replace(configlines[i], "NONE", "Transport", RegexOptions.IgnoreCase);
                    }

                    if (configlines[i].ToUpper().Contains("WWW.PORTAL.EXAMPLE"))
                    {
                        // Already prod: returns without writing, so the file and the running
                        // process stay as they are.
                        return;
                    }

                    if (configlines[i].ToUpper().Contains("TEST.PORTAL.EXAMPLE"))
                    {
                        configlines[i] = Regex.Replace(configlines[i], "test.portal.example", "www.portal.example", RegexOptions.IgnoreCase);
                        changed = true;
                        break;
                    }
                    if (configlines[i].ToUpper().Contains("TINT.PORTAL.EXAMPLE"))
                    {
                        configlines[i] = Regex.Replace(configlines[i], "HTTP://TINT.PORTAL.EXAMPLE", "https://www.portal.example", RegexOptions.IgnoreCase);
                        changed = true;
                        break;
                    }
                }
                // Only a changed host line triggers a save and restart; NONE replacements alone
                // are not written.
                if (changed)
                {
                    WriteFile();
                    Restart();
                }
            }

        }

        private void setTest_Click(object sender, RoutedEventArgs e)
        {
            if (autoupdaterfound)
            {
                bool changed = false;
                for (int i = 0; i < configlines.Count(); i++)
                {
                    if (configlines[i].ToUpper().Contains("NONE"))
                    {
                        configlines[i] = Regex.Replace(configlines[i], "NONE", "Transport", RegexOptions.IgnoreCase);
                    }
                    // Checked before the WWW and TINT tests, so a line already on test returns
                    // without writing.
                    if (configlines[i].ToUpper().Contains("TEST.PORTAL.EXAMPLE"))
                    {
                        return;
                    }

                    if (configlines[i].ToUpper().Contains("WWW.PORTAL.EXAMPLE"))
                    {
                        configlines[i] = Regex.Replace(configlines[i], "www.portal.example", "test.portal.example", RegexOptions.IgnoreCase);
                        changed = true;
                        break;
                    }

                    if (configlines[i].ToUpper().Contains("TINT.PORTAL.EXAMPLE"))
                    {
                        // As in setProd_Click, the http tint URL becomes https, here on the test
                        // host.
                        configlines[i] = Regex.Replace(configlines[i], "HTTP://TINT.PORTAL.EXAMPLE", "https://test.portal.example", RegexOptions.IgnoreCase);
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    WriteFile();
                    Restart();
                }
            }
        }

        private void readAgain_Click(object sender, RoutedEventArgs e)
        {
            // Re-runs the whole status read, including FindFile, which shuts the app down if the
            // config has since disappeared.
            ReadStatus();
        }



        private void setTint_Click(object sender, RoutedEventArgs e)
        {
            if (autoupdaterfound)
            {
                bool changed = false;
                for (int i = 0; i < configlines.Count(); i++)
                {
                    // Reverses the Transport replacement of the other two handlers, writing None
                    // on each line up to the host line.
                    if (configlines[i].ToUpper().Contains("TRANSPORT"))
                    {
                        configlines[i] = Regex.Replace(configlines[i], "TRANSPORT", "None", RegexOptions.IgnoreCase);
                    }
                    if (configlines[i].ToUpper().Contains("TEST.PORTAL.EXAMPLE"))
                    {
                        configlines[i] = Regex.Replace(configlines[i], "https://test.portal.example", "http://tint.portal.example", RegexOptions.IgnoreCase);
                        changed = true;
                        break;
                    }

                    if (configlines[i].ToUpper().Contains("WWW.PORTAL.EXAMPLE"))
                    {
                        configlines[i] = Regex.Replace(configlines[i], "https://www.portal.example", "http://tint.portal.example", RegexOptions.IgnoreCase);
                        changed = true;
                        break;
                    }

                    // Checked after TEST and WWW, so a line already on tint returns without
                    // writing.
                    if (configlines[i].ToUpper().Contains("TINT.PORTAL.EXAMPLE"))
                    {
                        return;
                    }
                }
                if (changed)
                {
                    WriteFile();
                    Restart();
                }
            }
        }

        public void Restart()
        {
            if (autoupdaterfound)
            {
                // Checks the process afresh, as it may have started or exited since the last
                // status read.
                IsRunning();
                // The label text set by IsRunning just above serves as the running flag.
                if (currentActivity.Content.ToString() == "Ja")
                {
                    foreach (Process p in Process.GetProcesses())
                    {
                        if (p.ProcessName == "BT.Setup.Updater.TrayApp")
                        {

                            // Reuses the process's StartInfo with FileName set to exepath;
                            // UseShellExecute false starts the executable directly rather than
                            // through the shell.
                            ProcessStartInfo startInfo = p.StartInfo;
                            startInfo.FileName = exepath;
                            startInfo.UseShellExecute = false;
                            p.Kill();
                            // Waits for the exit so the old instance is gone before the new one
                            // starts; the ReadStatus call in between refreshes the file and
                            // labels.
                            p.WaitForExit();
                            ReadStatus();
                            Process.Start(startInfo);
                            // Refreshes again so the labels reflect the newly started process.
                            ReadStatus();
                            return;
                        }
                    }
                }
                else
                {
                    // Not running: starts a new instance from exepath without killing anything.
                    ProcessStartInfo startInfo = new ProcessStartInfo(exepath);
                    startInfo.UseShellExecute = false;
                    Process.Start(startInfo);
                    ReadStatus();
                }
            }
        }

        private void restartAutoupdater_Click(object sender, RoutedEventArgs e)
        {
            if (autoupdaterfound)
            {
                Restart();
            }
        }

    }
}
