/*
 * Runs a single shared TCP server that accepts incoming device connections, tracks them in a
 * UI-bound collection, pushes byte payloads to them and publishes its state through change
 * notifications. StartServer binds the listening socket, starts a self-renewing chain of
 * asynchronous accepts through acceptCallback, starts a ten-second disconnect poll and renders a
 * QR code of the address and port. Accepted sockets go into connectedDevices; UpdateConnectedList
 * drops those that IsConnected reports closed, and StopServer cancels the poll, closes the
 * listener and every device socket. Changes to connectedDevices from background threads are
 * marshalled through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Assemblies;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Diagnostics.Eventing.Reader;
using ZXing;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace LORRAVIA.Commands_Events
{
    public sealed class ServerSingleton : INotifyPropertyChanged
    {
        /// <summary>
        /// Built on first read of Instance; the default Lazy mode is thread-safe, so concurrent
        /// first reads still run the private constructor only once.
        /// </summary>
        private static readonly Lazy<ServerSingleton> lazy =
        new Lazy<ServerSingleton>(() => new ServerSingleton());

        public static ServerSingleton Instance { get { return lazy.Value; } }

        public static ManualResetEvent allDone = new ManualResetEvent(false);

        private Socket listener;
        /// <summary>
        /// Bound to the UI, so background callbacks add and remove entries through
        /// Application.Current.Dispatcher rather than directly.
        /// </summary>
        public ObservableCollection<ConnectionState> connectedDevices = new ObservableCollection<ConnectionState>();
        private string _stringStatus;
        private string _ip;
        private string _port;
        private bool _isListening;
        private BitmapImage _barcode;
        private int _sendProgress;
        /// <summary>
        /// Created up front so StopServer can cancel it even if StartServer never ran; StartServer
        /// replaces it with a fresh source on each successful start.
        /// </summary>
        CancellationTokenSource source = new CancellationTokenSource();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler to a local first so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Per-connection record: the accepted socket, a 256-byte receive buffer and text builder,
        /// and the display name and device type shown for it.
        /// </summary>
        public class ConnectionState
        {
            public Socket workSocket = null;
            public const int BufferSize = 256;
            public byte[] buffer = new byte[BufferSize];
            public StringBuilder sb = new StringBuilder();
            public string name { get; set; }
            public string deviceType { get; set; } 
        }

        public string StringStatus
        {
            get { return _stringStatus; }
            set { _stringStatus = value;
                NotifyPropertyChanged("StringStatus");
            }
        }
        public string IP
        {
            get { return _ip; }
            set { _ip = value;
                NotifyPropertyChanged("IP");
            }
        }
        public string Port
        {
            get { return _port; }
            set { _port = value;
                NotifyPropertyChanged("Port");
            }
        }
        public bool IsListening
        {
            get { return _isListening; }
            set { 
                _isListening = value;
                NotifyPropertyChanged("IsListening");
                NotifyPropertyChanged("NotIsListening");
            }
        }
        /// <summary>
        /// Mirror of IsListening; both setters raise both notifications so views bound to either
        /// stay in step.
        /// </summary>
        public bool NotIsListening
        {
            get { return !_isListening; }
            set { 
                _isListening = !value;
                NotifyPropertyChanged("IsListening");
                NotifyPropertyChanged("NotIsListening");
            }
        }
        public BitmapImage Barcode
        {
            get { return _barcode; }
            set { 
                _barcode = value;
                NotifyPropertyChanged("Barcode");
            }
        }
        public int SendProgress
        {
            get { return _sendProgress; }
            set
            {
                _sendProgress = value;
                NotifyPropertyChanged("SendProgress");
            }
        }

        /// <summary>
        /// Private so the only instance is the one built by the Lazy field; it fills in defaults at
        /// once, including a DNS lookup of the local host.
        /// </summary>
        private ServerSingleton()
        {
            InitializeDefaultServer();
        }
        /**************************
         * adds default values to the connection setup
         ***************************/
        public void InitializeDefaultServer()
        {
            StringStatus = "Not Listening";
            IsListening = false;

            // find the connection IP addr that is not mapped to IPV6
            IPHostEntry ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
            // Fallback when no IPv4 address is found: the first address the host reports, whatever
            // its family.
            IPAddress ipAddress = ipHostInfo.AddressList[0];
            foreach (IPAddress ip in ipHostInfo.AddressList)
            {
                // Picks the first IPv4 address in the host's list, so the value shown to users and
                // encoded in the QR code is dotted-quad where one exists.
                if (ip.AddressFamily == AddressFamily.InterNetwork && !ip.IsIPv4MappedToIPv6 && !ip.IsIPv6LinkLocal && !ip.IsIPv6Multicast && !ip.IsIPv6SiteLocal && !ip.IsIPv6Teredo)
                {
                    ipAddress = ip;
                    break;
                }
            }


            IP = ipAddress.ToString();
            Port = "1789";
        }
        public void StartServer()
        {
            try
            {
                // The socket binds every local interface; the IP property is only what is
                // advertised in the QR code and UI.
                var IP = IPAddress.Any;
                IPEndPoint localEndPoint;
                try
                {
                     // A non-numeric or overflowing Port throws in Int32.Parse and one outside 0
                     // to 65535 throws in the IPEndPoint constructor; both end here with the
                     // message in StringStatus.
                     localEndPoint = new IPEndPoint(IP, Int32.Parse(Port));
                }
                catch (Exception e)
                {
                    listener?.Close();
                    StringStatus = "Invalid Port number: " + e.Message;
                    IsListening = false;
                    return;
                }
                try
                {
                    listener = new Socket(IP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    listener.Bind(localEndPoint);
                    // Up to 50 connections may wait in the backlog before acceptCallback takes
                    // them.
                    listener.Listen(50);
                }
                catch (Exception e)
                {
                    listener?.Close();
                    StringStatus = "Ensure port is valid for your network configuration: " + e.Message;
                    IsListening = false;
                    return;
                }
                try
                {
                    // Only the first accept is queued here; each acceptCallback queues the next,
                    // so one pending accept exists at a time.
                    listener.BeginAccept(
                    new AsyncCallback(acceptCallback),
                    listener);
                }
                catch (Exception e)
                {
                    listener.Close();
                    StringStatus = "Unable to start accepting connections: " + e.Message;
                    IsListening = false;
                    return;
                }

                source = new CancellationTokenSource();
                // The task is not awaited: the first UpdateConnectedList runs before this returns,
                // then the loop continues every ten seconds until StopServer cancels the token.
                PeriodicPollDevices(new TimeSpan(0, 0, 10), source.Token);


                var writer = new BarcodeWriter();
                writer.Format = BarcodeFormat.QR_CODE;
                writer.Options = new ZXing.Common.EncodingOptions
                {
                    Height = 200,
                    Width = 200,
                    Margin = 0
                };
                // The QR code carries the advertised IP, a hyphen, then the port, so a scanning
                // device can split it to connect.
                var img = writer.Write(Instance.IP + "-" + Instance.Port);
                MemoryStream stream = new MemoryStream();
                img.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // Save leaves the stream positioned at its end, and BitmapImage reads from the
                // current position, so it must be rewound first.
                stream.Seek(0, SeekOrigin.Begin);
                image.StreamSource = stream;
                image.EndInit();
                Barcode = image;
                StringStatus = "Listening";
                IsListening = true;
            }
            catch (Exception e)
            {
                listener?.Close();
                StringStatus = "An error occured";
                IsListening = false;
            }
        }

        public void StopServer()
        {

            try
            {
                source.Cancel();
                // Closing the listener makes the pending accept's EndAccept throw
                // ObjectDisposedException, which acceptCallback treats as the end of the accept
                // chain.
                listener.Close();
                foreach (var cs in connectedDevices)
                {
                    cs.workSocket.Shutdown(SocketShutdown.Both);
                    cs.workSocket.Close();
                }
                connectedDevices.Clear();
                Barcode = new BitmapImage();
                StringStatus = "Not Listening";
                IsListening = false;
            }
            catch { 
                IsListening = false;
                listener?.Close();
                source.Cancel();
            }
        }

        public void SendSelected(byte[] data, Progress<int> progress)
        {
            try
            {
                foreach (var cs in connectedDevices)
                {
                    try
                    {
                        SendProgress = 0;
                        // 262144 bytes is 256 KiB per Send call; the socket's send buffer is sized
                        // to match.
                        int chunkSize = 262144;
                        cs.workSocket.SendBufferSize = chunkSize;
                        // Devices are served one after another with the same payload; a failure on
                        // one device is swallowed so the rest still receive it.
                        for (int i = 0; i <= data.Length; i += chunkSize)
                        {
                            cs.workSocket.Send(data, i, Math.Min(chunkSize, data.Length - i), SocketFlags.None);
                            // Adds 50 to the share of the payload sent so far scaled to 50; with a
                            // 524288-byte payload the first chunk gives floor(50 × 262144 /
                            // 524288) + 50 = 75. The explicit cast is needed because Progress<int>
                            // implements Report only through IProgress<int>.
                            SendProgress = (int)Math.Floor(50f * (i + chunkSize) / data.Length) + 50;
                            ((IProgress<int>)progress).Report(SendProgress);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        
        public void acceptCallback(IAsyncResult ar)
        {
            ConnectionState newDevice;
            // Get the socket that handles the client request.  
            try
            {
                newDevice = new ConnectionState();
                // The listener passed as state in BeginAccept completes the accept and yields the
                // connected client socket.
                Socket handler = ((Socket)ar.AsyncState).EndAccept(ar);
                // Create the state object.  
                newDevice.workSocket = handler;
                // The remote IP address is used as the device's display name; every accepted
                // connection is labelled with the same device type.
                newDevice.name = (newDevice.workSocket.RemoteEndPoint as IPEndPoint).Address.ToString() ;
                newDevice.deviceType = "HoloLens";
                System.Windows.Application.Current.Dispatcher.Invoke(() => // this is required to avoid binding conflicts with the UI thread
                {
                    connectedDevices.Add(newDevice);
                });

                // Accept next connection  
                listener.BeginAccept(
                    new AsyncCallback(acceptCallback),
                    listener);
            }
            catch (ObjectDisposedException e)
            {
            }
            catch (Exception e)
            {
                // Any other failure still queues a new accept so the server keeps taking
                // connections.
                listener.BeginAccept(
                new AsyncCallback(acceptCallback),
                listener);
            }

        }
        /// <summary>
        /// Task.Delay throws TaskCanceledException when the token is cancelled, so cancellation
        /// usually ends the loop mid-wait rather than at the while test.
        /// </summary>
        public async Task PeriodicPollDevices(TimeSpan interval, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                UpdateConnectedList();
                await Task.Delay(interval, cancellationToken);
            }
        }
        public void UpdateConnectedList()
        { // Polls connected devices for a disconnect, removing disconnected devices and closing their sockets
            try
            {
                // Iterates a copy so removing entries from connectedDevices inside the loop does
                // not break enumeration.
                foreach (var cs in connectedDevices.ToList())
                {
                    try
                    {
                        // Is connected clean check
                        if (!IsConnected(cs.workSocket))
                        {
                            cs.workSocket.Shutdown(SocketShutdown.Both);
                            cs.workSocket.Close();
                            var test = System.Windows.Application.Current.Dispatcher.Invoke(() => // this is required to avoid binding conflicts with the UI thread
                            {
                                return connectedDevices.Remove(cs);
                            });
                        }
                    }
                    catch
                    {
                        // Something went wrong, un-clean close the socket
                        try
                        {
                            // Closing may itself throw on a socket already broken; that is ignored
                            // so the entry is still removed below.
                            cs.workSocket.Close();
                        }
                        catch 
                        {

                        }
                        var test2 = System.Windows.Application.Current.Dispatcher.Invoke(() => // this is required to avoid binding conflicts with the UI thread
                        {
                            return connectedDevices.Remove(cs);
                        });

                    }
                }
            }
            catch (Exception e)
            {
            }
        }
        /**
            Helper function to determine if a device is connected to a given socket
        */
        public bool IsConnected(Socket socket)
        {
            try
            {
                // Poll reports readable when data is waiting or the peer has closed; readable with
                // no bytes available means a closed connection, so only that case returns false
                // besides a SocketException.
                return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (SocketException) { return false; }
        }
    }
}
