/*
 * Hosts the application as a Windows service: starting creates an ApplicationThread given the
 * service's own Stop as its stop callback, and stopping the service stops that thread.
 */
using System.ServiceProcess;
using Model;

namespace PrintDistributorWindowsService
{
    public class WindowsService : ServiceBase
    {
        private ApplicationThread _thread;
        
        public WindowsService()
        {
            this.ServiceName = "Print Distributor";
            this.CanShutdown = true;
            this.CanPauseAndContinue = false;
            this.CanStop = true;
        }

        protected override void OnStart(string[] args)
        {
            _thread = new ApplicationThread
            {
                OnStopAction = this.Stop
            };
        }

        protected override void OnStop()
        {
            // _thread stays null until OnStart assigns it, hence the null check.
            _thread?.Stop();
        }
    }
}
