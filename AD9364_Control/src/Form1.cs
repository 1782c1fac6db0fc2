/*
 * Controls a radio front end from a Windows form and plots a live spectrum of the received
 * samples. Connect and Set Parameter both call setparameter, which sends center, bandwidth and
 * gain on a worker thread and then starts a 250 ms timer. Each tick reads a block of samples on
 * another worker thread, turns it into a dB spectrum through CreatePointList, fft and
 * bitreverseReference, and hands the points back to the UI thread to redraw. The flag
 * thread_running lets only one parameter or spectrum worker run at a time, and both kinds of
 * worker are stored in cmd_thread. Save/Play runs a separate file thread while a 500 ms timer
 * shows the growing file size, and Console output from every part goes to the terminal box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.Threading;

using ZedGraph;

namespace AD9364_Control
{
    public partial class Form1 : Form
    {
        // -------------------------------------
        // Variables
        // -------------------------------------
        double center_frequency;
        /// <summary>
        /// Center and bandwidth are in MHz and gain is as entered. setparameter sets them, and
        /// updateGraph and CreatePointList read them.
        /// </summary>
        double bandwidth;
        double gain;

        TextWriter _writer = null;
        /// <summary>
        /// Spectrum timer, created in CreateGraph. Each 250 ms tick calls RefreshFFTDisplay.
        /// </summary>
        System.Timers.Timer ffttimer = null;
        /// <summary>
        /// Size-poll timer, which is replaced on each Save/Play click.
        /// </summary>
        System.Timers.Timer filetimer = null;
        /// <summary>
        /// Holds whichever worker started last, either the parameter thread or a spectrum read.
        /// FormClosing aborts this one.
        /// </summary>
        Thread cmd_thread = null;
        Thread file_thread = null;
        /// <summary>
        /// True while a parameter or spectrum worker runs. setparameter waits on it and
        /// RefreshFFTDisplay skips ticks while it is set, so at most one such worker runs at a
        /// time.
        /// </summary>
        bool thread_running = false;
        /// <summary>
        /// True from a Save/Play click until its thread ends or fails. updateFileInfo stops polling
        /// once it is false.
        /// </summary>
        bool file_running = false;

        // -------------------------------------------
        // ZedGraph parameters
        // -------------------------------------------
        public GraphPane myPane = null;
        /// <summary>
        /// Data list held by the single curve on the pane.
        /// </summary>
        PointPairList chanlist = null;
        /// <summary>
        /// Last crosshair position. It is non-null once a crosshair has been drawn.
        /// </summary>
        private double? CursorPosx = null;
        private double? CursorPosy = null;
        /// <summary>
        /// Crosshair lines and position label currently in GraphObjList, kept so they can be
        /// removed again.
        /// </summary>
        private LineObj CursorLinex = null;
        private LineObj CursorLiney = null;
        private TextObj CursorInfo = null;

        // ---------------------------------------------------------------------
        // Constructor
        // ---------------------------------------------------------------------
        public Form1()
        {
            //-----------------------------------------
            // Init GUI
            //-----------------------------------------
            InitializeComponent();

            // Everything written with Console.WriteLine, including output from worker threads and
            // from fft, lands in the terminal box through TextBoxStreamWriter.
            _writer = new TextBoxStreamWriter(textBox_terminal);
            Console.SetOut(_writer);

            // CreateGraph must run before any handler, because it sets myPane, chanlist and
            // ffttimer, which the click, mouse and timer handlers use directly.
            CreateGraph(zedGraph_FFT);

            button_connect.Text = "Connect";
            radioButton_interface_usb.Checked = true;
            comboBox_useralgorithm.SelectedIndex = 0;
            // Setting index 0 raises SelectedIndexChanged, which is wired in InitializeComponent,
            // so button_file starts out as "Save Data".
            comboBox_ad_direction.SelectedIndex = 0;


            // In each block the bounds are set before Value, because a NumericUpDown rejects a
            // value outside its current Minimum and Maximum. The defaults of 110.70 MHz, 10 MHz
            // and gain 10 lie inside them.
            numericUpDown_ad_center.Maximum = 6000;
            numericUpDown_ad_center.Minimum = 70;
            numericUpDown_ad_center.Value = (decimal)110.70;

            numericUpDown_ad_bandwidth.Maximum = 50;
            numericUpDown_ad_bandwidth.Minimum = (decimal)0.2;
            numericUpDown_ad_bandwidth.Value = (decimal)10.0;

            numericUpDown_ad_gain.Maximum = 70;
            numericUpDown_ad_gain.Minimum = 0;
            numericUpDown_ad_gain.Value = 10;

            // Index 1 selects "512" from the list of sizes 256 to 4096.
            comboBox_fftsize.SelectedIndex = 1;

            //-----------------------------------------
            // Disable GUI
            //-----------------------------------------
            groupBox_AD9364.Enabled = false;
            groupBox_Decoder.Enabled = false;
            groupBox_file.Enabled = false; 

        }


        // ---------------------------------------------------------------------
        // FormClosing
        // ---------------------------------------------------------------------
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            //-----------------------------------------
            // stop timer
            //-----------------------------------------
            ffttimer.Stop();
            //-----------------------------------------
            // wait for thread to ends
            //-----------------------------------------
            if (thread_running)
            {
                // Each running worker is aborted and joined with a two second limit. Join gives up
                // after that time, and closing goes on either way.
                cmd_thread.Abort();
                cmd_thread.Join(2000);
            }

            if (file_running)
            {
                file_thread.Abort();
                file_thread.Join(2000);
            }
        }

        // ---------------------------------------------------------------------
        // button connect
        // ---------------------------------------------------------------------
        private void button_connect_Click(object sender, EventArgs e)
        {
            // The button text holds the connection state, and "Connect" means disconnected. The
            // redraw delegate in RefreshFFTDisplay tests the same text.
            if (button_connect.Text.Equals("Connect"))
            {
                button_connect.Text = "Disconnect";
                // The interface choice is frozen while connected, because setparameter,
                // RefreshFFTDisplay and button_file_Click all rebuild source from these controls
                // on every call.
                radioButton_interface_usb.Enabled = false;
                radioButton_interface_ethernet.Enabled = false;
                textBox_interface_ip.Enabled = false;

                // setparameter starts ffttimer when its thread ends, which begins the periodic
                // spectrum reads.
                setparameter();

                groupBox_AD9364.Enabled = true;
                groupBox_Decoder.Enabled = true;
                groupBox_file.Enabled = true;
            }
            else
            {
                // The timer is stopped first so that no new read starts. The loop then waits until
                // any running worker clears thread_running.
                ffttimer.Stop();
                while (thread_running) { };

                button_connect.Text = "Connect";
                radioButton_interface_usb.Enabled = true;
                radioButton_interface_ethernet.Enabled = true;
                textBox_interface_ip.Enabled = true;

                groupBox_AD9364.Enabled = false;
                groupBox_Decoder.Enabled = false;
                groupBox_file.Enabled = false;

                //-----------------------------------------
                // clear graph
                //-----------------------------------------
                chanlist.Clear();
                // chanlist is the list the curve holds, so clearing it and invalidating blanks the
                // plot.
                zedGraph_FFT.Invalidate();
            }
        }


        // ---------------------------------------------------------------------
        // combobox connector
        // ---------------------------------------------------------------------
        private void comboBox_ad_direction_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only index 0, "RxA", labels the button Save, and the other three connectors label it
            // Play. button_file_Click tests the same index, so the label and the action match.
            if (comboBox_ad_direction.SelectedIndex == 0) 
                button_file.Text = "Save Data";
            else 
                button_file.Text = "Play Data";
        }


        // ---------------------------------------------------------------------
        // button setparamter
        // ---------------------------------------------------------------------
        private void button_parameter_Click(object sender, EventArgs e)
        {
            setparameter();
        }

        // ---------------------------------------------------------------------
        // setparameter
        // ---------------------------------------------------------------------
        private void setparameter()
        {
            //-----------------------------------------
            // wait for thread to ends and stop fft
            //-----------------------------------------
            while (thread_running) { };
            // Claiming the flag makes RefreshFFTDisplay return at once until this thread releases
            // it. The timer stop and the 250 ms pause come after the claim.
            thread_running = true;
            ffttimer.Stop();
            Thread.Sleep(250);

            double reached_frequency = 0;
            double reached_bandwidth = 0;
            double reached_gain = 0;

            // These fields are also read by updateGraph and CreatePointList, so the plot axis and
            // the point positions follow the last values sent, in MHz.
            center_frequency = (double)numericUpDown_ad_center.Value;
            bandwidth = (double)numericUpDown_ad_bandwidth.Value;
            gain = (double)numericUpDown_ad_gain.Value;

            // The combo text, such as "RxA", is passed on as the connector name.
            string connector = comboBox_ad_direction.Text;
            string source = "";
            
            // source is either "usb" or the IP text. RefreshFFTDisplay and button_file_Click build
            // the same choice.
            if (radioButton_interface_usb.Checked) 
                source = "usb";
            else 
                source = textBox_interface_ip.Text;

            cmd_thread = new Thread(() =>
            {
                try
                {
                    // Values go out in Hz, so 110.7 MHz becomes 110,700,000. The three ref locals
                    // are captured by the lambda and receive what setRFParameter reports back.
                    if (brDLL_FMCOMMS4.brFMCOMMS4.setRFParameter(source, connector, 
                        center_frequency * 1E6, bandwidth * 1E6, gain,
                        ref reached_frequency, ref reached_bandwidth, ref reached_gain, true))
                    {
                        {
                            // Reached values are printed in MHz to six decimals, so 110,700,000
                            // prints as 110.7 MHz.
                            Console.WriteLine("-> reached frequency = " + Math.Round(reached_frequency / 1E6, 6) + " MHz");
                            Console.WriteLine("-> reached bandwidth = " + Math.Round(reached_bandwidth / 1E6, 6) + " MHz");
                            Console.WriteLine("-> reached gain = " + reached_gain);

                            //-----------------------------------------
                            // upadte graph size
                            //-----------------------------------------
                            this.BeginInvoke((MethodInvoker)updateGraph);
                        }
                    }
                 
                    //-----------------------------------------
                    // start FFT display again
                    //-----------------------------------------
                    thread_running = false;
                    // Both the success path and a false return reach this point. The flag is
                    // released and spectrum reads resume even when no reached values were printed.
                    ffttimer.Start();
                }
                catch (Exception ex)
                {
                    // On an exception only the message is printed. The flag and the timer are then
                    // restored as on the normal path.
                    Console.WriteLine(ex.Message);
                    //-----------------------------------------
                    // start FFT display again
                    //-----------------------------------------
                    thread_running = false;
                    ffttimer.Start();
                }
            }
            );
            // setparameter returns right after this start, and the reached values show up in the
            // terminal later.
            cmd_thread.Start();
        }

        // ---------------------------------------------------------------------
        // update graph
        // ---------------------------------------------------------------------
        private void updateGraph()
        {
            // The axis spans center ± half the bandwidth, so 110.7 MHz and 10 MHz give 105.7 to
            // 115.7 MHz. CreatePointList uses the same span for its x values.
            myPane.XAxis.Scale.Min = center_frequency - 0.5 * bandwidth;
            myPane.XAxis.Scale.Max = center_frequency + 0.5 * bandwidth;
            // CreateGraph hides the scale and grid until the first parameter set reaches this
            // point.
            myPane.XAxis.Scale.IsVisible = true;
            myPane.XAxis.MajorGrid.IsVisible = true;
            myPane.AxisChange();  // to see the effect of Y-Axis settings
            zedGraph_FFT.Invalidate(); // to refresh the GraphPane
        }


        // ---------------------------------------------------------------------
        // file button
        // ---------------------------------------------------------------------
        private void button_filepath_Click(object sender, EventArgs e)
        {
            // CheckFileExists is false so that a new file name can be entered, which Save needs.
            // textBox_filepath is read-only, so this dialog is the only way to set the path.
            OpenFileDialog OpenSetDialog = new OpenFileDialog();
            OpenSetDialog.CheckFileExists = false;
            DialogResult result = OpenSetDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                textBox_filepath.Text = OpenSetDialog.FileName;
            }
        }

        // ---------------------------------------------------------------------
        // save / play 
        // ---------------------------------------------------------------------
        private void button_file_Click(object sender, EventArgs e)
        {
            label_fileinfo.Text = "";

            bool save;
            if (comboBox_ad_direction.SelectedIndex == 0) save = true;
            else save = false;

            // Duration is in ms, from 1 to 60000 as set by the designer bounds, and is cast to
            // uint for the stream calls.
            uint t = (uint)numericUpDown_filetime.Value;
            // All control values are read here on the UI thread, and the lambda uses only these
            // copies.
            string filepath = textBox_filepath.Text;
            string source = "";
            if (radioButton_interface_usb.Checked) source = "usb";
            else source = textBox_interface_ip.Text;

            // A timer left from an earlier run is stopped before it is replaced.
            if (filetimer != null)
                filetimer.Stop();
            // The new timer polls updateFileInfo every 500 ms and stops itself once file_running
            // is false.
            filetimer = new System.Timers.Timer();
            filetimer.Elapsed += new ElapsedEventHandler(updateFileInfo);
            filetimer.Interval = 500; // 500 ms;
            filetimer.Enabled = true;
            filetimer.Start();

            // file_running is set before the thread starts, so the first size poll cannot stop the
            // timer early.
            file_running = true;
            file_thread = new Thread(() =>
            {
                try
                {
                    Console.WriteLine(DateTime.Now.ToLongTimeString() + " Start File Processing");
                    // Spectrum reads pause during the transfer and restart when it ends normally.
                    // Save calls stream_readData_ms and Play calls stream_writeData_ms, each with
                    // source, t and filepath.
                    ffttimer.Stop();
                    if (save)
                        sysaLia.zaldeRel.stream_readData_ms(source, t, filepath, true);
                    else
                        sysaLia.zaldeRel.stream_writeData_ms(source, t, filepath, true);
                    Console.WriteLine(DateTime.Now.ToLongTimeString() + " Stop File Processing");
                    ffttimer.Start();
                    file_running = false;
                }
                catch (Exception ex)
                {
                    // On an exception only file_running is cleared, which ends the size polling,
                    // and nothing is printed.
                    file_running = false;
                }
            }
            );
            file_thread.Start();

        }


        // ---------------------------------------------------------------------
        // update file info
        // ---------------------------------------------------------------------
        private void updateFileInfo(Object myObject, EventArgs myEventArgs)
        {
            // Elapsed fires on a thread-pool thread, so the call is passed to the UI thread with
            // Invoke before any label is touched.
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate { updateFileInfo(myObject, myEventArgs); });
            }
            else
            {
                try
                {
                    string filepath = textBox_filepath.Text;
                    // FileInfo.Length throws while the file does not exist yet. The empty catch
                    // ignores that, and the label keeps its text.
                    FileInfo info = new FileInfo(filepath);
                    // Size is shown in decimal megabytes rounded to three places, so 1,234,567
                    // bytes shows as 1.235 MByte.
                    double len = info.Length / 1000000.0;
                    len = Math.Round(len, 3);
                    label_fileinfo.Text = "Filesize: " + len + " MByte";
                }
                catch (Exception ex)
                {

                }
                finally
                {
                    // The timer stops only after file_running clears, also when the file cannot be
                    // read. The size shown last is therefore read after the file thread has ended.
                    if (!file_running) filetimer.Stop();
                }
            }
        }

        // ---------------------------------------------------------------------
        // create graph
        // ---------------------------------------------------------------------
        private void CreateGraph(ZedGraphControl zgc)
        {
            // myPane is kept in a field so that updateGraph and the mouse handlers use the same
            // pane.
            myPane = zgc.GraphPane; // get the GraphPane object from the ZedGraphControl

            // Set the GraphPane title
            myPane.Border.Color = Color.Transparent;
            // The pane and the chart take the control background color, so the graph matches the
            // form.
            myPane.Chart.Fill = new Fill(SystemColors.Control);
            myPane.Fill = new Fill(SystemColors.Control);
            myPane.Title.Text = "";

            // Set the titles and axis labels
            myPane.XAxis.Title.Text = "Frequency [MHz]";
            myPane.YAxis.Title.Text = "Amplitude [dB]";
            myPane.XAxis.IsVisible = true;
            myPane.XAxis.MajorGrid.IsVisible = false;
            myPane.YAxis.MajorGrid.IsVisible = true;
            // X labels stay hidden until updateGraph sets a real frequency span.
            myPane.XAxis.Scale.IsVisible = false; // be changed after set parameter

            // Mouse Scroll Zoom
            zgc.IsEnableHPan = true;
            zgc.IsEnableHZoom = true;
            zgc.IsEnableVPan = true;
            zgc.IsEnableVZoom = true;

            // The curve holds this one list object. Later refreshes change its contents instead of
            // replacing it, so the curve never needs to be added again.
            chanlist = new PointPairList();
            myPane.AddCurve("", chanlist, Color.Red, SymbolType.None);

            // Y-min and Y-max of plot
            myPane.YAxis.Scale.Min = -20; 
            // The Y range starts fixed at -20 to 80 dB. Zoom and pan, enabled above, can still
            // change it.
            myPane.YAxis.Scale.Max = 80; 
            
            zgc.AxisChange();  // to see the effect of Y-Axis settings
            zedGraph_FFT.Invalidate(); // to refresh the GraphPane            



            //-----------------------------------------
            // fft timer
            //-----------------------------------------
            ffttimer = new System.Timers.Timer();
            // The timer is created stopped, and the thread from setparameter starts it. Each 250
            // ms tick then calls RefreshFFTDisplay.
            ffttimer.Elapsed += new ElapsedEventHandler(RefreshFFTDisplay);
            ffttimer.Interval = 250; // 250 ms;
            ffttimer.Enabled = false;
        }

        private void ZedGraph_MouseMove(object sender, MouseEventArgs e)
        {
            double x;
            double y;
            // ReverseTransform turns the mouse pixel into axis values, with x in MHz and y in dB.
            myPane.ReverseTransform(e.Location, out x, out y);
            // A point outside the current axis scale is handled like leaving the graph, which
            // removes the cursor.
            if (x < myPane.XAxis.Scale.Min || x > myPane.XAxis.Scale.Max || y < myPane.YAxis.Scale.Min || y > myPane.YAxis.Scale.Max)
            {
                ZedGraph_MouseLeave(new Object(), new EventArgs());
            } 
            else 
            {

            // Old cursor objects are removed before new ones are added, so GraphObjList holds at
            // most one crosshair and one label.
            if (CursorPosx != null && CursorPosy != null)
            {
                myPane.GraphObjList.Remove(CursorLinex);
                myPane.GraphObjList.Remove(CursorLiney);
            }

            if (CursorInfo != null)
                myPane.GraphObjList.Remove(CursorInfo);

            // The horizontal line runs across the whole x scale at y, and the vertical line across
            // the whole y scale at x. Together they form a crosshair through the mouse point.
            CursorLinex = new LineObj(Color.BlueViolet, myPane.XAxis.Scale.Min, y, myPane.XAxis.Scale.Max, y);
            CursorLiney = new LineObj(Color.BlueViolet, x, myPane.YAxis.Scale.Min, x, myPane.YAxis.Scale.Max);
            
            CursorLinex.Line.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            CursorLiney.Line.Style = System.Drawing.Drawing2D.DashStyle.Dot;
            myPane.GraphObjList.Add(CursorLinex);
            myPane.GraphObjList.Add(CursorLiney);
            CursorPosy = y;
            CursorPosx = x;

            // The label reads like "110.7 MHz, 42.5 dB", with both values rounded to three places.
            string text = Math.Round(x, 3) + " MHz, " + Math.Round(y, 3) + " dB";
            // The label is placed by chart fraction, 3% from the left and 8% from the top, so it
            // keeps its spot while zooming or panning.
            CursorInfo = new TextObj(text, 0.03f, 0.08f, CoordType.ChartFraction,
                        AlignH.Left, AlignV.Bottom);
            CursorInfo.FontSpec.StringAlignment = StringAlignment.Near;

            myPane.GraphObjList.Add(CursorInfo);

            // Refresh repaints at once rather than waiting for an invalidate, so the crosshair
            // keeps up with the mouse.
            zedGraph_FFT.Refresh();

            }
        }


        /// <summary>
        /// Event raised when mouse hovers in or out of graph
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZedGraph_MouseLeave(object sender, EventArgs e)
        {
            // ZedGraph_MouseMove also calls this for points outside the scale.
            if (CursorPosx != null && CursorPosy != null)
            {
                myPane.GraphObjList.Remove(CursorLinex);
                myPane.GraphObjList.Remove(CursorLiney);
            }

            if (CursorInfo != null)
            myPane.GraphObjList.Remove(CursorInfo);

            zedGraph_FFT.Refresh();
        }


        /// <summary>
        /// Timer callback that runs on a thread-pool thread. It passes itself to the UI thread and
        /// then starts one read thread if none is running.
        /// </summary>
        private void RefreshFFTDisplay(Object myObject, EventArgs myEventArgs)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate { RefreshFFTDisplay(myObject, myEventArgs); });
            }
            else
            {
                //-----------------------------------------
                // check, if command thread is running
                // dont start a new one, if the previous
                // not has been terminated yet
                //-----------------------------------------
                if (thread_running == true) return;
                // The flag is claimed on the UI thread before the worker starts, so a second tick
                // that arrives before the worker begins still returns early.
                thread_running = true;
                Thread.Sleep(100);

                // Four bytes are requested per sample, matching the layout CreatePointList
                // decodes: 512 gives 2048 bytes and so 512 points. The largest choice, 4096, gives
                // 16384, which fits in a ushort.
                ushort fft_size = (ushort)(Convert.ToUInt16(comboBox_fftsize.Text) * 4);

                string source = "";
                if (radioButton_interface_usb.Checked) 
                    source = "usb";
                else 
                    source = textBox_interface_ip.Text;

                cmd_thread = new Thread(() =>
                    {
                        try
                        {
                            //-----------------------------------------
                            // (1) Read Data from AD9364
                            //-----------------------------------------
                            byte[] samples;
                            // The read runs on the worker thread, so the UI thread is not blocked
                            // while it waits.
                            sysaLia.zaldeRel.stream_readData_array(source, fft_size, out samples, false);

                            //-----------------------------------------
                            // (2) create PointerList 
                            //-----------------------------------------
                            PointPairList list = CreatePointList(samples);
                            // The plotted list is changed on the UI thread, between repaints. A
                            // read that ends after Disconnect draws nothing.
                            this.BeginInvoke((MethodInvoker)delegate
                            {
                                if (!button_connect.Text.Equals("Disconnect")) return;
                                chanlist.Clear();
                                chanlist.Add(list);
                                zedGraph_FFT.Invalidate();
                            });
                        }
                        catch (Exception ex)
                        {
                            // Errors from the read or from CreatePointList are printed here. The
                            // flag is released after the catch in either case.
                            Console.WriteLine(ex.Message);
                        }
                        // The flag is released on the worker right after the redraw is queued, so
                        // the next tick can start a new read before that redraw has run.
                        thread_running = false;
                    }
                    );
                cmd_thread.Start();
            }
        }

        /// <summary>
        /// Turns a raw byte block into display points in five steps: decode, Hann window, FFT,
        /// magnitude in dB, and a reorder mapped onto the frequency span.
        /// </summary>
        private PointPairList CreatePointList(byte[] samples)
        {
            //-----------------------------------------
            // convert to double
            //-----------------------------------------
            ushort sample_count = (ushort)(samples.Length / 4);
            // Each sample takes four bytes, so 2048 bytes give 512 samples. Trailing bytes beyond
            // a multiple of four are ignored.
            double[] inputReal = new double[sample_count];
            double[] inputImag = new double[sample_count];

            for (int i = 0; i < sample_count; i++)
            {
                inputReal[i] = (short)((samples[4 * i] << 8) | samples[4 * i + 1]);
                inputImag[i] = (short)((samples[4 * i + 2] << 8) | samples[4 * i + 3]);
            }

            //------------------------------------------------
            // windowing
            //------------------------------------------------
            double[] window = new double[sample_count];
            // Hann window, which is zero at both ends and rises to about one at the center. It
            // divides by Length - 1, so it needs at least two samples.
            for (int n = 0; n < window.Length; n++)
                window[n] = 0.5 * (1 - Math.Cos(2 * Math.PI * n / (window.Length - 1)));

            for (int i = 0; i < sample_count; i++)
                inputReal[i] = inputReal[i] * window[i];
            for (int i = 0; i < sample_count; i++)
                inputImag[i] = inputImag[i] * window[i];


            //------------------------------------------------
            // new fft
            //------------------------------------------------
            double[] fft_result = fft(inputReal, inputImag, true);

            // fft returns 2n values, with real parts in even slots and imaginary parts in odd
            // ones, so bin i comes from slots 2i and 2i+1. It returns null if the count is not a
            // power of two.
            double[] ft = new double[sample_count];
            for (int i = 0; i < fft_result.Length; i+=2)
                ft[i/2] = Math.Sqrt(Math.Pow(fft_result[i], 2.0) + Math.Pow(fft_result[i+1], 2.0));

            // 20·log10 gives the amplitude in dB, and a magnitude of zero gives negative infinity.
            // Because fft scales by 1/sqrt(n), levels for n = 512 sit about 27 dB below those of
            // an unscaled FFT.
            for (int i = 0; i < ft.Length; i++)
                ft[i] = 20 * Math.Log10(ft[i]); /* dB */

            //-----------------------------------------
            // create point list 
            //-----------------------------------------
            PointPairList list = new PointPairList();
            double[] values = new double[sample_count];

            // This reorders the bins for display. The first half takes bins n/2-1 down to 0, and
            // the second half takes bins n-1 down to n/2. For n = 8: values[0..3] = ft[3,2,1,0] and
            // values[4..7] = ft[7,6,5,4].
            for (int i = 0; i < sample_count / 2; i++)
                values[i] = ft[sample_count / 2 - 1 - i];
            for (int i = sample_count / 2; i < sample_count; i++)
                values[i] = ft[sample_count - 1 - (i - (sample_count / 2))];

            for (int i = 0; i < sample_count; i++)
            {
                // Points are spread evenly from center − bandwidth/2 to center + bandwidth/2. With
                // 110.7, 10 and 512 points they run from 105.7 to 115.7 MHz in steps of 10/511 ≈
                // 0.0196 MHz.
                double xval = center_frequency - bandwidth/2.0 + bandwidth/(sample_count-1) * i;
                list.Add(xval, values[i]);
            }
            return list;
        }


        /// <summary>
        /// Iterative radix-2 FFT on copies of the inputs: butterfly stages first, then a
        /// bit-reversal reorder, then scaling by 1/sqrt(n). DIRECT true picks the negative twiddle
        /// sign, which is the forward transform.
        /// </summary>
        private double[] fft(double[]inputReal, double[] inputImag, bool DIRECT)
        {
            // - n is the dimension of the problem
            // - nu is its logarithm in base 2
            int n = inputReal.Length;

            // If n is a power of 2, then ld is an integer (_without_ decimals)
            double ld = Math.Log(n) / Math.Log(2.0);

            // here I check if n is a power of 2. If exist decimals in ld, I quit from the function returning null.
            if (((int) ld) - ld != 0) 
            {
                // For 512, ld is 9.0 and passes the check. For 500 it is about 8.97, so the method
                // prints a message and returns null.
                Console.Out.WriteLine("The number of elements is not a power of 2.");
                return null;
            }


            // declaration and initialization of the variables
            // ld should be an integer, actually, so I don't lose nothing here
            int nu = (int) ld;
            // n2 is the butterfly distance and is halved after each stage. nu1 is the shift that
            // turns k into the twiddle index for the current stage.
            int n2 = n / 2;
            int nu1 = nu - 1;
            double[] xReal = new double[n];
            double[] xImag = new double[n];
            double tReal, tImag, p, arg, cos, sin;
            double phase;
            phase = DIRECT ? (-2*Math.PI) : (2*Math.PI);

            // here I check if I'm going to do the direct transform or the inverse transform.
            // 
            for (int i = 0; i < n; i++)
            {
                // The inputs are copied, so the caller's arrays are not changed in place.
                xReal[i] = inputReal[i];
                xImag[i] = inputImag[i];
            }

            // first phase - calculation
            int k = 0;
            // Each of the nu stages pairs k with k + n2 in blocks of 2·n2. For n = 8 the first
            // stage pairs (0,4) to (3,7), the second (0,2),(1,3),(4,6),(5,7), and the third
            // adjacent entries.
            for (int l = 1; l <= nu; l++)
            {      
                while (k < n)
                   {
                        for (int i = 1; i <= n2; i++)
                        {
                                // The twiddle angle is phase·p/n, where p is the bit-reversed top
                                // bits of k. t is x[k+n2] rotated by −arg, and the pair becomes
                                // x[k]+t and x[k]−t.
                                p = bitreverseReference(k >> nu1, nu);
                                // direct FFT or inverse FFT
                                arg = phase * p / n;
                                cos = Math.Cos(arg);
                                sin = Math.Sin(arg);
                                tReal = xReal[k + n2] * cos + xImag[k + n2] * sin;
                                tImag = xImag[k + n2] * cos - xReal[k + n2] * sin;
                                xReal[k + n2] = xReal[k] - tReal;
                                xImag[k+ n2] = xImag[k] - tImag;
                                xReal[k] += tReal;
                                xImag[k] += tImag;
                                ++ k;    
                        }
                        // Skips the second half of the block, whose entries were already updated
                        // as partners.
                        k += n2;
                    }
                    // The next stage starts again at 0, with half the distance and one less shift.
                    k = 0;
                    --nu1;
                    n2 = n2 / 2;
                    
            }

            // second phase - recombination
            k = 0;
            int r;
            while (k < n)
            {
                // After the stages the outputs sit in bit-reversed order. Swapping each k with its
                // reversal r, and only when r > k, restores natural order without swapping a pair
                // twice.
                r = bitreverseReference(k, nu);
                if (r > k)
                {
                    tReal = xReal[k];
                    tImag = xImag[k];
                    xReal[k] = xReal[r];
                    xImag[k] = xImag[r];
                    xReal[r] = tReal;
                    xImag[r] = tImag;
                }
                k++;
            }

            // here I have to mix xReal and xImag to have an array
            // (vettore in italian) which has real in even position
            // and imaginary in odd position
            double[] vett = new double[xReal.Length * 2];
            // The 1/sqrt(n) factor applies in both directions. For n = 512 it is about 0.0442.
            double normalizing_factor = 1/Math.Sqrt(n);
            for (int i = 0; i < vett.Length; i+=2)
            {
                int i1 = i / 2;
                vett[i] = xReal[i1] * normalizing_factor;
                vett[i + 1] = xImag[i1] * normalizing_factor;
            }
            return vett;
        }

        /// <summary>
        /// Reverses the lowest nu bits of j by moving them one at a time from j1 into k. With nu =
        /// 3, 1 (001) gives 4 (100) and 6 (110) gives 3 (011).
        /// </summary>
        private int bitreverseReference(int j, int nu)
        {
            int j2;
            int j1 = j;
            int k = 0;
            for (int i = 1; i <= nu; i++)
            {
              j2 = j1 / 2;
              // j1 − 2·j2 is the lowest bit of j1, which is appended to k.
              k = 2 * k + j1 - 2 * j2;
              j1 = j2;
            }
            return k;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            byte[] samples;
            // A single 512-byte read from the "usb" source, run on the UI thread and outside the
            // thread_running handshake. Only the return value is reported, with one message for
            // true and another for false.
            if (sysaLia.zaldeRel.stream_readData_array("usb", 512, out samples, true))
                Console.WriteLine("ok");
            else
                Console.WriteLine("fehler");
        }
    }
}
