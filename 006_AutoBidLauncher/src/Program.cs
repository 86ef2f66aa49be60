/*
 * Three event-data classes of identical shape, each holding one Pin string for a save request.
 * Only their types differ, which lets a handler tell the Brarelia, Norravik and Valtato requests
 * apart.
 */
using System;

namespace AutoBidLauncher
{
    internal sealed class BrareliaCaPinSaveRequestedEventArgs : EventArgs
    {
        public BrareliaCaPinSaveRequestedEventArgs(string pin)
        {
            Pin = pin;
        }

        public string Pin { get; private set; }
    }

    internal sealed class NorravikCaPinSaveRequestedEventArgs : EventArgs
    {
        public NorravikCaPinSaveRequestedEventArgs(string pin)
        {
            Pin = pin;
        }

        public string Pin { get; private set; }
    }

    internal sealed class ValtatoCaPinSaveRequestedEventArgs : EventArgs
    {
        public ValtatoCaPinSaveRequestedEventArgs(string pin)
        {
            Pin = pin;
        }

        public string Pin { get; private set; }
    }
}
