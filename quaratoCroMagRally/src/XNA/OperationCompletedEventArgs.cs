using System;

namespace quarato.XNA
{
    /// <summary>
    /// Carries the finished asynchronous network operation of a NetworkBusyScreen.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        public OperationCompletedEventArgs(IAsyncResult asyncResult)
        {
            AsyncResult = asyncResult;
        }

        public IAsyncResult AsyncResult { get; private set; }
    }
}
