/*
 * Tests that drive the form through its named controls as a user would, assert on control states,
 * and wait on the form's own timers by pumping its message loop. SetUp gives each test a new shown
 * form, and TearDown closes it unless the test already left it disposed. One test runs the built
 * executable as a separate process under mono. The last test drives Sleeper directly on a
 * background thread.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace VeltaDex.SleepDisplay.Tests
{
    /// <summary>
    /// Tests the jobs of SleepDisplay through its own MainForm, Sleeper and executable.
    /// </summary>
    [TestFixture]
    public class SleepDisplayTests
    {
        private MainForm _Form;

        [SetUp]
        public void ShowForm()
        {
            _Form = new MainForm();
            _Form.Show();
        }

        [TearDown]
        public void CloseForm()
        {
            // Tests such as GoSleepsDisplayAndClosesForm end with the form disposed, so Close runs
            // only on a form that is still open.
            if(!_Form.IsDisposed)
                _Form.Close();
        }

        /// <summary>
        /// Finds one of the form's controls by its name.
        /// </summary>
        private T Find<T>(string name) where T : Control
        {
            // The true argument searches nested controls too. A missing name makes the [0] index
            // throw, and a control of another type makes the cast throw.
            return (T)_Form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Runs the form's message loop until the condition holds or the time in milliseconds runs out.
        /// </summary>
        private static bool PumpUntil(Func<bool> condition, int time)
        {
            DateTime end = DateTime.Now.AddMilliseconds(time);
            // DoEvents lets the form's timers and clicks run on this thread, and the 20 ms sleep
            // keeps the loop from spinning.
            while(!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // The condition is checked once more, so one that turns true right at the deadline
            // still counts.
            return condition();
        }

        /// <summary>
        /// Sets the time and unit as a user would and presses Go.
        /// </summary>
        private void Go(int time, string period)
        {
            Find<NumericUpDown>("_Time").Value = time;
            Find<ComboBox>("_TimePeriod").SelectedItem = period;
            Find<Button>("_GoButton").PerformClick();
        }

        [Test]
        public void WindowShowsDefaultsAndVersion()
        {
            Assert.AreEqual(5, Find<NumericUpDown>("_Time").Value);
            Assert.AreEqual("Seconds", Find<ComboBox>("_TimePeriod").Text);
            Assert.AreEqual("v1.0.0.0", Find<Label>("_Version").Text);
            IconPanel icon = Find<IconPanel>("iconPanel1");
            // With no icon, OnPaint skips DrawIcon, and this draw passes only if painting doesn't
            // throw.
            icon.Icon = null;
            icon.DrawToBitmap(new System.Drawing.Bitmap(32, 32), icon.ClientRectangle);
        }

        [Test]
        public void GoSleepsDisplayAndClosesForm()
        {
            Go(1, "Seconds");
            Assert.IsTrue(Find<Panel>("_SleepProgressPanel").Visible);
            Assert.IsFalse(Find<Panel>("_SleepTimePanel").Visible);
            Assert.IsTrue(PumpUntil(delegate { return _Form.IsDisposed; }, 5000));
        }

        [Test]
        public void CancelBringsInputBackWithoutSleep()
        {
            Go(1, "Seconds");
            // The condition is always false, so this pumps the full 300 ms, which is long enough
            // for the countdown to start but not to finish.
            PumpUntil(delegate { return false; }, 300);
            Find<Button>("_CancelSleep").PerformClick();
            Assert.IsTrue(Find<Panel>("_SleepTimePanel").Visible);
            Assert.IsFalse(Find<Panel>("_SleepProgressPanel").Visible);
            // False is expected: the form is still open after 1500 ms, which is longer than the 1
            // second countdown.
            Assert.IsFalse(PumpUntil(delegate { return _Form.IsDisposed; }, 1500));
        }

        [Test]
        public void ClosingDuringCountdownStopsSleeper()
        {
            Go(1, "Seconds");
            PumpUntil(delegate { return false; }, 300);
            // Reflection reads the private field, so this breaks if the field is renamed.
            Sleeper sleeper = (Sleeper)typeof(MainForm).GetField("_Sleeper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Form);
            _Form.Close();
            Assert.AreEqual(Sleeper.SleeperState.Stopped, sleeper.State);
            Assert.Less(sleeper.TimeSlept, sleeper.TimeToSleep);
        }

        [Test]
        public void TimeOptionSleepsDisplayAndExits()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(MainForm).Assembly.Location + "\" -Time 1");
            info.UseShellExecute = false;
            info.RedirectStandardError = true;
            Process process = Process.Start(info);
            // Standard error is read to its end before WaitForExit, so a full pipe can't block the
            // child process.
            string error = process.StandardError.ReadToEnd();
            Assert.IsTrue(process.WaitForExit(10000));
            Assert.AreEqual(0, process.ExitCode);
            StringAssert.Contains("msg=0x112, wParam=0xf170, lParam=2", error);
        }

        /// <summary>
        /// For Hours and 1, about 3599.6 seconds remain after 400 ms, and the label shows a whole
        /// hour, so partial seconds round up.
        /// </summary>
        [TestCase("Minutes", 2, "2 min, 0 sec")]
        [TestCase("Hours", 1, "1 hr, 0 sec")]
        public void PeriodMultipliesTimeAndTimeLeftRoundsUp(string period, int time, string timeLeft)
        {
            Go(time, period);
            PumpUntil(delegate { return false; }, 400);
            Assert.AreEqual(timeLeft, Find<Label>("_TimeLeft").Text);
            // Cancelling keeps the countdown from running on after the test.
            Find<Button>("_CancelSleep").PerformClick();
        }

        [Test]
        public void StopReturnsWithoutSleepAndSecondStartThrows()
        {
            Sleeper sleeper = new Sleeper(10000, IntPtr.Zero);
            bool slept = false;
            sleeper.DisplaySlept += delegate { slept = true; };
            Thread thread = new Thread(sleeper.Start);
            thread.Start();
            // Waiting for Started makes sure the second Start meets a sleeper that is already
            // running.
            while(sleeper.State != Sleeper.SleeperState.Started)
                Thread.Sleep(10);
            // Assert.Throws requires the exact type Exception, not a subclass.
            Assert.Throws<Exception>(sleeper.Start);
            sleeper.Stop();
            // The join shows that Stop lets the blocked Start return within a second.
            Assert.IsTrue(thread.Join(1000));
            Assert.IsFalse(slept);
            Assert.AreEqual(Sleeper.SleeperState.Stopped, sleeper.State);
        }
    }
}
