/*
 * Base for view models: each gets a logger named after its runtime type, its own child Unity
 * container, and the parent container's event aggregator. Property-change notifications and the
 * invoke helpers all go through the assigned Dispatcher, and Dispose releases the child container.
 */
using System;
using System.Windows;
using Prism.Events;
using Prism.Mvvm;
using Unity;
using Unity.Lifetime;
using log4net;
using System.Windows.Threading;

namespace SolsaTec.Wpf.Infrastructure.ViewModels {
  public abstract class ViewModelBase : BindableBaseEx, IDisposable {
    private readonly ILog _logger;
    private readonly IUnityContainer _container;
    private readonly IEventAggregator _eventAggregator;

    protected ViewModelBase(IUnityContainer container) {
      _logger = LogManager.GetLogger(GetType());
      // The child container keeps this view model's registrations out of the parent, and only this
      // child is disposed.
      _container = container.CreateChildContainer();
      // Resolved from the parent, so the aggregator is shared with the rest of the application.
      _eventAggregator = container.Resolve<IEventAggregator>();
    }

    protected ILog Logger {
      get => _logger;
    }

    protected IUnityContainer Container {
      get => _container;
    }

    protected IEventAggregator EventAggregator {
      get => _eventAggregator;
    }

    private Dispatcher _dispatcher;
    /// <summary>
    /// Must be set before NotifyPropertyChanged or any invoke helper runs, since each one
    /// dereferences it.
    /// </summary>
    public Dispatcher Dispatcher { 
      get => _dispatcher;
      set => _dispatcher = value;
    }

    protected virtual void InvokeOnUiThread(Action action) {
      Dispatcher.Invoke(action);
    }

    protected virtual T InvokeOnUiThread<T>(Func<T> func) {
      return Dispatcher.Invoke(func);
    }

    protected virtual void BeginInvokeOnUiThread(Action action) {
      var _ = Dispatcher.BeginInvoke(action);
    }

    public override void NotifyPropertyChanged(string propertyName) {
      // Synchronous Invoke makes the caller wait until UI-thread handlers have run.
      InvokeOnUiThread(() => this.RaisePropertyChanged(propertyName));
    }

    protected virtual void Dispose(bool disposing) {
      // The finalizer passes false and skips the container.
      if(disposing) {
        (Container as IDisposable)?.Dispose();
      }
    }

    public void Dispose() {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
    }

    ~ViewModelBase() { Dispose(disposing: false); }
  }
}
