// Stand-in for the native engine object behind an FFEngine pointer: a source is a file path,
// opening it answers what the file system says, a started engine reads the file in chunks and
// hands each chunk as a packet to its outgoing clients and its file sink, then reports end of
// file. There is no decoder, so no frame and no audio is ever produced.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

internal class StubEngine
{
    // Event kind and message codes as the wrapper reads them (FFMessageType order)
    const int MessageEvent = 0;
    const int ConnectionFailed = 0, EndOfFile = 1, FileSinkError = 3;
    const int PacketSize = 64 * 1024;

    public Action<int, int> Callback;
    public volatile bool Paused;
    public bool OptimizeSeek;
    public double SeekTime = -1;
    public uint MaxPackets = 100;
    public string Source;

    readonly string _name;
    readonly List<Outgoing> _clients = new List<Outgoing>();
    volatile bool _open, _running, _ended;
    Thread _reader;
    FileStream _sink;

    public StubEngine(string name) { _name = name; }

    public bool IsOpen => _open;
    public bool IsSaving { get { lock (_clients) return _sink != null; } }

    public bool Open(string url)
    {
        Close();
        Source = url;
        _open = File.Exists(url);
        if (!_open) Raise(ConnectionFailed);
        return _open;
    }

    public bool Start()
    {
        if (!_open && Source != null) Open(Source);
        if (!_open) return false;
        if (_reader == null)
        {
            _running = true;
            _ended = false;
            _reader = new Thread(_ReadSource) { IsBackground = true, Name = _name };
            _reader.Start();
        }
        return true;
    }

    void _ReadSource()
    {
        using (var file = File.OpenRead(Source))
        {
            var buffer = new byte[PacketSize];
            int n;
            while (_running && (n = file.Read(buffer, 0, buffer.Length)) > 0)
            {
                while (Paused && _running) Thread.Sleep(10);
                var packet = new byte[n];
                Buffer.BlockCopy(buffer, 0, packet, 0, n);
                Push(packet);
            }
        }
        if (_running)
        {
            _ended = true;
            Raise(EndOfFile);
        }
    }

    public void Push(byte[] packet)
    {
        lock (_clients)
        {
            foreach (var client in _clients) client.Add(packet, MaxPackets);
            _sink?.Write(packet, 0, packet.Length);
        }
    }

    public int ReadFrame(ref int status)
    {
        status = 0;
        return _ended ? -1 : 0;
    }

    public void Stop()
    {
        _running = false;
        var reader = _reader;
        if (reader != null && reader != Thread.CurrentThread) reader.Join();
        _reader = null;
    }

    public void Close()
    {
        Stop();
        StopSave();
        _open = false;
    }

    public void Flush()
    {
        lock (_clients) foreach (var client in _clients) client.Clear();
    }

    public void Save(string fileName)
    {
        StopSave();
        try
        {
            lock (_clients) _sink = new FileStream(fileName, FileMode.Create, FileAccess.Write);
        }
        catch (Exception)
        {
            Raise(FileSinkError);
        }
    }

    public void StopSave()
    {
        lock (_clients)
        {
            _sink?.Dispose();
            _sink = null;
        }
    }

    public Outgoing AddClient()
    {
        var client = new Outgoing();
        lock (_clients) _clients.Add(client);
        return client;
    }

    public void RemoveClient(Outgoing client)
    {
        lock (_clients) _clients.Remove(client);
    }

    void Raise(int message)
    {
        Callback?.Invoke(MessageEvent, message);
    }

    internal class Outgoing
    {
        readonly Queue<byte[]> _packets = new Queue<byte[]>();

        public void Add(byte[] packet, uint max)
        {
            lock (_packets)
            {
                while (max > 0 && _packets.Count >= max) _packets.Dequeue();
                _packets.Enqueue(packet);
            }
        }

        public byte[] Next()
        {
            lock (_packets) return _packets.Count > 0 ? _packets.Dequeue() : null;
        }

        public void Clear()
        {
            lock (_packets) _packets.Clear();
        }
    }
}
