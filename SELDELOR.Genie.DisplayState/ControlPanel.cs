/*
 * Simulates the hardware controller for the kiosk display so it can be driven by hand from a form.
 * The constructor stops the state machine Windows service and builds an SMSShared with a bootstrap
 * callback, and closing the form starts that service again. Showing the form launches or
 * relaunches the display process. When the callback reports the kiosk is bootstrapped, the form
 * fills the resident list, enables its buttons and sends startup messages. Every button then
 * serializes a ButtonMessage or KeyCardMessage to JSON and hands it to _sms as if it had come from
 * the controller.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.ServiceProcess;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using System.Configuration;
using SELDELOR.Genie.Shared.Models;
using SELDELOR.Genie.StateMachineEngine;
using static SELDELOR.Genie.StateMachineEngine.SMSShared;
using SELDELOR.Genie.MessageQueuing;
using JsonSerializer = System.Text.Json.JsonSerializer;
using System.Linq;

namespace SELDELOR.Genie.DisplayState;

public partial class ControlPanel : Form
{
    /// <summary>
    /// The debug or release executable is chosen by the Debug Version checkbox, and only when
    /// StartTheDisplayProcess gets no path from a running instance.
    /// </summary>
    private const string ReleaseVersion = @"C:\Deployments\UI\SELDELOR.Genie.Kiosk\1.0.0.0\Release\SELDELOR.Genie.Kiosk.exe";
    private const string DebugVersion = @"C:\Deployments\UI\SELDELOR.Genie.Kiosk\1.0.0.0\Debug\SELDELOR.Genie.Kiosk.exe";
    /// <summary>
    /// Process name without extension, used both to find the running display's exe path and to kill
    /// every instance of it.
    /// </summary>
    private const string DisplayProcessName = "SELDELOR.Genie.Kiosk";

    /// <summary>
    /// Receives every simulated button and key card message, and raises the bootstrap callback that
    /// enables the form's controls.
    /// </summary>
    private readonly SMSShared _sms;

    /// <summary>
    /// A failure to stop the service is only logged, so construction goes on either way;
    /// ControlPanel_FormClosing starts the service again.
    /// </summary>
    public ControlPanel()
    {
        Logger.Trace("\n\nSimulator ControlPanel ctor. Start.");
        InitializeComponent();

        StopTheStateMachineService();
            
        _sms = new SMSShared(OnKioskBootstrapCompleteEventHandler, Application.ProductName);
        Logger.Trace("\n\nSimulator ControlPanel ctor. End.\n\n");
    }

    private void btnLaunch_Click(object? sender, EventArgs e)
    {
        RestartTheDisplayProcess();
    }


    /// <summary>
    /// Turns a keypad command id into ButtonMessage JSON, with state defaulting to true and isPhone
    /// to false. Only the seven listed ids are accepted; any other id throws ApplicationException.
    /// </summary>
    private static string MakeControllerButtonMessage(int buttonActionId, bool state = true, bool isPhone = false)
    {
        var calledButtonMessage = new ButtonMessage { State = state, IsPhone = isPhone };

        switch (buttonActionId)
        {
            case KeypadCommands.CheckIn:
                calledButtonMessage.ButtonId = ButtonCommands.CheckIn;
                break;
            case KeypadCommands.CheckOut:
                calledButtonMessage.ButtonId = ButtonCommands.CheckOut;
                break;
            case KeypadCommands.PhoneBookButton:
                calledButtonMessage.ButtonId = ButtonCommands.PhoneBook;
                break;
            case KeypadCommands.AlbumButton:
                calledButtonMessage.ButtonId = ButtonCommands.Albums;
                break;
            case KeypadCommands.InfoButton:
                calledButtonMessage.ButtonId = ButtonCommands.Info;
                break;
            // CallPhone is sent as the Kill button id, and StopTheDisplayProcess sends it before
            // killing the display process.
            case KeypadCommands.CallPhone:
                calledButtonMessage.ButtonId = ButtonCommands.Kill;
                break;
            case KeypadCommands.TelephoneHandset:
                calledButtonMessage.ButtonId = ButtonCommands.Phone;
                break;
            default:
                throw new ApplicationException($"Button Action Id {buttonActionId} is undefined");
        }

        return JsonSerializer.Serialize(calledButtonMessage);
    }

    private void btnInfo_Click(object? sender, EventArgs e)
    {
        _sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = MakeControllerButtonMessage(KeypadCommands.InfoButton) });
    }

    /// <summary>
    /// The handset position travels in State with IsPhone true: Handset Up sends State false and
    /// Handset Down sends State true, both under the Phone button id.
    /// </summary>
    private void btnPhoneUp_Click(object? sender, EventArgs e)
    {
        const bool isUp = false;
        _sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = MakeControllerButtonMessage(KeypadCommands.TelephoneHandset, isUp, true) });
    }

    private void btnPhoneDown_Click(object? sender, EventArgs e)
    {
        _sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = MakeControllerButtonMessage(KeypadCommands.TelephoneHandset, true, true) });
    }

    private void btnGo_Click(object? sender, EventArgs e)
    {
        _sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = MakeControllerButtonMessage(KeypadCommands.CheckIn)});
    }

    private void btnPhoneBook_Click(object? sender, EventArgs e)
    {
        _sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = MakeControllerButtonMessage(KeypadCommands.PhoneBookButton) });
    }

    private void btnAlbums_Click(object? sender, EventArgs e)
    {
        _sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = MakeControllerButtonMessage(KeypadCommands.AlbumButton) });
    }

    private void btnNext_Click(object? sender, EventArgs e)
    {
        _sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = MakeControllerButtonMessage(KeypadCommands.CheckOut) });
    }
    /// <summary>
    /// KeyCardId is read by reflection because the list items are anonymous objects built in
    /// InitializeFormsControls. With no selection, type, prop and value are all null and
    /// Convert.ToInt32(null) gives 0, so card 0 is sent; picking the last entry sends 99999.
    /// </summary>
    private void btnResidentKeyIn_Click(object? sender, EventArgs e)
    {
        var type = cboResident.SelectedItem?.GetType();
        var prop = type?.GetProperty("KeyCardId");
        var value = prop?.GetValue(cboResident.SelectedItem, null);
        int keyCardId = Convert.ToInt32(value);

        _sms.KeyCardWatcherReceived(this, new MessageEventArgs { MessageBody = JsonSerializer.Serialize(new KeyCardMessage { Value = keyCardId, State = true, IsManager = false }) });

    }
    /// <summary>
    /// Manager key-in always sends card 0 with IsManager true, and key-out sends card 0 with State
    /// false whichever card was keyed in.
    /// </summary>
    private void btnManagerKeyIn_Click(object? sender, EventArgs e)
    {
        _sms.KeyCardWatcherReceived(this, new MessageEventArgs { MessageBody = JsonSerializer.Serialize(new KeyCardMessage { Value = 0, State = true, IsManager = true }) });
    }

    private void btnKeyOut_Click(object? sender, EventArgs e)
    {
        _sms.KeyCardWatcherReceived(this, new MessageEventArgs { MessageBody = JsonSerializer.Serialize(new KeyCardMessage { Value = 0, State = false, IsManager = false }) });
    }

    /// <summary>
    /// Stops the display, then Application.Exit closes the form, which raises FormClosing and
    /// starts the service again.
    /// </summary>
    private void btnKillDisplay_Click(object? sender, EventArgs e)
    {
        StopTheDisplayProcess();

        Application.Exit();
    }

    private void RestartTheDisplayProcess()
    {
        // Restarts a display that is already running, reusing its exe path; null or empty means
        // none is running, and the debug or release build is started.
        var path = PathToTheRunningDisplayProcess();
        // An empty path also comes back when a display is running but its MainModule is null; in
        // that case the running instance is not stopped and the else branch starts a build from
        // the checkbox.
        if (!string.IsNullOrEmpty(path))
        {
            Logger.Debug("The display program is running. Simulator is restarting it.\n" + $"Executable file:{path}");

            Logger.Debug("Simulator is stopping the display program.");
            StopTheDisplayProcess();

            Logger.Debug("Simulator is starting the display program.");
            // Restarting reuses the running exe path, so the checkbox is ignored here, and
            // exceptions from this start reach the click or Shown handler instead of being logged.
            StartTheDisplayProcess(path);
        }
        else
        {
            try
            {
                StartTheDisplayProcess();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }

    /// <summary>
    /// The Kill message is sent only when _sms has a state engine client, and errors from sending
    /// it are logged. Errors while killing are swallowed, and the status label is cleared in every
    /// case.
    /// </summary>
    private void StopTheDisplayProcess()
    {
        try
        {
            if (_sms.StateEngineClientExists)
            {
                _sms.ButtonPressReceived(this, new MessageEventArgs { MessageBody = MakeControllerButtonMessage(KeypadCommands.CallPhone) });
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }

        // Blocks the UI thread for 500 ms between the Kill message and the forced kill.
        Thread.Sleep(500);

        try
        {
            var processes = Process.GetProcessesByName(DisplayProcessName);
            foreach (var t in processes)
            {
                t.Kill();
            }

        }
        catch (Exception)
        {
            // ignored
        }
        finally
        {
            toolStripStatusStatus.Text = string.Empty;
        }
    }

    /// <summary>
    /// Returns null when no display is running or the lookup throws, an empty string when
    /// MainModule is null, and otherwise the exe path of the first match only.
    /// </summary>
    private static string? PathToTheRunningDisplayProcess()
    {
        Logger.Debug("Checking if the display app is running.");

        try
        {
            var processes = Process.GetProcessesByName(DisplayProcessName);
            if (processes.Length == 0)
            {
                Logger.Debug("Process with name 'SELDELOR.Genie.Kiosk' was not found.");
                return null;
            }

            // Reading another process's MainModule can throw; that lands in the catch below and
            // yields null.
            return processes[0].MainModule?.FileName ?? string.Empty;
        }
        catch (Exception ex)
        {
            Logger.Error("Failed check for running display app. Can not get the exe path.");
            Logger.Error(ex);
        }

        return null;
    }

    /// <summary>
    /// Blocks until the started process is idle waiting for input, so callers continue only once
    /// the display's message loop is running.
    /// </summary>
    private void StartTheDisplayProcess(string? exeFileName = null)
    {
        if (string.IsNullOrEmpty(exeFileName))
        {
            var launchProcess = Process.Start(chkDebugVersion.Checked ? DebugVersion : ReleaseVersion);
            launchProcess?.WaitForInputIdle();
        }
        else
        {
            var launchProcess = Process.Start(exeFileName);
            launchProcess?.WaitForInputIdle();
        }
    }

    /// <summary>
    /// Each call makes a new ServiceController for the service named StateMachineService; callers
    /// dispose it with using.
    /// </summary>
    private static ServiceController GetTheStateMachineService()
    {
        return new ServiceController("StateMachineService");
    }

    private static void StartTheStateMachineService()
    {
        try
        {
            using var controller = GetTheStateMachineService();
            // The service is started only from Stopped; any other status, such as StopPending, is
            // left alone, and Start does not wait for Running.
            if (controller.Status == ServiceControllerStatus.Stopped)
            {
                controller.Start();
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    private static void StopTheStateMachineService()
    {
        Logger.Debug("Simulator is going to stop the State Machine Service (if it is running).");
        try
        {
            using var controller = GetTheStateMachineService();

            // The service is stopped only when Running; Stop issues the request and returns
            // without waiting for the Stopped status.
            if (controller.Status == ServiceControllerStatus.Running)
            {
                Logger.Debug("Stopping the State Machine Service...");
                controller.Stop();
                Logger.Debug("The State Machine Service has been stopped.");
            }
        }
        catch (InvalidOperationException ioex)
        {
            Logger.Error("\n\nAn exception occurred trying to stop a service.\nAre you running the simulator in Admin mode?\n");
            Logger.Error(ioex);
        }
        catch (Exception ex)
        {
            Logger.Error(ex);
        }
    }

    private void ControlPanel_Shown(object? sender, EventArgs e)
    {
        // Showing the form launches the display, or relaunches a running one, once at startup.
        btnLaunch_Click(sender, e);
    }

    /// <summary>
    /// Lets InitializeFormsControls be marshalled to the UI thread through Invoke.
    /// </summary>
    delegate void GetInitFormControlsDelegate();

    /// <summary>
    /// The bootstrap event can be raised on another thread. Invoke runs InitializeFormsControls
    /// synchronously on the UI thread, and the return keeps it from running a second time on the
    /// calling thread.
    /// </summary>
    private void OnKioskBootstrapCompleteEventHandler(object? sender, EventArgs e)
    {
        if (InvokeRequired)
        {
            Invoke(new GetInitFormControlsDelegate(InitializeFormsControls));
            return;
        }
        InitializeFormsControls();
    }

    private void InitializeFormsControls()
    {
        Logger.Trace($"InitializeFormsControls().KioskIsBootstrapped={_sms.KioskIsBootstrapped}");
        // The handler may fire before bootstrap is complete, and then nothing on the form changes.
        if (!_sms.KioskIsBootstrapped)
        {
            return;
        }
        Logger.Trace("InitializeFormsControls(): continue with initialization of form controls...");

        tbMachineName.Text = _sms.StateEngineClient.CurrentDisplayState.Kiosk.MachineName;
        tbKiosk.Text = $"{_sms.StateEngineClient.CurrentDisplayState.Kiosk.Name} ({_sms.StateEngineClient.CurrentDisplayState.Kiosk.Id})";
        toolStripStatusStatus.Text = "Listening for state changes...";
        // A missing ApiBaseUrl key gives null, which leaves the status label blank.
        var apiUrl = ConfigurationManager.AppSettings["ApiBaseUrl"];
        toolStripStatusApiUrl.Text = apiUrl;

        // Residents with KeyCardId 12, 0 and 5 give the entries for 5 and then 12, since 0 is
        // dropped. The collection initializer then adds 99999 after the copied array, so it is
        // always last.
        var items = new ArrayList(_sms.StateEngineClient.CurrentDisplayState.Kiosk.ResidentProfiles
            .Where(r => r.KeyCardId > 0)
            .OrderBy(r => r.KeyCardId)
            .Select(residentProfileState => new { KeyCardId = residentProfileState.KeyCardId, Name = $"{residentProfileState.Name} ({residentProfileState.KeyCardId})" }).ToArray())
        {
            new { KeyCardId = 99999, Name = "Unrecognized Resident (99999)" }
        };
        // These names must match the anonymous type's properties, and they are set before
        // DataSource so the binding uses them.
        cboResident.ValueMember = "KeyCardId";
        cboResident.DisplayMember = "Name";

        cboResident.DataSource = items;
        cboResident.Enabled = true;
        btnResidentKeyIn.Enabled = true;
        btnManagerKeyIn.Enabled = true;
        btnKeyOut.Enabled = true;
        btnGo.Enabled = true;
        btnNext.Enabled = true;
        btnPhoneBook.Enabled = true;
        btnAlbums.Enabled = true;

        //*** CHANGE COLORS ***
        btnGo.BackColor = Color.LawnGreen;
        btnGo.ForeColor = Color.Black;
        btnInfo.BackColor = Color.Yellow;
        pnlTitle.BackColor = Color.LawnGreen;
        tbMachineName.BackColor = Color.LawnGreen;
        tbKiosk.BackColor = Color.LawnGreen;

        btnResidentKeyIn.BackColor = Color.YellowGreen;
        btnManagerKeyIn.BackColor = Color.BlueViolet;
        btnManagerKeyIn.ForeColor = Color.Cyan;
        btnPhoneUp.BackColor = Color.BurlyWood;
        btnPhoneDown.BackColor = Color.BurlyWood;
        btnPhoneBook.BackColor = Color.DodgerBlue;
        btnAlbums.BackColor = Color.MediumVioletRed;
        btnNext.BackColor = Color.Black;
        btnNext.ForeColor = Color.White;

        tbMachineName.Enabled = true;
        tbKiosk.Enabled = true;

        //*** MIMIC SIGNALS FROM CONTROLLER SERVICE  ***
        SimulateControllerServiceStartupEvents();
    }

    private void SimulateControllerServiceStartupEvents()
    {
        Logger.Debug("DISPLAY STATE SIMULATOR: Simulating the controller service initialization message: Handset is DOWN");
        // The handset-down message goes first, as State true with IsPhone true.
        btnPhoneDown_Click(this, new EventArgs());

        var currentKeySlotStatus = _sms.StateEngineClient.CurrentDisplayState.KeySlotStatus;
        // Key-out is sent only when the key slot is Empty; any other status gets no key message at
        // startup.
        if (currentKeySlotStatus == KeySlotStatusType.Empty)
        {
            Logger.Debug($"DISPLAY STATE SIMULATOR: Sending a standard controller service message: Key is OUT... Current key slot status is {currentKeySlotStatus}");
            btnKeyOut_Click(this, new EventArgs());
        }
    }

    /// <summary>
    /// Starts the service the constructor stopped, but only if it is in the Stopped status.
    /// </summary>
    private void ControlPanel_FormClosing(object? sender, FormClosingEventArgs e)
    {
        StartTheStateMachineService();
    }

    /// <summary>
    /// Selection changes need no handling, because btnResidentKeyIn_Click reads the current
    /// selection when it is clicked.
    /// </summary>
    private void cboResident_SelectedIndexChanged(object sender, EventArgs e)
    {

    }
}
