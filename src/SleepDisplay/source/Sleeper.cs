using System;
using System.Runtime.InteropServices;

namespace VeltaDex.SleepDisplay
{
    /// <summary>
    /// A class that will turn off the display after a user-specified amount of time.
    /// </summary>
    public class Sleeper
    {
        /// <summary>The window message that the Sleeper class must send to Windows to request a change of the display state.
        /// Equal to 274.</summary>
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>The subcommand required to communicate with the display to shut it off.
        /// Equal to 61808.</summary>
        private const int SC_MONITORPOWER = 0xF170;
        /// <summary>The reason we are changing the state of the display. 2 indicates that
        /// we are requesting the display to change to sleep.</summary>
        private const int SC_MONITORPOWER_SHUTOFF = 2;

        private readonly IntPtr _Handle;
        /// <summary>
        /// In milliseconds and fixed for the life of the instance, so TimeToSleep reads it without
        /// locking.
        /// </summary>
        private readonly int _TimeToSleep;

        public enum SleeperState
        {
            Started,
            Stopped
        }

        private SleeperState _State;
        private bool _StopRequest;

        private int _SleptTime;

        /// <summary>
        /// This allows us to activate DefWindowProc, external part of Windows messaging.
        /// </summary>
        [DllImport("user32",EntryPoint="DefWindowProc")] 
        public static extern int DefWindowProcA(int hwnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Gets whether this sleeper has been started or stopped.
        /// </summary>
        public SleeperState State { get { return _State; } }

        /// <summary>
        /// Initialises a new instance of the Sleeper class.
        /// </summary>
        /// <param name="timeToSleep">The time in milliseconds to wait.</param>
        public Sleeper(int timeToSleep, IntPtr handle)
        {
            _Handle = handle;
            _TimeToSleep = timeToSleep;
            _SleptTime = 0;
            _State = SleeperState.Stopped;
            _StopRequest = false;
        }

        /// <summary>
        /// Invoke this method to start the Sleeper. It will continue running until
        /// the specified time has passed and then it will turn off the display.
        /// </summary>
        public void Start()
        {
            // A second Start while running throws. Once Stopped, the same instance can start again
            // from zero.
            lock(this)
            {
                if(_State == SleeperState.Started)
                   throw new Exception("The Sleeper has already been started.");
                _State = SleeperState.Started;
                _SleptTime = 0;
            }
            // Only the thread running Start writes _SleptTime, so it can be read here without the
            // lock.
            while(_SleptTime < _TimeToSleep)
            {
                // Counts in 100 ms steps, so a stop takes effect within about one step and the
                // wait rounds up to whole steps: 5000 ms is 50 steps, 150 ms is 2.
                System.Threading.Thread.Sleep(100);
                lock(this)
                {
                    _SleptTime += 100;
                    // A stop returns before the display message is sent and without raising
                    // DisplaySlept.
                    if(_StopRequest)
                    {
                        // Cleared so that the next Start is not stopped at its first step.
                        _StopRequest = false;
                        _State = SleeperState.Stopped;
                        return;
                    }   
                }
            }

            //Turn off the display
            DefWindowProcA((int)_Handle, WM_SYSCOMMAND,SC_MONITORPOWER, SC_MONITORPOWER_SHUTOFF);

            // Raised on the thread that ran Start, not the UI thread, so handlers must not touch
            // controls directly.
            if(DisplaySlept != null)
                DisplaySlept(this, EventArgs.Empty);
            
            lock(this)
            {
                _State = SleeperState.Stopped;
            }
        }

        /// <summary>
        /// Calling this method asks the Sleeper to stop.
        /// </summary>
        public void Stop()
        {
            lock(this)
            {
                _StopRequest = true;
            }
        }

        /// <summary>
        /// The time in milliseconds that is remaining until the display gets slept.
        /// </summary>
        public int TimeRemaining
        {
            get
            {
                int remaining;
                // Read under the lock so the value matches a completed loop step. Example: 5000 to
                // sleep with 1200 slept leaves 3800.
                lock(this)
                {
                    remaining = _TimeToSleep - _SleptTime;
                }
                return remaining;
            }
        }

        /// <summary>
        /// The time in milliseconds that this Sleeper has spent sleeping.
        /// </summary>
        public int TimeSlept
        {
            get
            {
                int sleptTime;
                lock(this)
                {
                    sleptTime = _SleptTime;
                }
                return sleptTime;
            }
        }

        /// <summary>
        /// The total amount of time in milliseconds that this Sleeper will sleep for.
        /// </summary>
        public int TimeToSleep
        {
            get
            {
                return _TimeToSleep;
            }
        }
        
        /// <summary>
        /// Raised when this Sleeper has slept the display.
        /// </summary>
        public event EventHandler DisplaySlept;
    
    }
}
