// Stand-in for the VISA library's NationalInstruments.Visa.MessageBasedSession, and a plain stand-in
// for the prober behind it: it keeps the frames written to it and answers each command from a reply table.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Ivi.Visa;

namespace NationalInstruments.Visa
{
    public class MessageBasedSession : IMessageBasedSession, IMessageBasedRawIO
    {
        private readonly List<byte> pending = new List<byte>();
        private byte statusByte;
        private bool disposed;

        /// <summary>Every frame written to the prober, in order.</summary>
        public List<byte[]> Frames { get; } = new List<byte[]>();
        /// <summary>The prober's reply to each command (the bytes before CR LF).</summary>
        public Dictionary<string, byte[]> Replies { get; } = new Dictionary<string, byte[]>();

        public bool SynchronizeCallbacks { get; set; }
        public int TimeoutMilliseconds { get; set; } = 2000;
        public bool TerminationCharacterEnabled { get; set; }
        public byte TerminationCharacter { get; set; } = 0x0A;
        public IMessageBasedRawIO RawIO => this;
        public event EventHandler<VisaEventArgs> ServiceRequest;

        /// <summary>The prober raises a service request with this status byte.</summary>
        public void RaiseServiceRequest(byte status)
        {
            statusByte = status;
            ServiceRequest?.Invoke(this, new VisaEventArgs());
        }

        public byte ReadStatusByte()
        {
            return statusByte;
        }

        public void Write(byte[] buffer)
        {
            ObjectDisposedException.ThrowIf(disposed, this);
            Frames.Add(buffer);
            string command = Encoding.ASCII.GetString(buffer).Split("\r\n")[0];
            if (Replies.TryGetValue(command, out var reply))
            {
                pending.AddRange(reply);
            }
        }

        public byte[] Read()
        {
            return Take(pending.Count);
        }

        public string ReadString()
        {
            int end = TerminationCharacterEnabled ? pending.IndexOf(TerminationCharacter) : -1;
            return Encoding.ASCII.GetString(Take(end < 0 ? pending.Count : end + 1));
        }

        private byte[] Take(int count)
        {
            if (pending.Count == 0)
            {
                Thread.Sleep(TimeoutMilliseconds);
                throw new TimeoutException("The prober did not answer within " + TimeoutMilliseconds + " ms.");
            }
            byte[] data = pending.Take(count).ToArray();
            pending.RemoveRange(0, count);
            return data;
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
