/*
 * Serves as a WPF base for an update view model: subclasses implement the install, cancel and
 * availability hooks, and the base wraps them in two RelayCommands exposed for binding. Status
 * text, progress and the two progress flags are read-only dependency properties that only this
 * class and subclasses can write, through their protected keys. Setting IsInProgress or
 * IsInstallationRequested stores the value and then re-queries the install command, so its
 * CanExecute reflects the new state. UpdateProgressValue lets code on another thread set Progress
 * by marshalling the write onto the dispatcher thread.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Gallabex.Utilities.Wpf {
    public abstract class UpdateHandlerBase : DependencyObject {
        public abstract void OnUIReady();

        protected readonly RelayCommand requestUpdateInstallationCommand;
        protected readonly RelayCommand cancelCommand;

        protected UpdateHandlerBase() {
            // Passing method groups only creates delegates, so no subclass override runs during
            // construction; CanRequestUpdateInstallation is consulted later, when the command is
            // queried.
            this.requestUpdateInstallationCommand = new RelayCommand(this.RequestUpdateInstallation, this.CanRequestUpdateInstallation);
            // Cancel gets no availability predicate, and UpdateInstallationCommands never raises
            // CanExecuteChanged for it.
            this.cancelCommand = new RelayCommand(this.Cancel, null);
        }

        /// <summary>
        /// RegisterReadOnly keeps the writable key protected, so outside code and bindings can only
        /// read StatusText through StatusTextProperty.
        /// </summary>
        protected static readonly DependencyPropertyKey StatusTextKey = DependencyProperty.RegisterReadOnly("StatusText", typeof(string), typeof(UpdateHandlerBase), new PropertyMetadata());

        public static readonly DependencyProperty StatusTextProperty = StatusTextKey.DependencyProperty;

        public string StatusText {
            get => (string) GetValue(StatusTextProperty);
            protected set => SetValue(StatusTextKey, value);
        }

        protected static readonly DependencyPropertyKey IsInProgressKey = DependencyProperty.RegisterReadOnly("IsInProgress", typeof(bool), typeof(UpdateHandlerBase), new PropertyMetadata(false));

        public static readonly DependencyProperty IsInProgressProperty = IsInProgressKey.DependencyProperty;

        public bool IsInProgress {
            get => (bool) GetValue(IsInProgressProperty);
            protected set {
                this.SetValue(IsInProgressKey, value);
                // The requery comes after SetValue, so a CanRequestUpdateInstallation that reads
                // IsInProgress sees the new value.
                this.UpdateInstallationCommands();
            }
        }

        protected static readonly DependencyPropertyKey IsProgressKnownKey = DependencyProperty.RegisterReadOnly("IsProgressKnown", typeof(bool), typeof(UpdateHandlerBase), new PropertyMetadata(false));

        public static readonly DependencyProperty IsProgressKnownProperty = IsProgressKnownKey.DependencyProperty;

        public bool IsProgressKnown {
            get => (bool) GetValue(IsProgressKnownProperty);
            protected set => this.SetValue(IsProgressKnownKey, value);
        }

        protected static readonly DependencyPropertyKey ProgressKey = DependencyProperty.RegisterReadOnly("Progress", typeof(double), typeof(UpdateHandlerBase), new PropertyMetadata(0.00));

        public static readonly DependencyProperty ProgressProperty = ProgressKey.DependencyProperty;

        public double Progress {
            get => (double) GetValue(ProgressProperty);
            protected set => this.SetValue(ProgressKey, value);
        }

        private bool isInstallationRequested;
        public bool IsInstallationRequested {
            get {
                // VerifyAccess throws InvalidOperationException off the object's dispatcher
                // thread, which confines this plain field to that thread for both reads and
                // writes.
                this.VerifyAccess();
                return this.isInstallationRequested;
            }
            protected set {
                this.VerifyAccess();
                this.isInstallationRequested = value;
                this.UpdateInstallationCommands();
            }
        }

        public ICommand RequestUpdateInstallationCommand => this.requestUpdateInstallationCommand;
        public ICommand CancelCommand => this.cancelCommand;

        protected abstract void RequestUpdateInstallation();
        protected abstract void Cancel();
        protected abstract bool CanRequestUpdateInstallation();

        protected virtual void UpdateInstallationCommands() {
            // Only the install command is re-queried here, so an override that adds commands keeps
            // this behaviour only if it calls the base method.
            this.requestUpdateInstallationCommand.RaiseCanExecuteChanged();
        }

        public event EventHandler<EventArgs> HideUI;
        protected virtual void RaiseHideUI() {
            ThreadPoolExtensions.RaiseEvent(this.HideUI, this, EventArgs.Empty);
        }

        protected virtual void UpdateProgressValue(double value) {
            // Invoke blocks the caller until the dispatcher thread has run the setter, because
            // SetValue on a DependencyObject must happen on its owning thread.
            this.Dispatcher.Invoke(() => this.Progress = value);
        }
    }
}
