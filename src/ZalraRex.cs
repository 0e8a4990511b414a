using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ZalraRex
{
    public partial class ZalraRex : Form
    {
        /// <summary>
        /// Number of ProcessCheckTimer ticks allowed for the host process to appear; on tick 101
        /// without it the helper reports a failure.
        /// </summary>
        private const Int32 MaxICheckProcessTimeout = 100;

        /// <summary>
        /// Counts ProcessCheckTimer ticks without the host; reset to 0 whenever that timer stops.
        /// </summary>
        private Int32 ICheckProcessTimeout = 0;
        /// <summary>
        /// Counts RegReadTimer ticks while the panel stays busy; compared with the ShutdownTimeOut
        /// setting.
        /// </summary>
        private Int32 ICheckTimeout = 0;

        private String OBVIREXSysDirectory = "";
        private String ASPHostPName = "";

        private Process ASPHostP = new Process();

        private String SProtocolName = "";
        private String SProtData = "";


        /// <summary>
        /// The directory is stored before the init call because every host and error path is built
        /// from it.
        /// </summary>
        public ZalraRex(String SSDirectory)
        {
            InitializeComponent();
            OBVIREXSysDirectory = SSDirectory;
            BRILAVIOSerialPortControllInit();
        }

        /// <summary>
        /// Launches the host from the BRILAVIO32 subfolder and starts polling for it. Any failure,
        /// including a missing registry key or file, goes to ErrorThrow.
        /// </summary>
        private void BRILAVIOSerialPortControllInit()
        {
            try
            {
                ASPHostPName = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA\\OBVIREX_System_Config\\ZalraRex_Config").GetValue("SerialPortHostEXEName").ToString();
                ASPHostP.StartInfo.FileName = OBVIREXSysDirectory + "\\BRILAVIO32\\" + ASPHostPName;
                ASPHostP.StartInfo.WorkingDirectory = OBVIREXSysDirectory + "\\BRILAVIO32\\";
                if(!System.IO.File.Exists(ASPHostP.StartInfo.FileName))
                {
                    throw new Exception("0x0ssphf404");
                }
                ASPHostP.Start();

                ProcessCheckTimer.Start();
            }
            catch(Exception InitExc)
            {
                ErrorThrow(InitExc.Message, "BRILAVIO_ASPHOST_INIT_FAILURE");
            }
        }

        /// <summary>
        /// Writes the failure code and the message to Data.txt in that order, launches ErrorThrower.exe
        /// to show them, then closes this form, which ends the application loop.
        /// </summary>
        private void ErrorThrow(String message, String code)
        {
            System.IO.File.WriteAllLines(OBVIREXSysDirectory + "\\BRILAVIO32\\Data.txt", new String[] { code, message });
            Process ETProcess = new Process();
            ETProcess.StartInfo.FileName = OBVIREXSysDirectory + "\\BRILAVIO32\\ErrorThrower.exe";
            ETProcess.StartInfo.WorkingDirectory = OBVIREXSysDirectory + "\\BRILAVIO32\\";
            ETProcess.Start();
            this.Close();
        }

        /// <summary>
        /// The match is a substring test on the process name with ".exe" removed, so any process
        /// whose name contains the host name counts as started.
        /// </summary>
        private void ProcessCheckTimer_Tick(object sender, EventArgs e)
        {
            var ProcessList = Process.GetProcesses(".").OrderBy(proc => proc.Id);
            if (ProcessList.Count(p => p.ProcessName.Contains(ASPHostPName.Replace(".exe", ""))) > 0)
            {
                ProcessCheckTimer.Stop();
                ICheckProcessTimeout = 0;
                SSPCStart();
            }
            else
            {
                ICheckProcessTimeout++;
                if(ICheckProcessTimeout > MaxICheckProcessTimeout)
                {
                    ProcessCheckTimer.Stop();
                    ICheckProcessTimeout = 0;
                    ErrorThrow("Timeout expired of starting critical system process: " + ASPHostPName, "BRILAVIO_ASPHOST_INIT_FAILURE");
                }
            }
        }

        /// <summary>
        /// Polling for an offline request begins only after the host is seen running.
        /// </summary>
        private void SSPCStart()
        {
            PPReadTimer.Start();
        }

        /// <summary>
        /// Clears the outgoing line and the incoming request so the same INIT is not picked up
        /// again on the next PPReadTimer tick.
        /// </summary>
        private void RegistryFree()
        {
            RegistryKey OutputKey = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA\\OBVIREX_Dyn_Data\\ARSTSerialPortHost_Data\\OUTPUT", true);
            OutputKey.SetValue("SerialWriteToHWLine", "");
            OutputKey.Close();

            RegistryKey InputKey = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA\\OBVIREX_Dyn_Data\\ARSTSerialPortHost_Data\\INPUT", true);
            InputKey.SetValue("SProtocolName", "");
            InputKey.SetValue("SProtData", "");
            InputKey.Close();
        }

        /// <summary>
        /// Runs while the panel is marked busy. When the panel writes FALSE, the registry values are
        /// cleared first, then a "&lt;protocol&gt; CANCEL" line is left for the host.
        /// </summary>
        private void RegReadTimer_Tick(object sender, EventArgs e)
        {
            RegistryKey PanelKey = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA\\OBVIREX_Dyn_Data\\SCP - Obvirex's Control Panel_Data");
            if(PanelKey.GetValue("IsCSCPP").ToString() == "FALSE")
            {
                RegReadTimer.Stop();
                ICheckTimeout = 0;

                RegistryFree();

                RegistryKey OutputKey = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA\\OBVIREX_Dyn_Data\\ARSTSerialPortHost_Data\\OUTPUT", true);
                OutputKey.SetValue("SerialWriteToHWLine", SProtocolName+" CANCEL");
                OutputKey.Close();
                PPReadTimer.Start();
            }
            else
            {
                // With one tick counted per call, the request is dropped on tick ShutdownTime + 2;
                // for ShutdownTime 30 that is tick 32.
                ICheckTimeout++;
                try
                {
                    RegistryKey ValToReadSDTime = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA\\OBVIREX_Settings\\Настройки электропитания");
                    Int32 ShutdownTime = Convert.ToInt32(ValToReadSDTime.GetValue("ShutdownTimeOut").ToString());
                    ValToReadSDTime.Close();
                    if (ICheckTimeout > ShutdownTime + 1)
                    {
                        ICheckTimeout = 0;
                        RegReadTimer.Stop();
                        RegistryFree();
                        PPReadTimer.Start();
                    }

                }
                catch(Exception ReadExc)
                {
                    RegReadTimer.Stop();
                    MessageBox.Show("Невозможно отсчитать время до выключения системы из-за проблемы с чтением реестра.\n\n\nПричина ошибки: " + ReadExc.Message + "\n\n\n\nНажмите OK для продолжения работы. . .", "SHUTDOWN_PROTOCOL_EXECUTE_TIMEOUT", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    PPReadTimer.Start();
                }
            }
            PanelKey.Close();
        }

        /// <summary>
        /// Only the pair PROTOCOL_OFFLINE and INIT starts the busy phase. Marking the panel busy
        /// happens before the timers swap, so RegReadTimer starts from a TRUE flag.
        /// </summary>
        private void PPReadTimer_Tick(object sender, EventArgs e)
        {
            RegistryKey InputKey = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA\\OBVIREX_Dyn_Data\\ARSTSerialPortHost_Data\\INPUT");
            SProtocolName = InputKey.GetValue("SProtocolName").ToString();
            SProtData = InputKey.GetValue("SProtData").ToString();
            InputKey.Close();

            if (SProtocolName == "PROTOCOL_OFFLINE" && SProtData == "INIT")
            {
                RegistryKey PanelKey = Registry.CurrentUser.OpenSubKey("OBVIREX_SYSTEM_DATA\\OBVIREX_Dyn_Data\\SCP - Obvirex's Control Panel_Data", true);
                PanelKey.SetValue("IsCSCPP", "TRUE");
                PanelKey.Close();
                PPReadTimer.Stop();
                RegReadTimer.Start();
            }
        }
    }
}
