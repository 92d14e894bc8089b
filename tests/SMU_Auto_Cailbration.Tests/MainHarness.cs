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
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={app} pty,raw,echo=0,link={bench}") { UseShellExecute = false });
            for (int i = 0; i < 50 && !(File.Exists(app) && File.Exists(bench)); i++) Thread.Sleep(100);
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
            ui = new Thread(() =>
            {
                Form = new Main();
                FollowThisThread();
                var answerer = new System.Windows.Forms.Timer { Interval = 50 };
                answerer.Tick += (s, e) => AnswerMessageBoxes();
                answerer.Start();
                Form.Load += (s, e) => Form.BeginInvoke(new Action(ready.Set));
                Application.Run(Form);
                answerer.Dispose();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ready.Wait(30000), "the window did not open");
        }

        private void AnswerMessageBoxes()
        {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                var buttons = All(box).OfType<Button>().ToList();
                var button = buttons.FirstOrDefault(b => b.DialogResult == Answer) ?? buttons.FirstOrDefault();
                lock (Messages) Messages.Add(box.Controls.Count > 0 ? GetText(box) : box.Text);
                if (button != null) button.PerformClick(); else box.Close();
            }
        }

        private static string GetText(Form box) =>
            (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box) ?? box.Text;

        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>Runs on the UI thread and returns what it gives.</summary>
        public T Ui<T>(Func<T> f) => (T)Form.Invoke(f);

        public void Ui(Action a) => Form.Invoke(a);

        /// <summary>A control of the window by its name.</summary>
        public T Control<T>(string name) where T : Control => Ui(() => (T)All(Form).First(c => c.Name == name));

        /// <summary>A private field of Main.</summary>
        public T Field<T>(string name) =>
            Ui(() => (T)typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));

        /// <summary>Calls a private method of Main on the UI thread.</summary>
        public object Call(string name, params object[] args) =>
            Ui(() => typeof(Main).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).Invoke(Form, args));

        /// <summary>Clicks a control as the mouse does (buttons that take no focus ignore PerformClick).</summary>
        public void Click(string name) => Ui(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(All(Form).First(c => c.Name == name), new object[] { EventArgs.Empty }));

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
            WaitFor(() => Field<Dictionary<Panel, bool>>("_panelConnected").Values.All(v => v) && Field<bool>("isSensorConnected"),
                30, "all devices connected");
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

        // Mono's WindowsFormsSynchronizationContext posts every await continuation to one control made on the first UI
        // thread of the process, so once that window's thread has ended nothing resumes: each window's thread takes it over.
        private static void FollowThisThread()
        {
            var post = new Control();
            post.CreateControl();
            typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, post);
        }
    }
}
