/*
 * Waits until every property in a list has reported either a value or a query error. It subscribes
 * to both events on each property; each handler removes the reporting property from the list,
 * unsubscribes it, and sets a manual-reset event once the list is empty. It must be created before
 * the queries start, because events raised earlier are missed. Dispose detaches it from any
 * properties that never answered.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    internal sealed class PropertyQueryListener : IDisposable
    {
        private readonly IList<IDeviceProperty> _properties;
        private readonly object _gate = new object();
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(false);

        public PropertyQueryListener(IList<IDeviceProperty> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException("properties");
            }
            
            // The caller's list is kept and changed in place, not copied, so the caller also sees
            // properties removed as they answer.
            _properties = properties;

            foreach (var property in properties)
            {
                property.ValueReceived += WhenValueIsReceived;
                property.QueryError += WhenQueryErrorOccurs;
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                foreach (var property in _properties)
                {
                    property.ValueReceived -= WhenValueIsReceived;
                    property.QueryError -= WhenQueryErrorOccurs;
                }
            }
        }

        /// <summary>
        /// Returns after the timeout even if some properties never answered, and the caller is not
        /// told which case occurred. An empty list never triggers a handler, so Wait always runs to
        /// its timeout.
        /// </summary>
        public void Wait(int timeout)
        {
            _waitHandle.WaitOne(timeout);
        }

        private void WhenQueryErrorOccurs(object sender, ExceptionEventArgs e)
        {
            var property = sender as IDeviceProperty;

            if (property == null)
            {
                return;
            }

            lock (_gate)
            {
                // The Contains check makes a repeated event from an already removed property
                // harmless.
                if (_properties.Contains(property))
                {
                    _properties.Remove(property);
                    property.QueryError -= WhenQueryErrorOccurs;
                    property.ValueReceived -= WhenValueIsReceived;
                }

                if (_properties.Count == 0)
                {
                    _waitHandle.Set();
                }
            }
        }

        private void WhenValueIsReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            var property = sender as IDeviceProperty;

            if (property == null)
            {
                return;
            }

            lock (_gate)
            {
                if (_properties.Contains(property))
                {
                    _properties.Remove(property);
                    property.ValueReceived -= WhenValueIsReceived;
                    property.QueryError -= WhenQueryErrorOccurs;
                }

                if (_properties.Count == 0)
                {
                    _waitHandle.Set();
                }
            }
        }
    }
}
