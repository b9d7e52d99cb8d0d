// Stand-in for the VISA library's Ivi.Visa session types: only the members that GpibIO calls.
using System;

namespace Ivi.Visa
{
    public class VisaEventArgs : EventArgs
    {
    }

    public interface IMessageBasedRawIO
    {
        void Write(byte[] buffer);
        byte[] Read();
        string ReadString();
    }

    public interface IMessageBasedSession : IDisposable
    {
        bool SynchronizeCallbacks { get; set; }
        int TimeoutMilliseconds { get; set; }
        bool TerminationCharacterEnabled { get; set; }
        byte TerminationCharacter { get; set; }
        IMessageBasedRawIO RawIO { get; }
        event EventHandler<VisaEventArgs> ServiceRequest;
    }
}
