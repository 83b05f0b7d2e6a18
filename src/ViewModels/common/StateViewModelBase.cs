/*
 * Keeps one of five view states and exposes it as five bool properties for binding. Setting any of
 * them selects that state, whatever value is assigned. Every change notifies all five flags, so
 * the flag that became false is refreshed too. Instances start idle.
 */
namespace quant.ViewModels.common
{
    class StateViewModelBase : ViewModelBase
    {
        private enum ViewModelState
        {
            WAITING,
            LOADING,
            FAILED,
            SUCCESSFUL,
            IDLE
        }

        private ViewModelState state;

        public string State
        {
            get
            {
                // Returns the enum name, such as "IDLE"; it raises no notification of its own.
                return state.ToString();
            }
        }

        public bool IsWaiting
        {
            get
            {
                return state == ViewModelState.WAITING;
            }
            set
            {
                // The assigned value is ignored, so IsWaiting = false still selects WAITING. To
                // leave a state, set the flag of the state you want; the other four setters behave
                // the same way.
                state = ViewModelState.WAITING;
                NotifyStateChange();
            }
        }

        public bool IsLoading
        {
            get
            {
                return state == ViewModelState.LOADING;
            }
            set
            {
                state = ViewModelState.LOADING;
                NotifyStateChange();
            }
        }

        public bool IsFailed
        {
            get
            {
                return state == ViewModelState.FAILED;
            }
            set
            {
                state = ViewModelState.FAILED;
                NotifyStateChange();
            }
        }

        public bool IsSuccessful
        {
            get
            {
                return state == ViewModelState.SUCCESSFUL;
            }
            set
            {
                state = ViewModelState.SUCCESSFUL;
                NotifyStateChange();
            }
        }

        public bool IsIdle
        {
            get
            {
                return state == ViewModelState.IDLE;
            }
            set
            {
                state = ViewModelState.IDLE;
                NotifyStateChange();
            }
        }

        private void NotifyStateChange()
        {
            NotifyPropertyChanged("IsWaiting");
            NotifyPropertyChanged("IsLoading");
            NotifyPropertyChanged("IsFailed");
            NotifyPropertyChanged("IsSuccessful");
            NotifyPropertyChanged("IsIdle");
        }

        public StateViewModelBase()
        {
            state = ViewModelState.IDLE;
        }

    }
}
