/*
 * Builds Form1 on a background STA thread that runs its own message loop, and touches controls
 * only there through Ui, since Windows Forms controls belong to the thread that created them.
 * Private members are reached by reflection, so a renamed field fails here only at run time. Each
 * test gets a new shown form with USB off, and Dispose closes it and restores Console.Out.
 * Conditions are polled with WaitFor rather than fixed sleeps.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AD9364_Control;
using Xunit;
using ZedGraph;
using static Tests.TestBoard;

namespace Tests
{
    /// <summary>What the window does: Form1 made as Main makes it, driven through its controls.</summary>
    public class WindowTests : IDisposable
    {
        /// <summary>
        /// Created once for the class; its handle lives on the UI thread, where every Invoke runs.
        /// </summary>
        static readonly Control ui = StartUiThread();
        readonly TextWriter console = Console.Out;
        readonly Form1 form;

        /// <summary>
        /// The control is created inside the thread so its handle belongs there; ready is set
        /// before the blocking Application.Run, and a creation error is rethrown on the caller so
        /// the class fails to initialise.
        /// </summary>
        static Control StartUiThread()
        {
            Control marshal = null;
            Exception failure = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                try
                {
                    marshal = new Control();
                    marshal.CreateControl();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                ready.Set();
                if (failure == null)
                    Application.Run();
            }) { IsBackground = true };
            // Must be set before Start; the file dialog opened in a test also needs STA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            if (failure != null)
                throw failure;
            return marshal;
        }

        /// <summary>
        /// Invoke waits for the delegate on the UI thread and rethrows its exceptions, so
        /// assertions inside Ui still fail the test.
        /// </summary>
        static T Ui<T>(Func<T> f) { return (T)ui.Invoke(f); }
        static void Ui(Action a) { ui.Invoke(a); }

        public WindowTests()
        {
            Assert.NotNull(Board);
            Usb(false);
            form = Ui(() => { Form1 f = new Form1(); f.Show(); return f; });
        }

        public void Dispose()
        {
            // Form1 routes console output to its terminal, as the terminal test shows, so the
            // saved writer is restored after closing.
            Ui(() => form.Close());
            Console.SetOut(console);
        }

        T Get<T>(string name)
        {
            // Finds the field on Form1, public or not; a wrong name gives a null FieldInfo and a
            // NullReferenceException.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        void Click(string button) { Ui(() => Get<Button>(button).PerformClick()); }
        string Terminal { get { return Ui(() => form.textBox_terminal.Text); } }
        /// <summary>
        /// Copied on the UI thread, so callers count and sort a snapshot the form cannot change.
        /// </summary>
        PointPairList Points { get { return Ui(() => new PointPairList(Get<PointPairList>("chanlist"))); } }

        static void WaitFor(Func<bool> condition)
        {
            // Up to 400 checks 25 ms apart, about 10 s, then a final check that fails the test if
            // the condition never held.
            for (int i = 0; i < 400 && !condition(); i++)
                Thread.Sleep(25);
            Assert.True(condition());
        }

        void Connect(bool usb)
        {
            Ui(() =>
            {
                Get<RadioButton>(usb ? "radioButton_interface_usb" : "radioButton_interface_ethernet").Checked = true;
                Get<TextBox>("textBox_interface_ip").Text = Ip;
            });
            Click("button_connect");
        }

        double PeakAt()
        {
            PointPairList points = Points;
            // X of the highest-Y point, the strongest frequency; NaN when nothing is plotted, so
            // every distance test against it is false.
            return points.Count == 0 ? double.NaN : points.OrderByDescending(p => p.Y).First().X;
        }

        [Fact]
        public void Connect_starts_the_spectrum_and_Disconnect_clears_it()
        {
            Connect(false);
            Assert.Equal("Disconnect", Ui(() => Get<Button>("button_connect").Text));
            Assert.False(Ui(() => Get<RadioButton>("radioButton_interface_usb").Enabled));
            Assert.True(Ui(() => Get<GroupBox>("groupBox_AD9364").Enabled && Get<GroupBox>("groupBox_file").Enabled && Get<GroupBox>("groupBox_Decoder").Enabled));
            WaitFor(() => Terminal.Contains("-> reached frequency = 110.7 MHz") && Points.Count == 512);

            Click("button_connect");
            Assert.Empty(Points);
            Assert.False(Ui(() => Get<GroupBox>("groupBox_AD9364").Enabled));
            Assert.True(Ui(() => Get<TextBox>("textBox_interface_ip").Enabled));
        }

        [Fact]
        public void Set_Parameter_moves_the_axis_and_the_peak()
        {
            Connect(false);
            // The peak must first settle near 111.95 MHz, so the later move starts from a known
            // place.
            WaitFor(() => Math.Abs(PeakAt() - 111.95) < 0.03);
            Ui(() =>
            {
                Get<NumericUpDown>("numericUpDown_ad_center").Value = 2400;
                Get<NumericUpDown>("numericUpDown_ad_bandwidth").Value = 20;
                Get<NumericUpDown>("numericUpDown_ad_gain").Value = 30;
            });
            Click("button_parameter");
            WaitFor(() => Terminal.Contains("-> reached frequency = 2400 MHz") && Terminal.Contains("-> reached bandwidth = 20 MHz") && Terminal.Contains("-> reached gain = 30"));
            // Center 2400 and bandwidth 20 give an axis from 2390 to 2410, half the bandwidth on
            // each side.
            WaitFor(() => Ui(() => form.myPane.XAxis.Scale.Min == 2390 && form.myPane.XAxis.Scale.Max == 2410));
            WaitFor(() => Math.Abs(PeakAt() - 2402.5) < 0.05);
        }

        [Fact]
        public void Spectrum_over_USB_follows_the_FFT_size()
        {
            Usb(true);
            Connect(true);
            WaitFor(() => Points.Count == 512 && Math.Abs(PeakAt() - 111.95) < 0.03);

            // a read that ends while the UI thread is busy changes the plot only after it
            MethodInfo refresh = typeof(Form1).GetMethod("RefreshFFTDisplay", BindingFlags.NonPublic | BindingFlags.Instance);
            // Waits up to 300 x 10 ms while thread_running is true; run on the UI thread, it keeps
            // that thread busy so a finished read cannot redraw meanwhile.
            Action idle = () => { for (int i = 0; i < 300 && Get<bool>("thread_running"); i++) Thread.Sleep(10); };
            PointPair shown = Ui(() =>
            {
                idle();
                PointPair first = Get<PointPairList>("chanlist")[0];
                // Calls the refresh handler directly while the UI thread is held; the list must
                // still start with the same point object.
                refresh.Invoke(form, new object[] { null, EventArgs.Empty });
                idle();
                Assert.Same(first, Get<PointPairList>("chanlist")[0]);
                return first;
            });
            WaitFor(() => Ui(() => Get<PointPairList>("chanlist")[0]) != shown);

            // Index 4 selects 4096 points, and the peak must then lie within 0.01 MHz.
            Ui(() => Get<ComboBox>("comboBox_fftsize").SelectedIndex = 4);
            WaitFor(() => Points.Count == 4096 && Math.Abs(PeakAt() - 111.95) < 0.01);
        }

        [Fact]
        public void Connector_relabels_the_file_button()
        {
            Ui(() => Get<ComboBox>("comboBox_ad_direction").SelectedIndex = 3);
            Assert.Equal("Play Data", Ui(() => Get<Button>("button_file").Text));
            Ui(() => Get<ComboBox>("comboBox_ad_direction").SelectedIndex = 0);
            Assert.Equal("Save Data", Ui(() => Get<Button>("button_file").Text));
        }

        [Fact]
        public void Dots_button_picks_the_file_path()
        {
            string file = Path.Combine(Path.GetTempPath(), "picked.bin");
            Form dialog = null;
            Connect(false);
            // Invoke would not return until the modal dialog closed; BeginInvoke returns at once,
            // and the dialog's own message loop still serves the Ui calls that follow.
            ui.BeginInvoke((MethodInvoker)(() => Get<Button>("button_filepath").PerformClick()));
            WaitFor(() => (dialog = Ui(() => Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == "Open"))) != null);
            Ui(() =>
            {
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            });
            WaitFor(() => Ui(() => Get<TextBox>("textBox_filepath").Text) == file);
        }

        [Fact]
        public void Save_records_the_stream_and_Play_sends_the_file()
        {
            string file = Path.GetTempFileName();
            Connect(false);
            Ui(() =>
            {
                Get<TextBox>("textBox_filepath").Text = file;
                Get<NumericUpDown>("numericUpDown_filetime").Value = 300;
            });
            Click("button_file");
            // file_running is read off the UI thread; the wait ends when both it and filetimer are
            // off.
            WaitFor(() => !Get<bool>("file_running") && !Get<System.Timers.Timer>("filetimer").Enabled);
            long length = new FileInfo(file).Length;
            Assert.True(length > 0);
            // Size in megabytes to three places: 1234567 bytes gives Filesize: 1.235 MByte.
            Assert.Equal("Filesize: " + Math.Round(length / 1000000.0, 3) + " MByte", Ui(() => Get<System.Windows.Forms.Label>("label_fileinfo").Text));

            // Index 2 with a 60000 ms time plays the recorded file, and WaitReceived must count
            // exactly its length.
            Ui(() => Get<ComboBox>("comboBox_ad_direction").SelectedIndex = 2);
            Ui(() => Get<NumericUpDown>("numericUpDown_filetime").Value = 60000);
            Click("button_file");
            Assert.Equal(length, WaitReceived(length));
        }

        [Fact]
        public void Cursor_shows_frequency_and_level_until_the_mouse_leaves()
        {
            ZedGraphControl graph = Get<ZedGraphControl>("zedGraph_FFT");
            MethodInfo move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo leave = typeof(Control).GetMethod("OnMouseLeave", BindingFlags.NonPublic | BindingFlags.Instance);
            // checked within one call on the UI thread, before the X server's own pointer events
            string[] shown = Ui(() =>
            {
                System.Drawing.RectangleF chart = form.myPane.Chart.Rect;
                // The protected handlers are called by reflection with a point at the chart's
                // center, and the overlay is read before the leave handler clears it.
                move.Invoke(graph, new object[] { new MouseEventArgs(MouseButtons.None, 0, (int)(chart.X + chart.Width / 2), (int)(chart.Y + chart.Height / 2), 0) });
                string[] objects = form.myPane.GraphObjList.Select(o => o is TextObj ? ((TextObj)o).Text : o.GetType().Name).ToArray();
                leave.Invoke(graph, new object[] { EventArgs.Empty });
                return objects;
            });
            // Expected: two LineObj items and, last, text such as 110.7 MHz, -40.2 dB.
            Assert.Equal(3, shown.Length);
            Assert.Equal(2, shown.Count(o => o == "LineObj"));
            Assert.Matches(@"^-?[\d.]+ MHz, -?[\d.]+ dB$", shown[2]);
            Assert.Empty(Ui(() => form.myPane.GraphObjList));
        }

        [Fact]
        public void Button1_reads_one_USB_packet()
        {
            Usb(true);
            Click("button1");
            // The terminal's last line reports the one-packet read: ok with a board present,
            // another word without one.
            Assert.EndsWith("ok" + Environment.NewLine, Terminal);
            Usb(false);
            Click("button1");
            Assert.EndsWith("fehler" + Environment.NewLine, Terminal);
        }

        [Fact]
        public void Terminal_shows_console_output_from_any_thread()
        {
            // Written from a thread other than the UI thread, yet it must reach the terminal.
            Thread worker = new Thread(() => Console.WriteLine("from a worker"));
            worker.Start();
            worker.Join();
            WaitFor(() => Terminal.Contains("from a worker" + Environment.NewLine));
        }

        [Fact]
        public void Closing_stops_the_timer_and_the_workers()
        {
            Connect(false);
            WaitFor(() => Points.Count == 512);
            Ui(() => form.Close());
            // Closing must disable ffttimer at once and end cmd_thread within 3 seconds.
            Assert.False(Get<System.Timers.Timer>("ffttimer").Enabled);
            Assert.True(Get<Thread>("cmd_thread").Join(3000));
        }

        [Fact]
        public void Point_list_puts_a_tone_in_its_bin_across_the_band()
        {
            MethodInfo create = typeof(Form1).GetMethod("CreatePointList", BindingFlags.NonPublic | BindingFlags.Instance);
            typeof(Form1).GetField("center_frequency", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, 1000.0);
            typeof(Form1).GetField("bandwidth", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, 8.0);
            foreach (int bin in new[] { 32, -64 })
            {
                byte[] samples = new byte[256 * 4];
                for (int n = 0; n < 256; n++)
                {
                    // Bin k turns k times around the circle over 256 samples at amplitude 1000, so
                    // its energy falls in one bin.
                    short i = (short)(1000 * Math.Cos(2 * Math.PI * bin * n / 256)), q = (short)(1000 * Math.Sin(2 * Math.PI * bin * n / 256));
                    samples[4 * n] = (byte)(i >> 8); samples[4 * n + 1] = (byte)i;
                    samples[4 * n + 2] = (byte)(q >> 8); samples[4 * n + 3] = (byte)q;
                }
                PointPairList points = (PointPairList)create.Invoke(form, new object[] { samples });
                Assert.Equal(256, points.Count);
                // The 256 points span 1000 - 8/2 = 996 to 1004; bin 32 must peak near 1000 +
                // 8*32/256 = 1001 and bin -64 near 998, to one decimal.
                Assert.Equal(996.0, points[0].X, 9);
                Assert.Equal(1004.0, points[255].X, 9);
                Assert.Equal(1000.0 + 8.0 * bin / 256, points.OrderByDescending(p => p.Y).First().X, 1);
            }
        }
    }
}
