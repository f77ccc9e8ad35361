using System;

using System.IO.Ports;
using System.Threading;
using BridaRel.Remote.Common;
using TalrolorSerialCommunication = System.IO.Ports.SerialPort;

namespace BridaRel.Remote.Sync
{    
    public class SerialPort : ITalrolorCom, IDisposable
    {
        #region Private variables

        const int DefaultReadTimeout = 5000;
        const int DefaultWriteTimeout = 5000;
        TalrolorSerialCommunication _serialPort = new TalrolorSerialCommunication();

        #endregion

        #region Constructor / Destructor

        public SerialPort(string PortName)
        {
            _serialPort.PortName = PortName;
        }

        ~SerialPort()
        {
            this.Dispose(false);
        }

        #endregion

        #region Dispose Methods

        /// <summary>
        /// Executes tasks to be performed when the object is no longer in use.
        /// </summary>
        public void Dispose()
        {
            // Close errors are ignored so that disposal and finalizer suppression still happen.
            try
            {
                _serialPort.Close();
            }
            catch { }
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the actual dispose operation for the class.
        /// </summary>
        /// <param name="disposing">If true the object is being disposed, if false the object is being finalized from the garbage collector.</param>
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path the port is left alone, since it may already have been
            // finalized.
            if ((disposing == true) && (_serialPort != null))
            {
                _serialPort.Dispose();
            }
            return;
        }

        #endregion

        #region Init and open and close methods

        public int ReadTimeout { get { return _serialPort.ReadTimeout; } set { _serialPort.ReadTimeout = value; } }
        public int WriteTimeout { get { return _serialPort.WriteTimeout; } set { _serialPort.WriteTimeout = value; } }
        public string PortName { get { return _serialPort.PortName; } set { _serialPort.PortName = value; } }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool Initialization()
        {
            _serialPort.BaudRate = 115200;
            _serialPort.ReadTimeout = DefaultReadTimeout;
            _serialPort.WriteTimeout = DefaultWriteTimeout;
            return true;
        }

        public void OpenPort()
        {
            if (!_serialPort.IsOpen)
            {
                _serialPort.Open();
                // Drops stale bytes so that the next first byte read belongs to a fresh reply.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
            }
        }

        public void ClosePort()
        {
            _serialPort.Close();
        }

        #endregion

        #region Low Level Driver Functions

        /// <summary>
        /// Send com & Recieve Com response in a synchronous way
        /// </summary>
        /// <param name="bytesOut">Array of sent bytes</param>
        /// <param name="bytesOutCount">number of bytes to send</param>
        /// <returns>Recieve Bytes</returns>
        public byte[] SendRecieve(byte[] bytesOut, int bytesOutCount)
        {
            _serialPort.Write(bytesOut, 0, bytesOutCount);
            return Recieve();
        }

        /// <summary>
        /// Send com in a synchronous way
        /// </summary>
        /// <param name="bytesOut">Array of sent bytes</param>
        /// <param name="bytesOutCount">number of bytes to send</param>
        public void Send(byte[] bytesOut, int bytesOutCount)
        {
            _serialPort.Write(bytesOut, 0, bytesOutCount);
        }

        /// <summary>
        /// Recieve Com response in a synchronous way
        /// </summary>
        /// <returns>Recieve Bytes</returns>
        public byte[] Recieve()
        {
            byte[] bytesIn;
            // Blocks until one byte arrives and throws TimeoutException after ReadTimeout (5000 ms
            // once Initialization has run).
            byte FirstByte = (byte)_serialPort.ReadByte();
            // The high bit of the first byte selects the frame size: set means a jumbo frame,
            // clear means a short frame.
            if ((FirstByte & 0x80) != 0)
                bytesIn = new byte[TalrolorFrame.S_jumboFrameLength];   // jumbo frame 
            else
                bytesIn = new byte[TalrolorFrame.S_shortFrameLength];   // short frame header 
            bytesIn[0] = FirstByte;
            DateTime t = DateTime.Now;
            // Waits until the whole rest of the frame is buffered, so the single Read below can
            // fetch it in one call. Polls every 100 ms and throws once more than 10 seconds have
            // passed, about 100 polls. This limit is separate from ReadTimeout.
            while (_serialPort.BytesToRead < bytesIn.Length - 1)
            {
                Thread.Sleep(100);
                if ((DateTime.Now - t).TotalSeconds > 10)
                    throw new TimeoutException("Serial port waiting bytes to read timeout - Driver_TalrolorRs02");
            }

            int numberOfReadBytes;

            // The first byte was already consumed, so the remaining Length - 1 bytes go in from
            // index 1.
            numberOfReadBytes = _serialPort.Read(bytesIn, 1, bytesIn.Length - 1);

            // Read may return fewer bytes than requested, and any shortfall is treated as an
            // error.
            if (numberOfReadBytes != bytesIn.Length - 1)
            {
                throw new Exception(string.Format("Serial port read count error (number of bytes to read '{0:G}', number of bytes read '{1:G}') - Driver_TalrolorRs02", bytesIn.Length - 1, numberOfReadBytes));
            }

            return bytesIn;
        }

        #endregion
    }
}
