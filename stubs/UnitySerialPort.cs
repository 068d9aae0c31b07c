// Replacement for outside code (the UnitySerialPort component): written from its callers in
// RainPOW, on System.IO.Ports. Received lines go to OnDataReceived on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

public class UnitySerialPort : MonoBehaviour
{
    public List<string> comPorts = new List<string>();
    public string scanStatus;
    public SerialPort SerialPort;
    public string ComPort { get; set; }
    public string RawData { get; private set; }

    private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    // The port whose device went away; its reader thread or a failed write sets it.
    private volatile SerialPort lostPort;

    public void PopulateComPorts()
    {
        comPorts = SerialPort.GetPortNames().ToList();
        if (OperatingSystem.IsLinux())
        {
            // USB serial devices, and links to them, that GetPortNames does not list.
            foreach (string path in Directory.GetFiles("/dev", "ttyACM*").Concat(Directory.GetFiles("/dev", "ttyUSB*")).Order())
            {
                if (!comPorts.Contains(path)) comPorts.Add(path);
            }
        }
        scanStatus = "Complete";
    }

    public void OpenSerialPort()
    {
        SerialPort port = new SerialPort(ComPort);
        // A write to a device that just went away would otherwise wait forever.
        port.WriteTimeout = 1000;
        SerialPort = port;
        try
        {
            port.Open();
        }
        catch (Exception e)
        {
            Debug.Log("Cannot open " + ComPort + ": " + e.Message);
            return;
        }
        new Thread(() => Read(port)) { IsBackground = true }.Start();
    }

    private void Read(SerialPort port)
    {
        List<byte> line = new List<byte>();
        byte[] buffer = new byte[1024];
        try
        {
            while (true)
            {
                int n = port.BaseStream.Read(buffer, 0, buffer.Length);
                if (n == 0) break;
                for (int i = 0; i < n; i++)
                {
                    if (buffer[i] != '\n')
                    {
                        line.Add(buffer[i]);
                        continue;
                    }
                    lines.Enqueue(Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r'));
                    line.Clear();
                }
            }
        }
        catch (Exception)
        {
            // Closing the port on purpose ends the read the same way; Update only acts on the
            // current port while it is still open.
        }
        lostPort = port;
    }

    public void Update()
    {
        if (SerialPort != null && SerialPort == lostPort && SerialPort.IsOpen)
        {
            // Close blocks on a write left pending to the vanished device, so it runs aside and
            // a new closed port takes its place.
            SerialPort lost = SerialPort;
            SerialPort = new SerialPort(ComPort);
            Task.Run(lost.Close);
            Debug.Log("Serial port lost: " + ComPort);
        }
        while (lines.TryDequeue(out string data))
        {
            RawData = data;
            gameObject.SendMessage("OnDataReceived");
        }
    }

    public void SendSerialDataAsLine(string data)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(data + "\n");
        SendSerialByteArray(bytes, 0, bytes.Length);
    }

    public void SendSerialByteArray(byte[] data, int offset, int count)
    {
        SerialPort port = SerialPort;
        if (port == null || !port.IsOpen || port == lostPort) return;
        try
        {
            port.Write(data, offset, count);
        }
        catch (Exception)
        {
            lostPort = port;
        }
    }

    public void OnApplicationQuit()
    {
        if (SerialPort != null && SerialPort.IsOpen && SerialPort != lostPort) SerialPort.Close();
    }
}
