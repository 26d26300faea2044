/*
 * Error event data that can wrap another ErrorEventArgs, so that a handler's answer reaches the
 * wrapped one. When there are inner arguments, every getter reads from them. The setters of the
 * answer flags, Caption and IsWarning write both the inner arguments and the local field. The
 * button texts are read through from the inner arguments but written only locally.
 */
using System;

namespace ELBELIA.Devices
{
    /// <summary>
    ///     Represents an error that occurred within a device.
    /// </summary>
    public class ErrorEventArgs : ExceptionEventArgs
    {
        // members

        private readonly ErrorEventArgs _innerArgs;

        /// <summary>
        /// These flag fields are read only when there are no inner arguments, but the setters keep
        /// them updated either way.
        /// </summary>
        private bool _abort;

        private bool _canAbort;

        private bool _canRetry;

        private bool _retry;

        private bool _ignore;

        private string _caption;
        private string _retryText;
        private string _ignoreText;
        private bool _isWarning;
        private string _abortText;

        /// <summary>
        /// Starts with retry allowed and abort not allowed. In the wrapping constructor these
        /// assignments run before _innerArgs is set, so they change only the local fields and the
        /// inner arguments keep their own values.
        /// </summary>
        public ErrorEventArgs(string message, Exception innerException) : base(message, innerException)
        {
            Message = message;
            CanRetry = true;
            CanAbort = false;
        }

        public ErrorEventArgs(string message) : this(message, null) { }

        /// <summary>
        /// Reuses the inner exception but takes a new message; innerArgs must not be null, since
        /// its Exception is read before the body runs.
        /// </summary>
        public ErrorEventArgs(ErrorEventArgs innerArgs, string message) : this(message, innerArgs.Exception)
        {
            _innerArgs = innerArgs;
        }

        public bool Abort
        {
            get => _innerArgs?.Abort ?? _abort;
            set
            {
                if (_innerArgs != null)
                {
                    _innerArgs.Abort = value;
                }
                _abort = value;
            }
        }

        public bool CanAbort
        {
            get => _innerArgs?.CanAbort ?? _canAbort;
            set
            {
                if (_innerArgs != null)
                {
                    _innerArgs.CanAbort = value;
                }
                _canAbort = value;
            }
        }

        public bool CanRetry
        {
            get => _innerArgs?.CanRetry ?? _canRetry;
            set
            {
                if (_innerArgs != null)
                {
                    _innerArgs.CanRetry = value;
                }
                _canRetry = value;
            }
        }

        public bool Retry
        {
            get => _innerArgs?.Retry ?? _retry;
            set
            {
                if (_innerArgs != null)
                {
                    _innerArgs.Retry = value;
                }
                _retry = value;
            }
        }

        public bool Ignore
        {
            get => _innerArgs?.Ignore ?? _ignore;
            set
            {
                if (_innerArgs != null)
                {
                    _innerArgs.Ignore = value;
                }
                _ignore = value;
            }
        }

        public string Caption
        {
            // Unlike the text properties below, Caption returns the inner caption even when it is
            // null, with no fallback to the local one.
            get => _innerArgs != null ? _innerArgs.Caption : _caption;
            set
            {
                if (_innerArgs != null)
                {
                    _innerArgs.Caption = value;
                }
                _caption = value;
            }
        }

        internal ErrorEventArgs InnerArgs => _innerArgs;

        /// <summary>
        /// Gives the inner text when it is not null, else the local one; because the setter writes
        /// only locally, a local text shows only if the inner one is null.
        /// </summary>
        public string RetryText
        {
            get => _innerArgs?.RetryText ?? _retryText;
            set => _retryText = value;
        }

        public string IgnoreText
        {
            get => _innerArgs?.IgnoreText ?? _ignoreText;
            set => _ignoreText = value;
        }

        public string AbortText
        {
            get => _innerArgs?.AbortText ?? _abortText;
            set => _abortText = value;
        }

        public bool IsWarning
        {
            get => _innerArgs?._isWarning ?? _isWarning;
            set
            {
                if (_innerArgs != null)
                {
                    _innerArgs.IsWarning = value;
                }
                _isWarning = value;
            }
        }
    }
}
