using System;
using System.ServiceProcess;
using System.Timers;
using ValreVio.Utils;

namespace ValreVio.Service
{
    /// <summary>
    /// The Windows service: every Intervalo seconds it runs UpLoadService.UploadFiles.
    /// </summary>
    public class UpLoadWindowsService : ServiceBase
    {
        private readonly Timer timer = new Timer { AutoReset = false };

        private volatile bool running;

        public UpLoadWindowsService()
        {
            ServiceName = "ValreVio";
            timer.Elapsed += Tick;
        }

        protected override void OnStart(string[] args)
        {
            running = true;
            Schedule();
        }

        protected override void OnStop()
        {
            running = false;
            timer.Stop();
        }

        // Intervalo is read before each wait, like every other setting. The next wait starts when
        // a run ends, so runs never overlap.
        private void Schedule()
        {
            timer.Interval = int.Parse(AppSettings.GetAppSettingsValue("Intervalo")) * 1000;
            timer.Start();
        }

        private void Tick(object sender, ElapsedEventArgs e)
        {
            try
            {
                new UpLoadService().UploadFiles();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
            if (running) Schedule();
        }
    }
}
