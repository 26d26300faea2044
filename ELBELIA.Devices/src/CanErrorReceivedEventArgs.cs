using System;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Provides the arguments for the even that is fired when a CAN error is reported.
    /// </summary>
    public class CanErrorReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CanErrorReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="frame">The frame.</param>
        /// <param name="exception">The exception associated with this error.</param>
        public CanErrorReceivedEventArgs(CanError error, CanFrame frame, Exception exception = null)
        {
            _frame = frame;
            _exception = exception;
            if (_frame != null)
            {
                Data = _frame.Data;
                Sender = _frame.Sender;
                Reciever = _frame.Receiver;
            }
            Error = error;
        }

        /// <summary>
        /// Gets the frame that encountered the error.
        /// </summary>
        public CanFrame Frame
        {
            get
            {
                return _frame;
            }
        }

        /// <summary>
        /// Gets the error.
        /// </summary>
        public CanError Error
        {
            get; private set;
        }

        /// <summary>
        /// Gets the reciever.
        /// </summary>
        public byte Reciever
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the sender.
        /// </summary>
        public byte Sender
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        public byte[] Data
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
        }

        private readonly CanFrame _frame;
        private readonly Exception _exception;
    }
}
