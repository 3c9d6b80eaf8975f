/*
 * Serves one request per connection on a named pipe that is specific to a user and a session, and
 * forwards each decoded command to an ITicketServer. StartListening creates a pipe instance and
 * begins an asynchronous wait. Each accepted connection first creates the next instance, then
 * reads one 5-to-9-byte request, dispatches it, writes one reply and closes. currentStream holds
 * the instance still waiting for a client, or null when none is. Each connection's own stream
 * travels through the accept, read and write callbacks inside a NamedPipeState. StopListening sets
 * isStopped and disposes the waiting instance.
 */
namespace GARRADEX.TicketAPI
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.IO.Pipes;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using NLog;

    /// <summary>
    /// Named Pipe Server
    /// </summary>
    public class NamedPipeServer : ITicketAPI, IDisposable
    {
        /// <summary>
        /// The pipe name prefix
        /// </summary>
        private const string PipeNamePrefix = "CryptoIdentityAgentPipe";

        /// <summary>
        /// The shortest valid message.
        /// </summary>
        private const int MinClientMessageLength = 5;

        /// <summary>
        /// The longest valid message.
        /// </summary>
        private const int MaxClientMessageLength = 9;

        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The ticket server
        /// </summary>
        private ITicketServer ticketServer;

        /// <summary>
        /// The current stream
        /// </summary>
        private NamedPipeServerStream currentStream;

        /// <summary>
        /// Name of the pipe.
        /// </summary>
        private string pipeName;

        /// <summary>
        /// The disposed flag.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// If Listening has been disabled.
        /// </summary>
        private bool isStopped = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="NamedPipeServer" /> class.
        /// </summary>
        /// <param name="ticketServer">The ticket server.</param>
        public NamedPipeServer(ITicketServer ticketServer)
        {
            // Every connection's command goes to this one ticket server from a read callback, so a
            // call that blocks delays only its own reply; the next pipe instance has already been
            // created by then.
            this.ticketServer = ticketServer;
        }

        /// <summary>
        /// Starts listening on the named pipe.
        /// </summary>
        public void StartListening()
        {
            Logger.Debug("Start Listening on named pipe.");
            // Cleared before the first wait so that a server stopped earlier serves connections
            // again.
            this.isStopped = false;
            // Creates only the first pipe instance; every later instance is created from
            // OnAcceptConnection, one per accepted client.
            this.WaitForConnection();
        }

        /// <summary>
        /// Stops listening on the named pipe.
        /// </summary>
        public void StopListening()
        {
            Logger.Debug("Stop Listening on named pipe.");

            // Set before the waiting instance is disposed, so an accept callback raised by that
            // disposal skips serving the connection.
            this.isStopped = true;

            // stop the named pipe stream and remove references to it so that the server stops listening on it.
            var stream = this.currentStream;
            // Connections already accepted keep their own stream in their state and are not
            // affected by clearing or disposing this field.
            this.currentStream = null;

            // Disposal goes through PerformStreamAction, so an IOException or
            // ObjectDisposedException from an instance that is already closed is logged instead of
            // thrown to the caller.
            PerformStreamAction(stream, delegate(NamedPipeServerStream streamToDispose)
            {
                if (streamToDispose != null)
                {
                    streamToDispose.Close();
                    streamToDispose.Dispose();
                }
            });
        }

        /// <summary>
        /// Restarts the listening if the pipe name has changed.
        /// </summary>
        public void RestartListening()
        {
            // The name embeds the user name and the session name, so a change in either gives a
            // different name; when the name is unchanged nothing is restarted.
            if (GetPipeName() != this.pipeName)
            {
                Logger.Debug("Restarting ticketAPI named pipe to pick up new pipe name.");
                this.StopListening();
                this.StartListening();
            }
        }

        /// <summary>
        /// Gets the name of the pipe.
        /// </summary>
        /// <returns>Pipe name</returns>
        private static string GetPipeName()
        {
            // Concatenating prefix, user name and session name gives each user session its own
            // pipe name, and a client must build the same string to connect.
            return PipeNamePrefix + NativeMethods.GetUserName() + NativeMethods.GetSessionName();
        }

        /// <summary>
        /// Performs the stream action with nice error message
        /// </summary>
        /// <param name="stream">The stream</param>
        /// <param name="action">The action</param>
        private static void PerformStreamAction(NamedPipeServerStream stream, Action<NamedPipeServerStream> action)
        {
            // IOException is logged and the stream disposed, because a broken pipe cannot carry a
            // reply; ObjectDisposedException is only logged, since the stream is already gone; any
            // other exception type is not caught and reaches the caller.
            try
            {
                action.Invoke(stream);
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException.Message, ioException);
                try
                {
                    // The stream is null when StopListening finds no waiting instance.
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                }
                catch (ObjectDisposedException obEx)
                {
                    Logger.Info(obEx.Message);
                }
            }
            catch (ObjectDisposedException obEx)
            {
                Logger.Info(obEx.Message);
            }
        }

        /// <summary>
        /// Waits for incoming API connections.
        /// </summary>
        private void WaitForConnection()
        {
            Logger.Trace("WaitForConnection");

            try
            {
                // Read and write are denied to the network logon group, which refuses remote
                // callers, and full control is granted to the account running this process.
                var pipeSecurity = new PipeSecurity();
                pipeSecurity.AddAccessRule(
                    new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.ReadWrite, AccessControlType.Deny));
                pipeSecurity.AddAccessRule(
                    new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));

                this.pipeName = GetPipeName();
                // Up to 20 instances may exist at once. Message mode delivers each client write as
                // one message, and asynchronous mode is required by BeginWaitForConnection and
                // BeginRead.
                this.currentStream = new NamedPipeServerStream(
                        this.pipeName,
                        PipeDirection.InOut,
                        20,
                        PipeTransmissionMode.Message,
                        PipeOptions.Asynchronous,
                        4096, // should be small as messages are small
                        4096,
                        pipeSecurity);
            }
            catch (IOException ioEx)
            {
                // Creation fails with IOException when, for example, all 20 instances are in use;
                // returning leaves no instance waiting, so currentStream is cleared and the next
                // connection to close creates one in OnWriteComplete.
                Logger.Error("WaitForConnection - number of concurrent session exceeded", ioEx);
                this.currentStream = null;
                return;
            }
            catch (Exception ex)
            {
                Logger.Error("WaitForConnection - unexpected exception thrown", ex);
                return;
            }

            // The state carries this instance through the accept, read and write callbacks, so
            // each connection keeps its own stream after currentStream has moved on to a newer
            // instance.
            NamedPipeState state = default(NamedPipeState);
            state.Stream = this.currentStream;
            // OnAcceptConnection runs when a client connects or when this instance is closed while
            // waiting.
            PerformStreamAction(state.Stream, (pipeStream) => pipeStream.BeginWaitForConnection(this.OnAcceptConnection, state));
        }

        /// <summary>
        /// Called when a connection is made.
        /// </summary>
        /// <param name="result">The result.</param>
        private void OnAcceptConnection(IAsyncResult result)
        {
            Logger.Trace("OnAcceptConnection");
            var state = (NamedPipeState)result.AsyncState;

            // A new instance is created before this connection is served, so another client can
            // connect while this one's command is still running. An instance closed by
            // StopListening, RestartListening or Dispose is no longer currentStream, and its
            // callback creates none.
            if (state.Stream == this.currentStream)
            {
                this.WaitForConnection();
            }

            // When listening is stopped, the accepted connection gets no read and no reply.
            if (this.isStopped)
            {
                // Do not start handling connection if listening has been disabled.
                return;
            }

            PerformStreamAction(state.Stream, delegate (NamedPipeServerStream stream)
            {
                // EndWaitForConnection throws if the instance was closed rather than connected;
                // PerformStreamAction then logs the error and no read begins.
                state.Stream.EndWaitForConnection(result);
                // Each connection gets a fresh, zero-filled buffer, so argument bytes the client
                // did not send read as zero.
                state.ReceiveBuffer = new byte[MaxClientMessageLength]; // large enough for the largest valid message
                state.Stream.BeginRead(state.ReceiveBuffer, 0, state.ReceiveBuffer.Length, this.OnReadComplete, state);
            });
        }

        /// <summary>
        /// Called when read is complete.
        /// </summary>
        /// <param name="result">The result.</param>
        private void OnReadComplete(IAsyncResult result)
        {
            Logger.Trace("OnReadComplete");
            var state = (NamedPipeState)result.AsyncState;

            int bytesRead = 0;
            PerformStreamAction(state.Stream, delegate (NamedPipeServerStream stream)
            {
                // If EndRead fails, bytesRead stays 0 and the request is rejected below as too
                // short.
                bytesRead = state.Stream.EndRead(result);
            });

            try
            {
                // Ensure we got a valid message.
                if (bytesRead < MinClientMessageLength)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Pipe returned too few bytes: {0}.", bytesRead));
                }
                else if (bytesRead > MaxClientMessageLength)
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Pipe returned too many bytes: {0}.", bytesRead));
                }

                // Extract command, instance and argument - protocol format is: 1-byte command, 4-byte instance, 0 to 4 byte arg - so 5 to 9 bytes in total.
                var command = (TicketApiCommand)state.ReceiveBuffer[0];
                // The instance is little-endian in bytes 1 to 4, so bytes 01 02 00 00 give 1 +
                // 2*256 = 513. A top byte of 0x80 or more makes the int negative, and the uint
                // cast at the dispatch call restores the unsigned value.
                var instance = (state.ReceiveBuffer[4] << 24) + (state.ReceiveBuffer[3] << 16) + (state.ReceiveBuffer[2] << 8) + state.ReceiveBuffer[1];
                int arg = 0;
                if (bytesRead > MinClientMessageLength)
                {
                    // The argument is read the same way from bytes 5 to 8. A 7-byte request ending
                    // in 05 01 leaves bytes 7 and 8 at zero, so arg is 5 + 256 = 261.
                    arg = (state.ReceiveBuffer[8] << 24) + (state.ReceiveBuffer[7] << 16) + (state.ReceiveBuffer[6] << 8) + state.ReceiveBuffer[5];
                }

                this.InvokeTicketServer(command, (uint)instance, state, arg);
            }
            catch (Exception ex)
            {
                // Any failure while decoding or serving is answered with an error reply;
                // WriteApiResult reports the null result as ErrorInternal.
                Logger.Error(ex.Message, ex);
                this.WriteApiResult(null, state);
            }
        }

        /// <summary>
        /// Invokes the ticket server.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="state">The state.</param>
        /// <param name="arg">arg - command modifier to allow for one extra input</param>
        private void InvokeTicketServer(TicketApiCommand cmd, uint instance, NamedPipeState state, int arg)
        {
            Logger.Debug(string.Format(CultureInfo.InvariantCulture, "InvokeTicketServer - {0}:{1}", instance, cmd));
            // A command value not listed here is refused like a malformed request: the read
            // callback's error reply answers it and closes the connection.
            switch (cmd)
            {
                case TicketApiCommand.Initialize:
                    // no per instance data
                    this.WriteApiResult(this.ticketServer.Initialize(), state);
                    break;
                case TicketApiCommand.GetTicket:
                    this.WriteTicketResult(this.ticketServer.GetTicket(instance), state);
                    break;
                case TicketApiCommand.GetTicketNoAuth:
                    this.WriteTicketResult(this.ticketServer.GetTicketNoAuth(instance), state);
                    break;
                case TicketApiCommand.GetNewTicket:
                    this.WriteTicketResult(this.ticketServer.GetNewTicket(instance), state);
                    break;
                case TicketApiCommand.DestroyTicket:
                    this.WriteApiResult(this.ticketServer.DestroyTicket(instance), state);
                    break;
                case TicketApiCommand.Finalize:
                    this.WriteApiResult(this.ticketServer.Finalize(instance), state);
                    break;
                case TicketApiCommand.GetGAVersion:
                    // Only GetGAVersion receives the optional argument; every other command
                    // ignores it.
                    this.WriteApiResult(this.ticketServer.GetGAVersion(instance, arg), state);
                    break;
                default:
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown command: {0}.", cmd));
            }
        }

        /// <summary>
        /// Writes a ticket result
        /// </summary>
        /// <param name="result">result</param>
        /// <param name="state">State</param>
        private void WriteTicketResult(TicketResult result, NamedPipeState state)
        {
            const byte Padding = 0;

            byte[] message;

            // A null result or any failure code produces a reply that holds only the 4-byte error
            // code; a null result is reported as ErrorGaNotRunning.
            if ((result == null) || (result.ResultCode != ResultCode.Success))
            {
                this.WriteErrorResult(state.Stream, result?.ResultCode ?? ResultCode.ErrorGaNotRunning, state);
                return;
            }

            // The capacity is only a starting size, and the stream grows if the writer needs more.
            using (var rawData = new MemoryStream(4 + result.Ticket.Length + 1) /* Size + Data + null terminator */)
            {
                // Ticket result consists of a 32 bit result code, followed by the ticket and a zero terminator
                var writer = new BinaryWriter(rawData);
                // BinaryWriter writes the int as 4 little-endian bytes, so the result code always
                // fills the first four bytes of a reply.
                writer.Write((int)result.ResultCode);
                writer.Write(result.Ticket);
                // Writing the byte constant adds exactly one zero byte as the terminator.
                writer.Write(Padding);
                message = rawData.ToArray();
            }

            PerformStreamAction(state.Stream, delegate (NamedPipeServerStream stream)
            {
                // The reply is sent asynchronously; OnWriteComplete ends the write and closes this
                // connection.
                state.Stream.BeginWrite(message, 0, message.Length, this.OnWriteComplete, state);
            });
        }

        /// <summary>
        /// Writes an API result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="state">The state.</param>
        private void WriteApiResult(ApiResult result, NamedPipeState state)
        {
            byte[] message;

            // Failure codes go out without a return value; a null result, as passed from the read
            // error path, is reported as ErrorInternal.
            if ((result == null) || (result.ResultCode != ResultCode.Success))
            {
                this.WriteErrorResult(state.Stream, result?.ResultCode ?? ResultCode.ErrorInternal, state);
                return;
            }

            // The capacity is only a starting size, and the stream expands to hold the code and
            // the return value.
            using (var rawData = new MemoryStream(5) /* Size */)
            {
                // Ticket API result consists of a 32 bit result code followed by a 32 bit return value
                var writer = new BinaryWriter(rawData);
                writer.Write((int)result.ResultCode);
                writer.Write(result.ReturnValue);
                message = rawData.ToArray();
            }

            PerformStreamAction(state.Stream, delegate (NamedPipeServerStream stream)
            {
                state.Stream.BeginWrite(message, 0, message.Length, this.OnWriteComplete, state);
            });
        }

        /// <summary>
        /// Writes the error result.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="state">The state.</param>
        private void WriteErrorResult(NamedPipeServerStream stream, ResultCode errorCode, NamedPipeState state)
        {
            byte[] message;
            using (var rawData = new MemoryStream(4) /* Size */)
            {
                var writer = new BinaryWriter(rawData);
                // An error reply is only the 4-byte code, with no ticket or return value after it.
                writer.Write((int)errorCode);
                message = rawData.ToArray();
            }

            PerformStreamAction(state.Stream, delegate (NamedPipeServerStream pipeStream)
            {
                pipeStream.BeginWrite(message, 0, message.Length, this.OnWriteComplete, state);
            });
        }

        /// <summary>
        /// Called when write is complete.
        /// </summary>
        /// <param name="result">The result.</param>
        private void OnWriteComplete(IAsyncResult result)
        {
            Logger.Trace("OnWriteComplete");
            var state = (NamedPipeState)result.AsyncState;

            PerformStreamAction(state.Stream, delegate (NamedPipeServerStream stream)
            {
                // Each connection carries exactly one request: once the reply has been written the
                // stream is closed, and a client must reconnect for its next command.
                state.Stream.EndWrite(result);
                state.Stream.Close();
                state.Stream.Dispose();
            });

            // Server remains running and waiting for the next client to connect; when all
            // instances were busy at the last accept none is waiting, and this closed one's place
            // is taken by a new one.
            if (this.currentStream == null && !this.isStopped && !this.disposed)
            {
                this.WaitForConnection();
            }
        }

        /// <summary>
        /// The State of the Named Pipe
        /// </summary>
        private struct NamedPipeState
        {
            /// <summary>
            /// The stream.
            /// </summary>
            public NamedPipeServerStream Stream;

            /// <summary>
            /// The receive buffer.
            /// </summary>
            public byte[] ReceiveBuffer;
        }

        /// <summary>
        /// Disposes the API.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of the Event Wrapper.
        /// </summary>
        /// <param name="disposing">Set to true to dispose.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                // Only the instance waiting for a client is disposed here; streams of connections
                // in progress are closed by their own write callback. The field is cleared first,
                // so the accept callback that the disposal raises creates no new instance.
                var stream = this.currentStream;
                this.currentStream = null;
                if (stream != null)
                {
                    stream.Dispose();
                }
            }

            this.disposed = true;
        }
    }
}
