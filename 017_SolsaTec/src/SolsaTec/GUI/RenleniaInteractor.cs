using Prism.Events;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Static hub holding the shared services; every property stays null until Initialize runs, and
    /// only Initialize assigns them. The program hands in its WinForms tray form, which is the life
    /// cycle, the operations and the pipe-server launcher of this client.
    /// </summary>
    public class RenleniaInteractor
    {
        private static RenleniaGUI _lifeCycle;

        private static RenleniaGUI _serverLauncher;

        private static RenleniaGUI _operation;

        private static UiCallbackWrapper _ui;

        private static IEventAggregator _eventAggregator;

        public static RenleniaGUI LifeCycle
        {
            get => _lifeCycle;
            private set => _lifeCycle = value;
        }

        public static RenleniaGUI ServerLauncher
        {
            get => _serverLauncher;
            private set => _serverLauncher = value;
        }

        public static RenleniaGUI Operation
        {
            get => _operation;
            private set => _operation = value;
        }

        public static UiCallbackWrapper Ui
        {
            get => _ui;
            private set => _ui = value;
        }

        public static IEventAggregator EventAggregator
        {
            get => _eventAggregator;
            private set => _eventAggregator = value;
        }

        public static void Initialize(RenleniaGUI gui)
        {
            EventAggregator = new EventAggregator();
            Ui = new UiCallbackWrapper(gui);
            Operation = gui;
            ServerLauncher = gui;
            LifeCycle = gui;
        }
    }
}
