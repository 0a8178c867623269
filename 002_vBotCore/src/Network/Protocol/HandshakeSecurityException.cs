/*
 * Exception whose Message property returns the text given to its constructor.
 */
using System;

namespace vBot.Core.Network.Protocol
{
    public class HandshakeSecurityException : Exception
    {
        public HandshakeSecurityException(string message) => Message = message;

        public override string Message { get; }
    }
}
