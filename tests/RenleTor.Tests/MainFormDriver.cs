/*
 * Starts an ImageExportServer on a free port with frames every 100 ms, then runs MainForm under
 * Application.Run on a separate STA thread and blocks until its Shown event, at most 20 seconds.
 * Reads and changes of controls go to that thread through Invoke. ClickLater uses BeginInvoke, so
 * a modal dialog opened by the click does not block the caller, which then finds that dialog with
 * AnswerDialog. WaitFor polls every 50 ms for up to 20 seconds and throws TimeoutException when
 * time runs out. Dispose stops the server, posts Close to the UI thread and waits up to 10 seconds
 * for it to end.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SensorStandIn;

namespace RenleTor.Tests
{
    /// <summary>
    /// Runs RenleTor's MainForm on its own UI thread, as Program.Main does, against the sensor
    /// stand-in, and works its controls the way a user would.
    /// </summary>
    public sealed class MainFormDriver : IDisposable
    {
        public readonly ImageExportServer Sensor = new ImageExportServer(0);
        public MainForm Form;
        private readonly Thread _UIThread;

        public MainFormDriver()
        {
            Sensor.FrameIntervalMilliseconds = 100;
            Sensor.Start();
            // Set once the form is shown, so Form is assigned and has a window handle before any
            // Invoke on it.
            ManualResetEvent shown = new ManualResetEvent(false);
            _UIThread = new Thread(() =>
            {
                Form = new MainForm();
                Form.Shown += (s, e) => shown.Set();
                Application.Run(Form);
            });
            // Windows Forms needs a single-threaded apartment, and the apartment can only be set
            // before Start.
            _UIThread.SetApartmentState(ApartmentState.STA);
            _UIThread.Start();
            Assert(shown.WaitOne(20000), "MainForm did not show");
        }

        public T Control<T>(string name) where T : Control
        {
            // Controls[name] searches only the form's direct children and yields null for an
            // unknown name, which the cast passes through.
            return (T)OnUI(() => Form.Controls[name]);
        }

        public TResult OnUI<TResult>(Func<TResult> func)
        {
            // Invoke blocks until the delegate has run on the UI thread and returns its result as
            // object, hence the cast.
            return (TResult)Form.Invoke(func);
        }

        public void OnUI(Action action)
        {
            Form.Invoke(action);
        }

        /// <summary>Clicks a control, or ticks a check box, without waiting for a modal dialog it may open.</summary>
        public void ClickLater(string name)
        {
            Form.BeginInvoke(new Action(() =>
            {
                Control control = Form.Controls[name];
                // A check box is toggled through Checked, a button clicked with PerformClick, and
                // any other control gets its protected OnClick called by reflection.
                if (control is CheckBox)
                    ((CheckBox)control).Checked = !((CheckBox)control).Checked;
                else if (control is Button)
                    ((Button)control).PerformClick();
                else
                    typeof(Control).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(EventArgs) }, null)
                        .Invoke(control, new object[] { EventArgs.Empty });
            }));
        }

        /// <summary>Waits for a modal form other than MainForm and gives it to the action on the UI thread.</summary>
        public void AnswerDialog(Action<Form> answer)
        {
            Form dialog = null;
            // The dialog is the last visible open form other than MainForm, looked up on the UI
            // thread and polled until one appears.
            WaitFor(() => (dialog = OnUI(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f != Form && f.Visible))) != null, "no dialog opened");
            dialog.Invoke(new Action(() => answer(dialog)));
        }

        /// <summary>Connects to the stand-in, or to the given port.</summary>
        public void Connect(bool waitForConnected = true, int port = 0)
        {
            ClickLater("ConnectButton");
            AnswerDialog(dialog =>
            {
                dialog.Controls["IPAddressTextBox"].Text = "127.0.0.1";
                ((NumericUpDown)dialog.Controls["PortNumberUpDown"]).Value = port == 0 ? Sensor.Port : port;
                ((Button)dialog.Controls["OKButton"]).PerformClick();
            });
            // Tests that expect the connection to fail pass false and wait on the status
            // themselves.
            if (waitForConnected)
                WaitFor(() => Text("StatusLabel") == "Connected", "not connected");
        }

        public string Text(string name)
        {
            return OnUI(() => Form.Controls[name].Text);
        }

        public int FrameNumber()
        {
            // Throws FormatException if the label text is not a whole number.
            return int.Parse(Text("FrameNumberLabel"));
        }

        public static void WaitFor(Func<bool> condition, string failure)
        {
            // The condition runs on the calling thread; at 50 ms per sleep, about 400 polls fit in
            // the 20 seconds.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert(DateTime.Now < end, failure);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Named Assert but throws TimeoutException, so each failure here surfaces as a timeout
        /// carrying the given message.
        /// </summary>
        private static void Assert(bool condition, string failure)
        {
            if (!condition)
                throw new TimeoutException(failure);
        }

        public void Dispose()
        {
            Sensor.Stop();
            // Close is posted only while the UI thread still runs; Join waits at most 10 seconds,
            // so a hung UI thread cannot stall Dispose for longer.
            if (Form != null && _UIThread.IsAlive)
                Form.BeginInvoke(new Action(Form.Close));
            _UIThread.Join(10000);
        }
    }
}
