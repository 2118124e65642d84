namespace Doloto {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Event delegate type for the StateManager events.
    /// </summary>
    /// <param name="sender">the sender of the event.</param>
    /// <param name="args">additional event information</param>
    public delegate void StateManagerNotificationDelegate( object sender, EventArgs args );

    /// <summary>
    /// State manager singleton class that controls all the events that occur in the system.
    /// <remarks>
    /// The passing of values is done through the state stack. Each time a checkpoint is made a new dictionary is 
    /// allocated at the top of a stack. As the system progresses, the code may report interesting values in the 
    /// current state. The values are placed in the dictionary at the top of the stack.
    /// 
    /// When rolling back to a certain checkpoint, the corresponding dictionary is removed from the stack, together 
    /// with any other dictionaries placed higher in the stack. The user has and option to receive some state data
    /// about the system.
    /// </remarks>
    /// </summary>
    public class StateManager {
        /// <summary>
        /// Triggered whenever the application initializes (before the Main)
        /// </summary>
        public event StateManagerNotificationDelegate StaticInitializer;

        /// <summary>
        /// Triggered whenever the application creates a checkpoint.
        /// </summary>
        public event StateManagerNotificationDelegate CreateCheckpoint;

        /// <summary>
        /// Triggered whenever the application rolls back the checkpoint.
        /// </summary>
        public event StateManagerNotificationDelegate RestoreCheckpoint;

        /// <summary>
        /// Read-only static property that returns a single instance of the state manager.
        /// </summary>
        public static StateManager Singleton {
            get {
                return singleton;
            }
        }

        /// <summary>
        /// Private constructor that allocates memory that is used internally.
        /// </summary>
        private StateManager() {
            this.checkpointData = new Stack<Dictionary<object, object>>();
        }

        /// <summary>
        /// Performs the simple initialization that happens before the Main.
        /// </summary>
        public void DoInitialization() {
            if ( null != StaticInitializer ) {
                StaticInitializer( this, new EventArgs() );
            }
        }

        /// <summary>
        /// Invoked when application wants to place a checkpoint in the current state.
        /// </summary>
        /// <returns>the object that represents a handle to the checkpoint.</returns>
        public object DoCheckpoint() {
            Dictionary<object, object> checkpointToken = null;
            try {
                checkpointData.Push( checkpointToken = new Dictionary<object, object>() );
                if ( null != CreateCheckpoint ) {
                    CreateCheckpoint( this, new EventArgs() );
                }
            }
            catch {
                // A handler may have pushed or popped checkpoints before throwing, so the
                // dictionary is removed only if it is still on top. Anything else is left on the
                // stack.
                if ( null != checkpointToken && checkpointToken == checkpointData.Peek() ) {
                    checkpointData.Pop();
                }
                // On any failure the exception is swallowed and null is returned, so callers must
                // treat null as "no checkpoint".
                checkpointToken = null;
            }

            return checkpointToken;
        }

        /// <summary>
        /// Invoked when the application wants to restore internal state to one of the previously placed checkpoints.
        /// </summary>
        /// <param name="checkpointToken">the handle to the checkpoint</param>
        public void UndoCheckpoint( object checkpointToken ) {
            // The token is the dictionary itself, compared by reference. Only the most recent
            // checkpoint can be undone, so nested checkpoints must be undone in reverse order of
            // creation.
            if ( checkpointData.Count == 0 || checkpointToken != checkpointData.Peek() ) {
                throw new Exception( "Restoring checkpoint with invalid token." );
            }

            if ( null != RestoreCheckpoint ) {
                RestoreCheckpoint( this, new EventArgs() );
            }

            // Restore handlers are expected to take back every reported value through
            // RequestState. A leftover key throws here and leaves the checkpoint on the stack.
            if ( checkpointData.Peek().Count != 0 ) {
                throw new Exception( "While trying to rollback to previous state, the checkpoint is not empty." );
            }

            checkpointData.Pop();
        }

        /// <summary>
        /// Write some value in the current checkpoint
        /// </summary>
        /// <param name="id">the key to store the value with.</param>
        /// <param name="state">the value to be stored [remarks: do not use null as value!].</param>
        public void ReportState( object id, object state ) {
            if ( checkpointData.Count == 0 ) {
                throw new Exception( "Reporting state of an invalid checkpoint" );
            }

            Dictionary<object, object> stateDictionary = checkpointData.Peek();
            // Each key may be reported only once per checkpoint. A null key makes the dictionary
            // throw ArgumentNullException.
            if ( stateDictionary.ContainsKey( id ) ) {
                throw new Exception( "Key already present in the checkpoint." );
            }

            // Values always go to the newest checkpoint, never to one further down the stack.
            checkpointData.Peek()[id] = state;
        }

        /// <summary>
        /// Read some value that was reported earlier. The state is removed when the function returns.
        /// </summary>
        /// <param name="id">the key of the value to read.</param>
        /// <returns>the value that was previously reported with the supplied key</returns>
        /// <remarks>if the value is not present, a <see cref="CheckpointStateNotFoundException"/> is thrown.</remarks>
        public object RequestState( object id ) {
            if ( checkpointData.Count == 0 ) {
                throw new Exception( "Reporting state of an invalid checkpoint" );
            }

            Dictionary<object, object> stateDictionary = checkpointData.Peek();
            if ( !stateDictionary.ContainsKey( id ) ) {
                throw new CheckpointStateNotFoundException( "Key not present in the checkpoint." );
            }

            // Reading consumes the value, so a second request for the same key throws. This also
            // lets the emptiness check in UndoCheckpoint pass once all values are read.
            object result = checkpointData.Peek()[id];
            checkpointData.Peek().Remove( id );
            return result;
        }

        /// <summary>
        /// Created once during type initialization, before any caller can reach Singleton.
        /// </summary>
        private static readonly StateManager singleton = new StateManager();

        private Stack<Dictionary<object, object>> checkpointData;
    }
}
