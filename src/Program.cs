using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;

namespace ZalraRex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The directory is read outside the try, so a missing value ends the program before
            // any error report can be written.
            String OBVIREXSysDirectory = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA", true).GetValue("OBVIREX_SYS_DIRECTORY").ToString();
            try
            {
                ZalraRex MainForm = new ZalraRex(OBVIREXSysDirectory);
                // A failure in the constructor has already been reported by ErrorThrow, which
                // closed the form: running it would only throw and report again.
                if (!MainForm.IsDisposed)
                {
                    Application.Run(MainForm);
                }
            }
            catch(Exception MainExc)
            {
                // As in ErrorThrow, the fixed failure code comes first, then the message.
                System.IO.File.WriteAllLines(OBVIREXSysDirectory + "\\BRILAVIO32\\Data.txt", new String[] { "OBVIREX_INIT_SPHOST_FAILURE", MainExc.Message });
                Process ETProcess = new Process();
                ETProcess.StartInfo.FileName = OBVIREXSysDirectory + "\\BRILAVIO32\\ErrorThrower.exe";
                ETProcess.StartInfo.WorkingDirectory = OBVIREXSysDirectory + "\\BRILAVIO32\\";
                ETProcess.Start();
            }
        }
    }
}
