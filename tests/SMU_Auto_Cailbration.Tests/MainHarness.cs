using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    /// <summary>
    /// The program as a user runs it: the stand-in bench on loopback, settings pointing at it, and one Main window on a
    /// UI thread of its own. Message boxes are answered with <see cref="Answer"/> and their texts kept.
    /// </summary>
    public sealed class MainHarness : IDisposable
    {
        public readonly Bench.Wiring Wiring = new Bench.Wiring();
        public readonly Bench.Board Board = new Bench.Board(0);
        public readonly Bench.Motiv Motiv;
        public readonly Bench.Meters Meters;
        public readonly AppSettings Settings = ConfigManager.Instance.Settings;
        public readonly List<string> Messages = new List<string>();
        public DialogResult Answer = DialogResult.Yes;
        public Main Form;
        public Bench.Sensor Sensor;

        private readonly string dir = Path.Combine(Path.GetTempPath(), "smu-" + Guid.NewGuid().ToString("N"));
        private readonly Process socat;
        private readonly Thread ui;

        public MainHarness()
        {
            Motiv = new Bench.Motiv(Wiring, 0);
            Meters = new Bench.Meters(Wiring, 0, 22, 23, 24);
            Board.Start();
            Motiv.Start();
            Meters.Start();
            Environment.SetEnvironmentVariable("VISA_STANDIN", "127.0.0.1:" + Meters.Port);

            Directory.CreateDirectory(dir);
            string app = Path.Combine(dir, "A"), bench = Path.Combine(dir, "B");
            socat = PtyPair(app, bench);
            Sensor = new Bench.Sensor(Wiring, bench);
            Sensor.Start();

            Settings.TcpIp = Settings.SwitchIp = "127.0.0.1";
            Settings.Port = Motiv.Port.ToString();
            Settings.SwitchPort = Board.Port.ToString();
            Settings.GpibAddress_Voltage = "22";
            Settings.GpibAddress_Current = "23";
            Settings.GpibAddress_Aux = "24";
            Settings.Device = "keysight 3458A";
            Settings.DeviceCurrnet = "keithley 6517B";
            Settings.SelectDeviceCurrentIndex = 1;
            Settings.DeviceAux = "keithley 2450";
            Settings.SensorPortName = app;

            var ready = new ManualResetEventSlim();
            Exception failed = null;
            ui = new Thread(() =>
            {
                try
                {
                    OwnSyncContext();
                    Form = new Main();
                    var answerer = new System.Windows.Forms.Timer { Interval = 50 };
                    answerer.Tick += (s, e) => AnswerMessageBoxes();
                    answerer.Start();
                    Form.Load += (s, e) => Form.BeginInvoke(new Action(ready.Set));
                    Application.Run(Form);
                    answerer.Dispose();
                }
                catch (Exception ex)
                {
                    failed = ex;
                    ready.Set();
                }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ready.Wait(30000), "the window did not open");
            Assert.Null(failed);
        }

        /// <summary>A socat pseudo-terminal pair linked at a and b, once both links stand.</summary>
        public static Process PtyPair(string a, string b)
        {
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}") { UseShellExecute = false });
            for (int i = 0; i < 50 && !(File.Exists(a) && File.Exists(b)); i++) Thread.Sleep(100);
            return socat;
        }

        private void AnswerMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                var buttons = Descendants(box).OfType<Button>().ToList();
                var button = buttons.FirstOrDefault(b => b.DialogResult == Answer) ?? buttons.FirstOrDefault();
                lock (Messages) Messages.Add(box.Controls.Count > 0 ? GetText(box) : box.Text);
                if (button != null) button.PerformClick(); else box.Close();
            }
        }

        private static string GetText(Form box) =>
            (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) ?? box.Text;

        /// <summary>Every control under c.</summary>
        public static IEnumerable<Control> Descendants(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Descendants(x)));

        /// <summary>Runs on the UI thread and returns what it gives.</summary>
        public T Ui<T>(Func<T> f) => (T)Form.Invoke(f);

        public void Ui(Action a) => Form.Invoke(a);

        /// <summary>A control of the window by its name.</summary>
        public T Control<T>(string name) where T : Control => Ui(() => (T)Descendants(Form).First(c => c.Name == name));

        /// <summary>A private field of Main.</summary>
        public T Field<T>(string name) =>
            Ui(() => (T)typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));

        /// <summary>Calls a private method of Main on the UI thread.</summary>
        public object Call(string name, params object[] args) =>
            Ui(() => typeof(Main).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(Form, args));

        /// <summary>Clicks a control as the mouse does (buttons that take no focus ignore PerformClick).</summary>
        public void Click(string name) => Ui(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(Descendants(Form).First(c => c.Name == name), new object[] { EventArgs.Empty }));

        /// <summary>Adds group / category / range to the tree as a user does in Edit mode (comboBox1/2/3, then Add).</summary>
        public void AddToTree(string group, string category, string range)
        {
            Ui(() =>
            {
                Control<CheckBox>("EditCheckBox").Checked = true;
                Control<ComboBox>("comboBox1").SelectedItem = group;
                Control<ComboBox>("comboBox2").SelectedItem = category;
                Control<ComboBox>("comboBox3").SelectedItem = range;
            });
            Click("TreeViewAdd");
        }

        /// <summary>Waits until the condition, read on the UI thread, holds.</summary>
        public void WaitFor(Func<bool> condition, int seconds = 60, string what = null)
        {
            var sw = Stopwatch.StartNew();
            while (!Ui(condition))
            {
                Assert.True(sw.Elapsed.TotalSeconds < seconds, "timed out waiting for " + (what ?? "the window"));
                Thread.Sleep(100);
            }
        }

        /// <summary>Connects every device with the Connection button and waits for all five panels.</summary>
        public void ConnectAll()
        {
            Click("ConnectionButton");
            Func<string> down = () => string.Join(", ", Field<Dictionary<Panel, bool>>("_panelConnected").Where(p => !p.Value).Select(p => p.Key.Name)
                .Concat(Field<bool>("isSensorConnected") ? new string[0] : new[] { "sensor" }));
            var sw = Stopwatch.StartNew();
            while (Ui(down) != "")
            {
                Assert.True(sw.Elapsed.TotalSeconds < 30, "not connected: " + Ui(down));
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            if (ui.IsAlive)
            {
                Ui(() => { Form.Close(); if (!Form.IsDisposed) Form.Dispose(); });
                ui.Join(10000);
            }
            Sensor.Dispose();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
            Board.Dispose();
            Motiv.Dispose();
            Meters.Dispose();
        }

        /// <summary>Waits for an open window (a modal dialog, say) with this caption.</summary>
        public Form OpenDialog(string text)
        {
            Form found = null;
            WaitFor(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == text)) != null, 10, text);
            return found;
        }

        // Mono keeps one WindowsFormsSynchronizationContext control per process, made on the first window thread; a
        // later window thread's awaits would resume on that ended thread, i.e. never. Give this thread its own.
        private static void OwnSyncContext()
        {
            var control = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static);
            if (control == null) return;
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(WindowsFormsSynchronizationContext).TypeHandle);
            var c = new Control();
            c.CreateControl();
            control.SetValue(null, c);
        }
    }
}
