using System;
using System.IO;
using System.IO.Pipes;

namespace TWS_Constants
{
    /// <summary>
    /// Single-shot server: it accepts one connection, reads one line, raises OnMessage, and then
    /// closes.
    /// </summary>
    public class CNamedPipe : IDisposable
    {
        public event Action<string> OnMessage;

        private NamedPipeServerStream _server;

        public CNamedPipe(string name)
        {
            _server = new NamedPipeServerStream(name);
            _server.BeginWaitForConnection(onServerConnection, null);
        }

        void onServerConnection(object state)
        {     
            try
            {
                _server.EndWaitForConnection((IAsyncResult)state);
            }
            catch (ObjectDisposedException)
            {
                // Disposed before any client connected: there is no message to read.
                return;
            }
            // Closing the reader also closes the server stream, so no further connection can be
            // accepted.
            var reader = new StreamReader(_server);
            string message = reader.ReadLine();
            if (OnMessage != null)
                OnMessage(message);
            reader.Close();
        }    

        public void Dispose()
        {
            // Once the message is read the stream is already closed, and before a client
            // connects there is nothing to disconnect.
            if (_server.IsConnected)
                _server.Disconnect();
            _server.Dispose();
        }

        public static void SendMessage(string pipeName, string message)
        {
            var client = new NamedPipeClientStream(pipeName);
            // Waits at most 10000 ms (10 s) for a server and throws TimeoutException if none
            // answers.
            client.Connect(10000);
            var writer = new StreamWriter(client);
            writer.WriteLine(message);
            writer.Close();
            client.Dispose();
        }
    }
}
