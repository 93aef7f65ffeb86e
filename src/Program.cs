using System;

namespace NowherePatrol
{
#if WINDOWS || LINUX
    /// <summary>
    /// The main class.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            bool error = false;
            NowherePatrol.Game1.Writelogs = true;
#if !DEBUG
            try
#endif
            {
                using (var game = new Game1())
                    game.Run();
            }
#if !DEBUG
            catch(Exception e)
            {
                System.Diagnostics.Trace.Flush();
                System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(@"Errors.log"));
                System.Diagnostics.Trace.TraceInformation(DateTime.Now.ToString());
                System.Diagnostics.Trace.TraceError(e.Message, e.Data);
                System.Diagnostics.Trace.TraceInformation(e.StackTrace, e.Data);
                System.Diagnostics.Trace.WriteLine("\r");
                System.Diagnostics.Trace.Flush();
                error = true;
            }
            if(error)System.Windows.Forms.MessageBox.Show("Game Crashed!\nError logged to 'Errors.log'");
#endif
        }
    }
#endif
}
