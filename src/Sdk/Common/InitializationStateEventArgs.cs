namespace Torritix.GalveVex.Sdk.Common
{
    /// <summary>
    ///     Carries the state a plugin has just reached
    /// </summary>
    public class InitializationStateEventArgs : EventArgs
    {
        public InitializationStateEventArgs(InitializationState currentState) => CurrentState = currentState;

        public InitializationState CurrentState { get; }
    }
}
