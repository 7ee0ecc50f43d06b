using Prism.Events;
using Prism.Ioc;

namespace SolsaTec.GUI
{
    /// <summary>
    /// Static hub holding the shared services; every property stays null until Initialize runs, and
    /// only Initialize assigns them.
    /// </summary>
    public class RenleniaInteractor
    {
        private static RenleniaLifeCycle _lifeCycle;

        private static NamedPipeServerLauncher _serverLauncher;

        private static RenleniaOperation _operation;

        private static UiCallbackWrapper _ui;

        private static IEventAggregator _eventAggregator;

        public static RenleniaLifeCycle LifeCycle
        {
            get => _lifeCycle;
            private set => _lifeCycle = value;
        }

        public static NamedPipeServerLauncher ServerLauncher
        {
            get => _serverLauncher;
            private set => _serverLauncher = value;
        }

        public static RenleniaOperation Operation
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

        public static void Initialize(IContainerProvider container, string[] startArgs)
        {
            EventAggregator = container.Resolve<IEventAggregator>();
            Ui = container.Resolve<UiCallbackWrapper>();
            // Construction order matters: each object takes the ones built before it, so the
            // operation must exist before the launcher, and both before the lifecycle.
            Operation = new RenleniaOperation(Ui);
            ServerLauncher = new NamedPipeServerLauncher(Ui, Operation);
            LifeCycle = new RenleniaLifeCycle(Ui, Operation, ServerLauncher);
            // Arguments are handled last, once all services are assigned.
            LifeCycle.HandleCommandLine(startArgs);
        }
    }
}
