using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
namespace PrivaVia.DataLifecycleManagement
{
    public class DLMStateHandler : NotificationReceiver
    {
        /// <summary>
        /// In memory of the State. See GetIsDLMInstalled
        /// </summary>
        private static DLMState _currentDlmState { get; set; }

        /// <summary>
        /// A more effective way to read the install state, as the state is cached in memory after the first read.
        /// </summary>
        /// <returns></returns>
        public static bool GetIsDLMInstalled()
        {
            // The cached value is never refreshed, so a later SetState is not seen here until the
            // process restarts.
            if (_currentDlmState == null)
            {
                var dlmStateHandler = new DLMStateHandler();
                _currentDlmState = dlmStateHandler.ReadState();
            }

            // A missing row yields the fallback UnInstalled state from ReadState, so this returns
            // false.
            return _currentDlmState.State == DLMStateType.Installed;
        }


        private GenericHandler<DLMState> genericHandler;

        /// <summary>
        /// Constructor
        /// </summary>
        public DLMStateHandler()
        {
            this.genericHandler = new GenericHandler<DLMState>();
        }

        /// <summary>
        /// Retrieves the saved database state, in case of not being there, it returns a simulated one
        /// </summary>
        /// <returns></returns>
        public DLMState ReadState()
        {
            // The state lives in a single row with Id 1; this prototype supplies the key for the
            // read.
            DLMState dlMState = new DLMState{Id = 1, State = DLMStateType.UnInstalled};
            dlMState = this.genericHandler.Read(dlMState,false,true);
            if (dlMState == null)
            {
                // Id -1 marks a state that was not read from the database.
                return new DLMState{Id=-1, State = DLMStateType.UnInstalled};
            }

            return dlMState;
        }

        /// <summary>
        /// This method will update the current value of the DLM state
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public DLMStateType SetState(DLMStateType state)
        {
            // create a prototype..
            DLMState dlmState_prototype = new DLMState { Id = 1 };

            // Decides between insert and update, because the single row with Id 1 may not exist
            // yet.
            dlmState_prototype = this.genericHandler.Read(dlmState_prototype, false, true);

            if (dlmState_prototype == null)
            {
                dlmState_prototype = new DLMState { Id = 1, State = state };
                this.genericHandler.Create(dlmState_prototype);
            }
            else
            {
                dlmState_prototype = new DLMState { Id = 1, State = state };
                this.genericHandler.Update(dlmState_prototype);
            }

            return dlmState_prototype.State;
        }
    }
}
