using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace AccessControlLibrary.Depricated
{
    /// <summary>
    /// Reads card frames from a serial reader. Bytes are buffered across DataReceived events until
    /// the buffer starts with 02 and ends with 03; the XOR checksum is then checked and the card ID
    /// raised.
    /// </summary>
    public class CardReader
    {
        /// <summary>
        /// Holds a partial frame between DataReceived events.
        /// </summary>
        private List<byte> savedBytes = new List<byte>();
        private SerialPort serialPort;
        public delegate void CardReaderErrorEventHandler(string e);
        public delegate void CardReaderDataEventHandler(Dictionary<string, string> e);
        public event CardReaderErrorEventHandler OnCardReaderError;
        public event CardReaderDataEventHandler OnCardReaderDataReceived;

        public string ComPort { get; set; }
        public int BaudRate { get; set; }
        
        /// <summary>
        /// Counts DataReceived events since the last complete frame.
        /// </summary>
        private int retries = 0;

        #region Core Functions
        public CardReader() { }

        public CardReader(String port, int baud)
        {
            ComPort = port;
            BaudRate = baud;
            // The port opens here; a failure is not reported, as the result of InitialiseReader is
            // dropped.
            InitialiseReader(ComPort, BaudRate);
        }

        /// <summary>
        /// Set up the com port for the CardReader
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baud"></param>
        /// <returns></returns>
        public Boolean InitialiseReader(String port, int baud)
        {
            //convert defaults to variables
            ComPort = port;
            BaudRate = baud;

            try
            {
                // Closing first frees the COM port so a new SerialPort can open the same name.
                if (serialPort != null && serialPort.IsOpen)
                {
                    serialPort.Close();
                }

                serialPort = new SerialPort(ComPort, BaudRate);
                serialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                serialPort.ErrorReceived += new SerialErrorReceivedEventHandler(SerialPort_ErrorReceived);
                serialPort.Open();
                
                return true;
            }
            catch
            {
                // when failed
                return false;
            }
        }

        /// <summary>
        /// Manually desposes of the cardreader and the associated drivers
        /// </summary>
        public void Dispose()
        {
            if (serialPort != null && serialPort.IsOpen)
            {
                serialPort.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
                serialPort.ErrorReceived -= new SerialErrorReceivedEventHandler(SerialPort_ErrorReceived);
                serialPort.Close();
            }
        }

        /// <summary>
        /// If a serial error is received. We can't help processing this error
        /// is sent via callback.
        /// </summary>
        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            this.OnCardReaderError?.Invoke("Serial Port Error Received");
        }

        /// <summary>
        /// If the serial port received bytes, this method is triggered. With the recieved bytes passed in via
        /// the arguments. As all cardreader interactions are synchronous, if something comes in we need to 
        /// parse it and respond accordingly.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // SerialPort raises this on a worker thread, so the card events below fire on that
            // thread too.
            if (serialPort.BytesToRead > 0)
            {
                //build the byte array
                Byte[] data = new Byte[serialPort.BytesToRead];
                serialPort.Read(data, 0, data.Length);

                savedBytes.AddRange(data);
                retries++;

                if ((savedBytes.First() == 0x02) && (savedBytes.Last() == 0x03))
                {
                    // Tokens are the bytes in hex between the start and end markers, so data bytes
                    // of 02 or 03 stay; the last token is the checksum.
                    String[] bytesAsString = ByteArrayToString(savedBytes.Skip(1).Take(savedBytes.Count - 2).ToArray()).Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    int checksum = 0;
                    // XOR of every token but the checksum. Unlike the controller frames, the 02
                    // start byte is not included.
                    for (int i = 0; i < bytesAsString.Length - 1; i++)
                    {
                        checksum = checksum ^ Convert.ToInt32(bytesAsString[i], 16);
                    }

                    if (checksum.ToString("X2") == bytesAsString.Last())
                    {
                        // Tokens 3 to 5 form a 24-bit ID, high byte first: 00 12 34 gives 4660.
                        int cardId = Convert.ToInt32(bytesAsString[3] + bytesAsString[4] + bytesAsString[5], 16);
                        // RawData lists the bytes in decimal, since string.Join uses
                        // byte.ToString.
                        this.OnCardReaderDataReceived?.Invoke(new Dictionary<String, String>
                        {
                            { "RawData", string.Join(" ", savedBytes) }, 
                            { "CardId", cardId.ToString() }
                        });
                    }
                    else { this.OnCardReaderError?.Invoke("Incorrect Checksum"); }

                    savedBytes.Clear();
                    retries = 0;
                }

                // After five events without a complete frame, the buffer is dropped and an error
                // raised.
                if (retries > 4)
                {
                    savedBytes.Clear();
                    retries = 0;
                    this.OnCardReaderError?.Invoke("Too Many Retries");
                }
            }
        }

        /// <summary>
        /// Returns a human readable version of the byte array
        /// </summary>
        private static String ByteArrayToString(byte[] ba)
        {
            // Each byte becomes two uppercase hex digits and a space, so 02 1A gives "02 1A ". The
            // X2 format lets the checksum compare as text.
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:X2} ", b);
            return hex.ToString();
        }
        #endregion
    }
}
