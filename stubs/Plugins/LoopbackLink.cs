// Stand-in for the link to the line controller (the IComm plug-in "CommonCommunicationDll" and the
// controller behind it): a text link on a loopback TCP port. A client sends one cell number a
// line as its trigger and gets back one line "CellId,Quality,ColorClass,NgType" a finished cell.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FennoTor.Halcon;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Framework.Comm;
using FennoTor.Halcon.Utility.Logging;

namespace StandInPlugins
{
    /// <summary>
    /// Listens on CommConfig.LocIP and LocPort. Triggers are handled one after another on the
    /// thread of the client that sent them.
    /// </summary>
    [Export(typeof(IComm))]
    public class LoopbackLink : IComm
    {
        private TcpListener _listener;

        /// <summary>
        /// Writers of the connected clients; results and signals go to each of them.
        /// </summary>
        private readonly List<StreamWriter> _clients = new List<StreamWriter>();

        public string DisplayName => "CommonCommunicationDll";

        public bool IsCommOn { get; set; }

        public event GetTriggerEventHandler OnTrigger;

        /// <summary>
        /// UseNewComm mode does not subscribe the trigger, so the link hands it to the core itself.
        /// </summary>
        public void Init()
        {
            OnTrigger += CoreManager.Instance.Process;
        }

        /// <summary>
        /// Takes the address and port from the config file beside the program unless they are
        /// already set, starts listening and writes back every finished front cell.
        /// </summary>
        public bool OpenComm()
        {
            if (IsCommOn) return true;
            try
            {
                if (string.IsNullOrEmpty(CommConfig.LocPort)) CommConfig.LoadConfig();
                _listener = new TcpListener(IPAddress.Parse(CommConfig.LocIP), int.Parse(CommConfig.LocPort));
                _listener.Start();
            }
            catch (Exception e)
            {
                Log.Error($"Link: cannot listen on {CommConfig.LocIP}:{CommConfig.LocPort}: {e.Message}");
                return false;
            }
            CoreManager.Instance.OnFrontProcessFinished += OnFrontProcessFinished;
            new Thread(Accept) { IsBackground = true }.Start(_listener);
            IsCommOn = true;
            Log.Info($"Link listening on {CommConfig.LocIP}:{CommConfig.LocPort}");
            return true;
        }

        public bool CloseComm()
        {
            if (!IsCommOn) return true;
            CoreManager.Instance.OnFrontProcessFinished -= OnFrontProcessFinished;
            _listener.Stop();
            lock (_clients)
            {
                foreach (StreamWriter client in _clients) client.Dispose();
                _clients.Clear();
            }
            IsCommOn = false;
            return true;
        }

        public void SendPhotoCompletionSignal()
        {
            Write("PhotoFinished");
        }

        private void Accept(object listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = ((TcpListener)listener).AcceptTcpClient();
                    new Thread(Serve) { IsBackground = true }.Start(client);
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// Raises OnTrigger(Front, number) for each line that holds a number.
        /// </summary>
        private void Serve(object state)
        {
            NetworkStream stream = ((TcpClient)state).GetStream();
            StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            lock (_clients) _clients.Add(writer);
            try
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (int.TryParse(line.Trim(), out int id))
                        {
                            Log.Debug($"Link trigger {id}");
                            OnTrigger?.Invoke(SorterSender.Front, id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The client went away or the link was closed.
                Log.Debug("Link client closed: " + e.Message);
            }
            lock (_clients) _clients.Remove(writer);
            ((TcpClient)state).Close();
        }

        private void OnFrontProcessFinished(Cell cell, AutoResetEvent[] autoEvents, int autoEventsIndex)
        {
            Write($"{cell.CellId},{cell.Quality},{cell.ColorClass},{cell.NgType}");
            autoEvents[autoEventsIndex].Set();
        }

        private void Write(string line)
        {
            lock (_clients)
            {
                foreach (StreamWriter client in _clients)
                {
                    try
                    {
                        client.WriteLine(line);
                    }
                    catch (Exception e)
                    {
                        Log.Error("Link: " + e.Message);
                    }
                }
            }
        }
    }
}
