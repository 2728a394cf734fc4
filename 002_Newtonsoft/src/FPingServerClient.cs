using System;
using System.Net.Sockets;
using System.Threading;
using System.IO;

/// <summary>A basic helper class that connects to the
/// PingPongNetworkServer on a separate thread, and continuously
/// delivers ping requests to it.
/// 
/// This is meant to be a server diagnosis tool, as the server reports
/// how quickly it can process the requests internally.  
/// </summary>
public class FPingServerClient
{
    protected const int            cPacketLength  = (sizeof(ulong));

    protected Thread               mThread;

    protected volatile bool        mStopWorker           = false;

    protected EventWaitHandle  mStopHandle           = new EventWaitHandle(false, EventResetMode.ManualReset);

    private volatile TcpClient mTcpClient;

    /// <summary>Builds and automatically runs the ping client on a separate thread</summary>
    /// <param name="hostname">Hostname of server</param>
    /// <param name="port">Port of server</param>
    public FPingServerClient(string hostname, int port)
    {
        mThread = new Thread(() => PingWorker(hostname, port));
        mThread.Start();
    }

    /// <summary>Requests that the PingClient's worker be stopped, and waits for it to break.</summary>
    public void Stop()
    {
        mStopWorker = true;
        mStopHandle.Set();
        TcpClient client = mTcpClient;
        if (client != null)
        {
            client.Close();
        }
        mThread.Join();
    }

    /// <summary>Main worker thread for the client.  Handles all network communication with the server.</summary>
    /// <param name="hostname">Hostname of server</param>
    /// <param name="port">Port of server</param>
    public void PingWorker(string hostname, int port)
    {
        TcpClient tcpClient = null;

        while (!mStopWorker)
        {
            try
            {
                FCoreUtil.Log("Connecting to ping server: " + hostname + ":" + port);
                if (tcpClient != null)
                {
                    tcpClient.Close();
                }
                tcpClient = new TcpClient(hostname, port);
                mTcpClient = tcpClient;
                if (mStopWorker)
                {
                    break;
                }

                DoPing(tcpClient);
            }
            catch (Exception e)
            {
                FCoreUtil.Log("Ping client exception: " + e);
                mStopHandle.WaitOne(2000); // Delay time between attempts
            }
        }

        if (tcpClient != null)
        {
            tcpClient.Close();
        }

        FCoreUtil.Log("Ping client stopped");
    }

    /// <summary>When a connection to the ping server is succesfully made, this executes all the ping/pong logic.</summary>
    /// <param name="tcpClient">The connected tcp client to ping</param>
    public void DoPing(TcpClient tcpClient)
    {
        byte[] buffer = new byte[cPacketLength];
        MemoryStream stream = new MemoryStream(buffer);
        FBinWriter writer = new FBinWriter(stream);
        FBinReader reader = new FBinReader(stream);

        while (!mStopWorker)
        {
            // Send ping with timestamp
            writer.Write(DateTime.UtcNow);
            tcpClient.GetStream().Write(buffer, 0, cPacketLength);
            stream.Position = 0;
            
            // Wait for pong packet
            for (int i = cPacketLength; i > 0 && !mStopWorker; )
            {
                int b = tcpClient.GetStream().Read(buffer, cPacketLength-i, i);
                if (b == 0)
                {
                    throw new Exception("Ping packet was cut off");
                }

                i -= b;
            }

            DateTime timePing = reader.ReadDateTime();
            FCoreUtil.Log("External ping ms: " + (DateTime.UtcNow - timePing).TotalMilliseconds);

            // Wait a bit before sending another ping
            stream.Position = 0;
            mStopHandle.WaitOne(2000); // Delay time between ping tests
        }
    }
}
