/*
 * Links two DeviceProperty objects so that a value received on one is written to the other:
 * one-way from source to target, or both ways when the mode is TwoWay. The constructor subscribes
 * WhenValueIsReceived to the ValueReceived events, and Dispose removes the same subscriptions, so
 * a sync stays live until disposed. A value is forwarded only when the other property holds a
 * different value, which stops a two-way pair from bouncing the same value back and forth.
 */
using System;

using JetBrains.Annotations;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    ///     Connects two properties together to stay in sync. Can send values in both directions.
    ///     When a value is received from one synced property it is sent to the other one. 
    /// </summary>
    public class DevicePropertySync : IDisposable
    {
        [NotNull]
        private readonly DeviceProperty _sourceProperty;
        private readonly DevicePropertySyncMode _syncMode;
        [NotNull]
        private readonly DeviceProperty _targetProperty;

        /// <summary>
        ///     Constructor for DevicePropertySyncing
        /// </summary>
        /// <exception cref="ArgumentNullException">If <paramref name="targetProperty" /> or <paramref name="sourceProperty" /> is null .</exception>
        public DevicePropertySync([NotNull] DeviceProperty targetProperty, [NotNull] DeviceProperty sourceProperty,
            DevicePropertySyncMode syncMode)
        {
            if (targetProperty == null)
            {
                throw new ArgumentNullException("targetProperty");
            }

            if (sourceProperty == null)
            {
                throw new ArgumentNullException("sourceProperty");
            }

            _targetProperty = targetProperty;
            _sourceProperty = sourceProperty;
            _syncMode = syncMode;

            sourceProperty.ValueReceived += WhenValueIsReceived;

            // Any mode other than TwoWay listens to the source only, so changes on the target are
            // never copied back.
            if (_syncMode == DevicePropertySyncMode.TwoWay)
            {
                targetProperty.ValueReceived += WhenValueIsReceived;
            }
        }

        [NotNull]
        public DeviceProperty TargetProperty
        {
            get
            {
                return _targetProperty;
            }
        }
        [NotNull]
        public DeviceProperty SourceProperty
        {
            get
            {
                return _sourceProperty;
            }
        }
        public DevicePropertySyncMode SyncMode
        {
            get
            {
                return _syncMode;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted; unsubscribing runs either way. Removing a handler
        /// that is no longer attached does nothing, so repeated Dispose calls are harmless.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _sourceProperty.ValueReceived -= WhenValueIsReceived;

            if (_syncMode == DevicePropertySyncMode.TwoWay)
            {
                _targetProperty.ValueReceived -= WhenValueIsReceived;
            }
        }

        private void WhenValueIsReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // The sender is compared by reference, and this branch returns so a sender is never
            // handled twice. For example, if the target receives 5 while the source already holds
            // 5, nothing is written.
            if (sender == _targetProperty && !Equals(e.Value, _sourceProperty.Value))
            {
                _sourceProperty.SetValue(e.Value);
                return;
            }

            if (sender == _sourceProperty && !Equals(e.Value, _targetProperty.Value))
            {
                _targetProperty.SetValue(e.Value);
            }
        }
    }
}
