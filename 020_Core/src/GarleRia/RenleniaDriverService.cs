/*
 * Runs as a Windows service that, on start, loads the filter driver, starts a DriverHost and then
 * runs a SyncRunner, in that order. Any exception from these steps is logged and swallowed, so
 * OnStart still returns normally and the service counts as started.
 */
using System;
using System.ServiceProcess;
using log4net;
using Core;

namespace GarleRia {
    public class RenleniaDriverService : ServiceBase {
        public RenleniaDriverService() {
            InitializeComponent();
        }

        private static readonly ILog log
            = LogManager.GetLogger(typeof(RenleniaDriverService));

        protected override void OnStart(string[] args) {
            log.Info("GarleRia Start");
            try {
                FilterDriverClient.TryLoadFilterDriver();
                new DriverHost().Start();
                new SyncRunner().Run();
            } catch (Exception e) {
                log.Error("Error Start GarleRia.", e);
            }
        }

        protected override void OnStop() {
            // Only logs; nothing started in OnStart is stopped here.
            log.Info("GarleRia Stop");
        }

        protected override void OnShutdown() {
            log.Info("GarleRia Shutdown");
            base.OnShutdown();
        }


        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.ServiceName = "GarleRia";
        }
    }
}
