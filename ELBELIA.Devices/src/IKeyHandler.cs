/*
 * Takes a WPF key and its modifier keys for handling.
 */
using System.Windows.Input;

namespace ELBELIA.Devices
{
    public interface IKeyHandler
    {
        void HandleKeyPress(Key key, ModifierKeys modifierKeys);
    }
}
