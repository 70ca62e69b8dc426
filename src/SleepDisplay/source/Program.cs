using System.Windows.Forms;

namespace VeltaDex.SleepDisplay
{
    /// <summary>
    /// Holds the entry point for the SleepDisplay program.
    /// </summary>
	internal static class Program
	{
        /// <summary>
        /// The entry point for the SleepDisplay program. Optionally accepts the
        /// following two parameters in this order:
        /// {"-Time", "n"} where 'n' is the number of seconds to wait before turning off
        /// the display and then closing the SleepDisplay application.
        /// </summary>
        /// <param name="args">
        /// Optionally accepts a command line argument in the format: {"-Time", "n"}
        /// where 'n' is the number of seconds to wait before turning off
        /// the display and then closing the SleepDisplay application.
        /// </param>
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			MainForm f = new MainForm();
			int time;
			// "-Time" is compared case-insensitively and n is in seconds, so "-time 30" waits
			// 30000 ms. Any other arguments open the form instead.
			if(args.Length == 2 && string.Compare(args[0], "-Time", true) == 0 && int.TryParse(args[1], out time))
			{
                //Turn off the display if requested.
				Sleeper s = new Sleeper(time * 1000, f.Handle);
                // Runs on the main thread and blocks until the display is turned off. The form is
                // never shown; only its handle is used.
                s.Start();
			}
			else
			{
                //Act as normal UI application
				f.ShowDialog();
			}
		}
	}
}
