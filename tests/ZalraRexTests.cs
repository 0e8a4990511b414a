using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class ZalraRexTests : IDisposable
{
    const String Root = @"HKEY_CURRENT_USER\OBVIREX_SYSTEM_DATA";
    const String Input = Root + @"\OBVIREX_Dyn_Data\ARSTSerialPortHost_Data\INPUT";
    const String Output = Root + @"\OBVIREX_Dyn_Data\ARSTSerialPortHost_Data\OUTPUT";
    const String Panel = Root + @"\OBVIREX_Dyn_Data\SCP - Obvirex's Control Panel_Data";
    const String Settings = Root + @"\OBVIREX_Settings\Настройки электропитания";

    /// <summary>
    /// Trimming the trailing slash keeps DataFile from getting a doubled separator when
    /// BaseDirectory ends with one.
    /// </summary>
    static readonly String Dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
    static readonly String DataFile = Dir + "/BRILAVIO32/Data.txt";
    ZalraRex.ZalraRex Form;

    public ZalraRexTests()
    {
        // Each test starts without a report file, so the tick-100 check can assert its absence.
        File.Delete(DataFile);
        Registry.SetValue(Root, "OBVIREX_SYS_DIRECTORY", Dir);
        // The default host; tests that need another name call Host again before building the form.
        Host("ARSTSerialPortHost");
        Registry.SetValue(Settings, "ShutdownTimeOut", "30");
        // Empty INPUT and OUTPUT values keep a request left by an earlier test from being read as
        // new.
        Registry.SetValue(Input, "SProtocolName", "");
        Registry.SetValue(Input, "SProtData", "");
        Registry.SetValue(Output, "SerialWriteToHWLine", "");
        Registry.SetValue(Panel, "IsCSCPP", "FALSE");
    }

    public void Dispose()
    {
        // Ends the host that the form started, if it runs.
        try { Get<System.Diagnostics.Process>("ASPHostP").Kill(); } catch { }
    }

    static void Host(String Name)
    {
        Registry.SetValue(Root + @"\OBVIREX_System_Config\ZalraRex_Config", "SerialPortHostEXEName", Name);
    }

    T Get<T>(String Field)
    {
        // Private fields are reached by name, so renaming one in the form breaks these tests only
        // at run time.
        return (T)typeof(ZalraRex.ZalraRex).GetField(Field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
    }

    bool Running(String Timer)
    {
        return Get<System.Windows.Forms.Timer>(Timer).Enabled;
    }

    void Tick(String Timer, Int32 Count = 1)
    {
        // Handlers must be named after their timer plus "_Tick"; calling them directly removes any
        // need for a message loop.
        MethodInfo Handler = typeof(ZalraRex.ZalraRex).GetMethod(Timer + "_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
        for (Int32 i = 0; i < Count; i++)
        {
            try
            {
                Handler.Invoke(Form, new Object[] { null, EventArgs.Empty });
            }
            catch (TargetInvocationException Exc) when (Exc.InnerException is InvalidOperationException)
            {
                // Under Mono a process that ends during GetProcesses throws here: tick again.
                i--;
            }
        }
    }

    /// <summary>A form whose host runs and is seen, polling INPUT.</summary>
    void Polling()
    {
        // Reuses a form the test already built, so its host is not started twice.
        Form = Form ?? new ZalraRex.ZalraRex(Dir);
        // At most 50 rounds of 100 ms, about five seconds, for the host process to show up.
        for (Int32 i = 0; i < 50 && !Running("PPReadTimer"); i++)
        {
            Thread.Sleep(100);
            Tick("ProcessCheckTimer");
        }
        Assert.True(Running("PPReadTimer"));
    }

    /// <summary>The host's request PROTOCOL_OFFLINE with the given data, read on one tick.</summary>
    void Request(String Data)
    {
        Registry.SetValue(Input, "SProtocolName", "PROTOCOL_OFFLINE");
        Registry.SetValue(Input, "SProtData", Data);
        Tick("PPReadTimer");
    }

    [Fact]
    public void MainKeepsTheConstructorsReportAndDoesNotRunTheClosedForm()
    {
        Host("NoSuchHost");
        Assembly.GetAssembly(typeof(ZalraRex.ZalraRex)).EntryPoint.Invoke(null, null);

        Assert.Equal(new[] { "BRILAVIO_ASPHOST_INIT_FAILURE", "0x0ssphf404" }, File.ReadAllLines(DataFile));
    }

    [Fact]
    public void MissingHostFileIsReportedAndClosesTheForm()
    {
        Host("NoSuchHost");
        Form = new ZalraRex.ZalraRex(Dir);

        Assert.Equal(new[] { "BRILAVIO_ASPHOST_INIT_FAILURE", "0x0ssphf404" }, File.ReadAllLines(DataFile));
        Assert.True(Form.IsDisposed);
    }

    [Fact]
    public void StartedHostIsSeenAndPollingBegins()
    {
        Form = new ZalraRex.ZalraRex(Dir);
        Assert.True(Running("ProcessCheckTimer"));
        Assert.False(Get<System.Diagnostics.Process>("ASPHostP").HasExited);

        Polling();
        Assert.False(Running("ProcessCheckTimer"));
    }

    [Fact]
    public void HostThatNeverAppearsIsReportedOnTick101()
    {
        // ErrorThrower.exe exists but runs under Mono as mono-sgen, so no process carries its name.
        Host("ErrorThrower.exe");
        Form = new ZalraRex.ZalraRex(Dir);

        // Ticks 1 to 100 must stay silent; the report is written only on tick 101.
        Tick("ProcessCheckTimer", 100);
        Assert.False(File.Exists(DataFile));
        Tick("ProcessCheckTimer");
        Assert.Equal(new[] { "BRILAVIO_ASPHOST_INIT_FAILURE", "Timeout expired of starting critical system process: ErrorThrower.exe" }, File.ReadAllLines(DataFile));
        Assert.False(Running("ProcessCheckTimer"));
    }

    [Fact]
    public void OnlyOfflineInitMarksThePanelBusy()
    {
        Polling();
        Request("CANCEL");
        Assert.Equal("FALSE", Registry.GetValue(Panel, "IsCSCPP", null));
        Assert.True(Running("PPReadTimer"));

        Request("INIT");
        Assert.Equal("TRUE", Registry.GetValue(Panel, "IsCSCPP", null));
        Assert.False(Running("PPReadTimer"));
        Assert.True(Running("RegReadTimer"));
    }

    [Fact]
    public void PanelAnswerLeavesCancelLineForTheHost()
    {
        Polling();
        Request("INIT");
        // Setting the flag back to FALSE stands for the panel's answer.
        Registry.SetValue(Panel, "IsCSCPP", "FALSE");
        Tick("RegReadTimer");

        Assert.Equal("PROTOCOL_OFFLINE CANCEL", Registry.GetValue(Output, "SerialWriteToHWLine", null));
        Assert.Equal("", Registry.GetValue(Input, "SProtocolName", null));
        Assert.Equal("", Registry.GetValue(Input, "SProtData", null));
        Assert.False(Running("RegReadTimer"));
        Assert.True(Running("PPReadTimer"));
    }

    [Fact]
    public void BusyPanelIsDroppedOnTickShutdownTimeOutPlusTwo()
    {
        // With 2, ticks 1 to 3 keep the request and tick 4 (2 + 2) drops it.
        Registry.SetValue(Settings, "ShutdownTimeOut", "2");
        Polling();
        // A non-empty line here shows that the drop clears OUTPUT too.
        Registry.SetValue(Output, "SerialWriteToHWLine", "PROTOCOL_OFFLINE DATA");
        Request("INIT");

        Tick("RegReadTimer", 3);
        Assert.Equal("INIT", Registry.GetValue(Input, "SProtData", null));
        Tick("RegReadTimer");
        Assert.Equal("", Registry.GetValue(Input, "SProtocolName", null));
        Assert.Equal("", Registry.GetValue(Input, "SProtData", null));
        Assert.Equal("", Registry.GetValue(Output, "SerialWriteToHWLine", null));
        Assert.False(Running("RegReadTimer"));
        Assert.True(Running("PPReadTimer"));
    }
}
