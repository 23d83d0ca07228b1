// Stand-in for the maker's Clients.LocalChanel (named-pipe client to the local display app), written from this project's callers; Mono on Linux has no Windows named pipes, so each message goes as one JSON line appended to a file.
using System;
using System.Collections.Generic;
using System.IO;
using Clients.LocalChanel.Interfaces;
using Newtonsoft.Json;

namespace Clients.LocalChanel.Interfaces
{
    public interface IPipeClient
    {
        void StartClient();
        void SendMessage(object message);
    }
}

namespace Clients.LocalChanel
{
    public class PipeClient : IPipeClient
    {
        public string FilePath { get; }
        public bool Started { get; private set; }
        // Every line sent, in order.
        public List<string> Sent { get; } = new List<string>();

        public PipeClient(string filePath = null) =>
            FilePath = filePath ?? Path.Combine(Path.GetTempPath(), "bravanex-pipe.jsonl");

        public void StartClient()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            Started = true;
        }

        public void SendMessage(object message)
        {
            if (!Started) throw new InvalidOperationException("Pipe client is not started");
            var line = JsonConvert.SerializeObject(message);
            lock (Sent)
            {
                File.AppendAllText(FilePath, line + "\n");
                Sent.Add(line);
            }
        }
    }
}
