using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Text;

namespace VeltaDex.SleepDisplay
{
    /// <summary>
    /// The main form that the SleepDisplay application uses. 
    /// </summary>
    public class MainForm : Form
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Runs Sleeper.Start, which blocks for the whole wait, so the UI thread stays free to
        /// repaint and handle Cancel.
        /// </summary>
        Thread _SleeperThread;

        private NumericUpDown _Time;
        private ComboBox _TimePeriod;
        private Label _Version;
        private Panel _SleepTimePanel;
        private Panel _SleepProgressPanel;

        private Label _TimeLeft;

        private Sleeper _Sleeper;
        /// <summary>
        /// Written on the sleeper thread and read on the UI thread; every access goes through
        /// lock(this).
        /// </summary>
        private bool _DisplaySlept;
        private readonly System.Windows.Forms.Timer _DisplayUpdateTimer;
        private Label label2;
        private ProgressBar _Progress;

        private Button _CancelSleep;
        private Button _GoButton;

        /// <summary>
        /// Releases resources used by this form.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is used to initialize the designer. 
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			System.Windows.Forms.Label label1;
			System.Windows.Forms.Label label3;
			System.Windows.Forms.GroupBox groupBox1;
			IconPanel iconPanel1;
            this._Time = new System.Windows.Forms.NumericUpDown();
            this._TimePeriod = new System.Windows.Forms.ComboBox();
            this._Version = new System.Windows.Forms.Label();
            this._SleepTimePanel = new System.Windows.Forms.Panel();
            this._GoButton = new System.Windows.Forms.Button();
            this._SleepProgressPanel = new System.Windows.Forms.Panel();
            this._CancelSleep = new System.Windows.Forms.Button();
            this._TimeLeft = new System.Windows.Forms.Label();
            this._Progress = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			label3 = new System.Windows.Forms.Label();
			groupBox1 = new System.Windows.Forms.GroupBox();
			iconPanel1 = new IconPanel();
            ((System.ComponentModel.ISupportInitialize)(this._Time)).BeginInit();
            this._SleepTimePanel.SuspendLayout();
            this._SleepProgressPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label1.Location = new System.Drawing.Point(9, 10);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(84, 13);
            label1.TabIndex = 2;
            label1.Text = "Sleep Display";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(9, 3);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(121, 13);
            label3.TabIndex = 4;
            label3.Text = "Send display to sleep in:";
            // 
            // groupBox1
            // 
            groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            groupBox1.Location = new System.Drawing.Point(12, 30);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(155, 2);
            groupBox1.TabIndex = 5;
            groupBox1.TabStop = false;
            groupBox1.Text = "groupBox1";
            // 
            // _Time
            // 
            this._Time.Location = new System.Drawing.Point(12, 19);
            this._Time.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
            this._Time.Name = "_Time";
            this._Time.Size = new System.Drawing.Size(56, 20);
            this._Time.TabIndex = 0;
            this._Time.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // _TimePeriod
            // 
            this._TimePeriod.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._TimePeriod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._TimePeriod.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._TimePeriod.FormattingEnabled = true;
            this._TimePeriod.Items.AddRange(new object[] {
            "Seconds",
            "Minutes",
            "Hours"});
            this._TimePeriod.Location = new System.Drawing.Point(74, 18);
            this._TimePeriod.Name = "_TimePeriod";
            this._TimePeriod.Size = new System.Drawing.Size(121, 21);
            this._TimePeriod.TabIndex = 1;
            // 
            // _Version
            // 
            this._Version.AutoSize = true;
            this._Version.Location = new System.Drawing.Point(9, 50);
            this._Version.Name = "_Version";
            this._Version.Size = new System.Drawing.Size(30, 13);
            this._Version.TabIndex = 3;
            this._Version.Text = "vX.Y";
            // 
            // _SleepTimePanel
            // 
            this._SleepTimePanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._SleepTimePanel.Controls.Add(this._GoButton);
            this._SleepTimePanel.Controls.Add(this._TimePeriod);
            this._SleepTimePanel.Controls.Add(this._Time);
            this._SleepTimePanel.Controls.Add(this._Version);
            this._SleepTimePanel.Controls.Add(label3);
            this._SleepTimePanel.Location = new System.Drawing.Point(0, 38);
            this._SleepTimePanel.Name = "_SleepTimePanel";
            this._SleepTimePanel.Size = new System.Drawing.Size(207, 76);
            this._SleepTimePanel.TabIndex = 7;
            // 
            // _GoButton
            // 
            this._GoButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._GoButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._GoButton.Location = new System.Drawing.Point(121, 45);
            this._GoButton.Name = "_GoButton";
            this._GoButton.Size = new System.Drawing.Size(75, 23);
            this._GoButton.TabIndex = 2;
            this._GoButton.Text = "Go";
            this._GoButton.UseVisualStyleBackColor = true;
            this._GoButton.Click += new System.EventHandler(this.OnGoClicked);
            // 
            // _SleepProgressPanel
            // 
            this._SleepProgressPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._SleepProgressPanel.Controls.Add(this._CancelSleep);
            this._SleepProgressPanel.Controls.Add(this._TimeLeft);
            this._SleepProgressPanel.Controls.Add(this._Progress);
            this._SleepProgressPanel.Controls.Add(this.label2);
            this._SleepProgressPanel.Location = new System.Drawing.Point(0, 38);
            this._SleepProgressPanel.Name = "_SleepProgressPanel";
            this._SleepProgressPanel.Size = new System.Drawing.Size(207, 76);
            this._SleepProgressPanel.TabIndex = 8;
            this._SleepProgressPanel.Visible = false;
            // 
            // _CancelSleep
            // 
            this._CancelSleep.Location = new System.Drawing.Point(144, 45);
            this._CancelSleep.Name = "_CancelSleep";
            this._CancelSleep.Size = new System.Drawing.Size(52, 23);
            this._CancelSleep.TabIndex = 3;
            this._CancelSleep.Text = "Cancel";
            this._CancelSleep.UseVisualStyleBackColor = true;
            this._CancelSleep.Click += new System.EventHandler(this.OnCancelClicked);
            // 
            // _TimeLeft
            // 
            this._TimeLeft.AutoSize = true;
            this._TimeLeft.Location = new System.Drawing.Point(9, 50);
            this._TimeLeft.Name = "_TimeLeft";
            this._TimeLeft.Size = new System.Drawing.Size(106, 13);
            this._TimeLeft.TabIndex = 2;
            this._TimeLeft.Text = "12 hr, 59 min, 54 sec";
            // 
            // _Progress
            // 
            this._Progress.Location = new System.Drawing.Point(12, 19);
            this._Progress.Name = "_Progress";
            this._Progress.Size = new System.Drawing.Size(183, 23);
            this._Progress.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 3);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(97, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Display sleeping in:";
            // 
            // iconPanel1
            // 
            iconPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            iconPanel1.Icon = ((System.Drawing.Icon)(resources.GetObject("iconPanel1.Icon")));
            iconPanel1.Location = new System.Drawing.Point(173, 1);
            iconPanel1.Name = "iconPanel1";
            iconPanel1.Size = new System.Drawing.Size(32, 32);
            iconPanel1.TabIndex = 6;
            iconPanel1.TabStop = false;
            // 
            // MainForm
            // 
            this.AcceptButton = this._GoButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(207, 114);
            this.Controls.Add(iconPanel1);
            this.Controls.Add(groupBox1);
            this.Controls.Add(label1);
            this.Controls.Add(this._SleepTimePanel);
            this.Controls.Add(this._SleepProgressPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Sleep Display";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            ((System.ComponentModel.ISupportInitialize)(this._Time)).EndInit();
            this._SleepTimePanel.ResumeLayout(false);
            this._SleepTimePanel.PerformLayout();
            this._SleepProgressPanel.ResumeLayout(false);
            this._SleepProgressPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Initialises a new instance of the <see cref="MainForm"/> class.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            //Initialise the timer that will update the display
            _DisplayUpdateTimer = new System.Windows.Forms.Timer();
            _DisplayUpdateTimer.Tick += new EventHandler(this.UpdateDisplay);
            // 100 ms matches the step the sleeper counts in, so each tick can see a new value.
            _DisplayUpdateTimer.Interval = 100;
            //Tells us if the display has been slept during the last timer interval.
            _DisplaySlept = false;
            _Version.Text = "v" + Application.ProductVersion;
            // The default period is Seconds. The list is a DropDownList, so its Text is always one
            // of the three items.
            _TimePeriod.SelectedItem = _TimePeriod.Items[0];
        }
        
        /// <summary>
        /// Invoked when the user presses the Go button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGoClicked(object sender, EventArgs e)
        {
            //Set the display to the beginning
            _Progress.Value = 0;
            _TimeLeft.Text = "";
            //Hide the user-input controls
            _SleepTimePanel.Visible = false;
            //Display progress panel
            _SleepProgressPanel.Visible = true;
            _CancelSleep.Focus();
            //Start the display update timer
            _DisplayUpdateTimer.Start();
            //Start the sleeper
            int duration = GetSleepDuration();
            // The timer started above ticks only after this handler returns, so _Sleeper is
            // assigned before UpdateDisplay reads it.
            _Sleeper = new Sleeper(duration, this.Handle);
            // Subscribe before the thread starts so that a short wait cannot raise DisplaySlept
            // with nobody listening.
            _Sleeper.DisplaySlept += new EventHandler(this.OnDisplaySleptEvent);
            _SleeperThread = new Thread(new ThreadStart(_Sleeper.Start));
			_SleeperThread.Start();
        }

        /// <summary>
        /// Runs on the sleeper thread, so it only sets a flag. The next timer tick on the UI thread
        /// acts on it and closes the form.
        /// </summary>
        private void OnDisplaySleptEvent(object sender, EventArgs e)
        {
            //Quick lock to protect the bool
            lock(this)
            {
                _DisplaySlept = true;
            }
        }
        
        /// <summary>
        /// Gets the duration specified by the user of how long to wait
        /// before turning off the display.
        /// </summary>
        /// <returns>
        /// The duration in milliseconds the user has specified they
        /// would like to wait before turning the display off.
        /// </returns>
        private int GetSleepDuration()
        {
            // The result is in milliseconds, and any period other than Minutes or Hours counts as
            // seconds. Example: 5 Minutes gives 5 * 1000 * 60 = 300000.
            int time = Convert.ToInt32(_Time.Text) * 1000;
            if(_TimePeriod.Text == "Minutes")
                time *= 60;
            else if(_TimePeriod.Text == "Hours")
                time *= 3600;
            return time;
        }

        /// <summary>
        /// Invoked every timer internal to update the time display as well
        /// as to check to see if the sleeper has slept the display so it
        /// can close the window.
        /// </summary>
        private void UpdateDisplay(object sender, EventArgs e)
        {
            int hours;
            int mins;
            int secs;
            GetHoursMinsSecs(_Sleeper.TimeRemaining, out hours, out mins, out secs);
            // Maximum is set first, since ProgressBar rejects a Value above its Maximum.
            _Progress.Maximum = _Sleeper.TimeToSleep;
            _Progress.Value = _Sleeper.TimeSlept;
            StringBuilder timeLeft = new StringBuilder();
            //We'll only display hours if we will be waiting for more than an hour to save space.
            if(hours > 0)
                timeLeft.Append(hours + " hr, ");
            //We'll only display minutes if we will be waiting for more than 1 minute to save space.
            if(mins > 0)
                timeLeft.Append(mins + " min, ");
            // Seconds are always appended, so the trailing ", " removed below is always present.
            // Example: 3725000 ms reads "1 hr, 2 min, 5 sec".
            timeLeft.Append(secs + " sec, ");
            //Chop off the last comma and space from the string.
            timeLeft.Remove(timeLeft.Length -2, 2);
            _TimeLeft.Text = timeLeft.ToString();
            
            // Shared with OnDisplaySleptEvent. The flag is cleared so that one sleep closes the
            // form only once.
            lock(this)
            {
                if(_DisplaySlept)
                {
                    //We've slept the display now and thus
                    //can close the window
                    _DisplayUpdateTimer.Stop();
                    _DisplaySlept = false;
					Close();
                    //So the look isn't left in a bad state.
					_SleepTimePanel.Visible = true;
					_SleepProgressPanel.Visible = false;
                }
            }
        }
        
        /// <summary>
        /// Converts a time in milliseconds to hours, minutes and seconds.
        /// </summary>
        /// <param name="time">The time in milliseconds to convert.</param>
        /// <param name="hours">The number of hours that were part of the time.</param>
        /// <param name="mins">The number of minutes that were part of the time.</param>
        /// <param name="secs">The number of seconds that were part of the time,
        /// rounded to the nearest second.</param>
        private void GetHoursMinsSecs(int time, out int hours, out int mins, out int secs)
        {
            //Work out how many hours the milliseconds contain
            hours = time / 3600000;
            //Work out how many minutes the milliseconds contain
            mins = (time - (hours * 3600000)) / 60000;
            //Work out how many seconds the milliseconds contain
            secs = (time - (hours * 3600000) - (mins * 60000))/ 1000;
            //Round the seconds by working out how many milliseconds are left
            int remain = time - (hours * 3600000) - (mins * 60000) - (secs * 1000);
            // Any leftover milliseconds round the seconds up, not to the nearest second. Example:
            // 61500 ms gives 0 h, 1 min, 1 s with 500 left over, so 2 s.
            if(remain > 0)
            {
                //There are a few extra milliseconds so 
                //adjust the seconds
                secs += 1;
                // Each wrap can carry into the next unit. Example: 3599500 ms gives 0 h, 59 min,
                // 59 s plus 500, which becomes 1 h, 0 min, 0 s.
                if(secs == 60)
                {
                    //Seconds has wrapped so adjust minutes
                    secs = 0;
                    mins += 1;
                }
                if(mins == 60)
                {
                    //Minutes has wrapped so adjust hours
                    mins = 0;
                    hours += 1;
                }
            }
        }

        /// <summary>
        /// Invoked when the user clicks the cancel button during
        /// the waiting period.
        /// </summary>
        private void OnCancelClicked(object sender, EventArgs e)
        {
            //Stop updating the display
            _DisplayUpdateTimer.Stop();
            //Tell the sleeper to stop sleeping
            _Sleeper.Stop();
            //Wait for it to stop
            _SleeperThread.Join();
            //Restore the display
            _SleepTimePanel.Visible = true;
            _SleepProgressPanel.Visible = false;
            _Time.Focus();
        }

        /// <summary>
        /// Invoked when the user clicks the X in the window, Alt F4s, or otherwise closes the
        /// form intentionally.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // The progress panel shows from Go until the sleep ends or is cancelled. The sleeper
            // thread is a foreground thread, so if it were not stopped here the process would keep
            // running and still turn off the display after the window closed.
            if (_SleepProgressPanel.Visible)
            {
                OnCancelClicked(this, EventArgs.Empty);
            }
        }
    }
}
