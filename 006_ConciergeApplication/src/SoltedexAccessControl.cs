/*
 * Builds fixed-length binary command frames for two device kinds, a thermostat and an RS485
 * gateway, and sends them over TCP, reporting results only through static events. The nested
 * builder classes each return a Payload holding the frame, its device kind and a readable
 * description. SendControl passes that to SendTcpMessage, which connects, writes the frame, reads
 * one reply and closes the connection. The sender is async void, so callers cannot await it. They
 * must subscribe to OnResponse, the device-specific response events or OnError before sending.
 * Apart from event subscriptions, no state is kept between calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Reflection;
using System.Net;
using VelraVia;

using System.Net.NetworkInformation;

namespace ConciergeApplication
{
    public static class SoltedexAccessControl
    {
        /// <summary>
        /// Raised after every send with the reply decoded as ASCII as the sender and a Payload
        /// carrying only the description. On failure it is raised with both sender and arguments
        /// null, so handlers must allow for null.
        /// </summary>
        public static event EventHandler<SoltedexEventArgs<Payload>> OnResponse;
        /// <summary>
        /// Raised for gateway frames only, with a sender string such as
        /// "ORC_Gateway_RS485{ZigBeeReadPanId}&lt;OK&gt;" and a Payload whose Data holds the reply
        /// bytes rather than the sent frame.
        /// </summary>
        public static event EventHandler<SoltedexEventArgs<Payload>> OnOrcGatewayRS485_Response;
        /// <summary>
        /// Raised for frames tagged ControlItem.Thermostat_R3900. The sender ends in &lt;OK&gt;
        /// when reply bytes arrived and in &lt;NO RESPONSE&gt; when the read returned zero bytes.
        /// </summary>
        public static event EventHandler<SoltedexEventArgs<Payload>> OnThermostatR9300_Response;
        /// <summary>
        /// Raised only when a send that carries a control kind fails, with the exception message as
        /// Item.
        /// </summary>
        public static event EventHandler<SoltedexEventArgs<string>> OnError;

        public static void SendControl(IPEndPoint remoteEndPoint, Payload function)
        {
            // Passes the description and control kind along so the reply can be routed to the
            // matching device-specific event.
            SendTcpMessage(remoteEndPoint.Address, remoteEndPoint.Port, function.Data, function.Description, function.ControlFunction);
        }
        public static void SendControl(IPEndPoint remoteEndPoint, byte[] data)
        {
            // Raw bytes carry no control kind, so a reply to them raises only OnResponse, and a
            // failure raises no OnError.
            SendTcpMessage(remoteEndPoint.Address, remoteEndPoint.Port, data);
        }

        /// <summary>
        /// Runs synchronously up to its first await, so the connect wait below blocks the caller
        /// for up to one second before SendControl returns.
        /// </summary>
        private static async void SendTcpMessage(IPAddress ip, int port, byte[] byteMessage, string description = null, ControlItem? control = null)
        {
            try
            {
                var client = new System.Net.Sockets.TcpClient();
                // Waits at most 1000 ms for the connection, and a timeout throws into the catch
                // block below. A refused connection also ends up there, because Wait rethrows the
                // task's failure as an AggregateException.
                if (!client.ConnectAsync(ip, port).Wait(1000))
                {
                    throw new Exception("Failed to connect.");
                }
                System.Net.Sockets.NetworkStream nwStream = client.GetStream();

                byte[] data = byteMessage;
                await nwStream.WriteAsync(data, 0, data.Length);

                // Uses a 128-byte reply buffer that is read once. A longer reply, or one split
                // across several segments, yields only what the first read returns.
                data = new byte[128];
                string responseData = string.Empty;
                // ReadAsync returns 0 when the peer closes without sending anything, which selects
                // the <NO RESPONSE> branch below.
                int bytes = await nwStream.ReadAsync(data, 0, data.Length);

                client.Close();

                // Copies only the bytes actually read, so Data in the raised events has exactly
                // the reply length.
                byte[] _data = new byte[bytes];
                for (int i = 0; i < bytes; i++)
                {
                    _data[i] = data[i];
                }
                responseData = System.Text.Encoding.ASCII.GetString(_data, 0, bytes);

                // Invoke Response Event......
                OnResponse?.Invoke(responseData, new SoltedexEventArgs<Payload>(new Payload { Description = description }));

                if (_data.Length > 0)
                {
                    // The control is null for raw-byte sends, and those replies stop after
                    // OnResponse.
                    if (control != null)
                    {
                        switch (control)
                        {
                            case ControlItem.Thermostat_R3900:
                                // The sender string joins the enum name, the description and the
                                // outcome. For example, address bytes 0x12, 0x34 give
                                // "Thermostat_R3900{GetAllReadings[18|52]}<OK>", because
                                // string.Join prints bytes in decimal.
                                OnThermostatR9300_Response?.Invoke(control + "{" + description + "}" + "<OK>", new SoltedexEventArgs<Payload>(new Payload { ControlFunction = (ControlItem)control, Data = _data, Description = description }));
                                break;
                            case ControlItem.ORC_Gateway_RS485:
                                OnOrcGatewayRS485_Response?.Invoke(control + "{" + description + "}" + "<OK>", new SoltedexEventArgs<Payload>(new Payload { ControlFunction = (ControlItem)control, Data = _data, Description = description }));
                                break;
                        }
                    }
                }
                else if (control != null)
                {
                    switch (control)
                    {
                        case ControlItem.Thermostat_R3900:
                            OnThermostatR9300_Response?.Invoke(control + "{" + description + "}" + "<NO RESPONSE>", new SoltedexEventArgs<Payload>(new Payload { ControlFunction = (ControlItem)control, Data = _data, Description = description }));
                            break;
                        case ControlItem.ORC_Gateway_RS485:
                            OnOrcGatewayRS485_Response?.Invoke(control + "{" + description + "}" + "<NO RESPONSE>", new SoltedexEventArgs<Payload>(new Payload { ControlFunction = (ControlItem)control, Data = _data, Description = description }));
                            break;
                    }
                }


            }
            catch (Exception e)
            {
                // Logs the exception before notifying listeners, so a failure is recorded even
                // when no handler is subscribed.
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), e);

                OnResponse?.Invoke(null, null);
                // For a null control no case matches, so OnError is skipped.
                switch (control)
                {
                    case ControlItem.Thermostat_R3900:
                        OnError?.Invoke(control + "{" + description + "}" + "<ERROR>", new SoltedexEventArgs<string>(e.Message));
                        break;
                    case ControlItem.ORC_Gateway_RS485:
                        OnError?.Invoke(control + "{" + description + "}" + "<ERROR>", new SoltedexEventArgs<string>(e.Message));
                        break;
                }

            }
        }

        /// <summary>
        /// Carries one frame with its device kind and description. The same type is reused inside
        /// event arguments, where Data holds the reply bytes instead.
        /// </summary>
        public class Payload
        {
            public Payload() { }
            public Payload(ControlItem controlFunction, byte[] data, string description)
            {
                this.ControlFunction = controlFunction;
                this.Data = data;
                this.Description = description;
            }

            public string Description { get; set; }
            public ControlItem ControlFunction { get; set; }
            public byte[] Data { get; set; }
        }
        // Specific Payload Functions............

        public static class Thermostat_R9300
        {
            /// <summary>
            /// Sums every byte modulo 256, and the AND with 0xFF leaves that sum unchanged before
            /// the XOR with 0xA5. Callers invoke it while the last byte is still 0, so the sum
            /// covers the seven leading bytes. For example, A0 34 12 followed by zeros sums to
            /// 0xE6, and 0xE6 XOR 0xA5 gives 0x43.
            /// </summary>
            private static byte CalculateChecksumTS(byte[] msg)
            {
                byte checksum = 0xFF;

                byte sum = 0x00;

                int i = 0;

                sum = 0;

                for (i = 0; i < msg.Length; i++)
                {
                    sum = (byte)(sum + msg[i]);

                }
                checksum = (byte)(checksum & sum);
                checksum = (byte)(checksum ^ 0xA5);
                return checksum;
            }

            // Command 0xA0 Get temperature and other information
            public static Payload GetAllReadings(byte[] DeviceAddress)
            {
                // Layout is the command at index 0, the address at indices 1–2, parameters at 3–6
                // and the checksum at 7.
                byte[] commandbytes = { 0xA0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                // The address bytes are stored reversed, with DeviceAddress[1] at index 1 and
                // DeviceAddress[0] at index 2. With any other address length, the frame keeps a
                // zero address and zero checksum and is still returned.
                if (DeviceAddress.Length == 2)
                {
                    commandbytes[1] = DeviceAddress[1];
                    commandbytes[2] = DeviceAddress[0];
                    commandbytes[commandbytes.Length - 1] = CalculateChecksumTS(commandbytes);
                }

                return new Payload(ControlItem.Thermostat_R3900, commandbytes, $"GetAllReadings[{string.Join("|", DeviceAddress)}]");
            }

            // Command 0xA9 Adjust / get temperature
            public static Payload AdjustTemperature(byte[] DeviceAddress, int temp)
            {
                // (byte)temp keeps only the low 8 bits, so 300 becomes 44. The value sits at index
                // 6 even when the address check fails.
                byte[] commandbytes = { 0xA9, 0x00, 0x00, 0x00, 0x00, 0x00, (byte)temp, 0x00 };
                if (DeviceAddress.Length == 2)
                {
                    commandbytes[1] = DeviceAddress[1];
                    commandbytes[2] = DeviceAddress[0];
                    commandbytes[commandbytes.Length - 1] = CalculateChecksumTS(commandbytes);
                }

                return new Payload(ControlItem.Thermostat_R3900, commandbytes, $"AdjustTemperature[{string.Join("|", DeviceAddress)}][{temp}]");
            }

            // Command 0xA2 Adjust sensor type
            public static Payload SensorType(byte[] DeviceAddress, int sensortype)
            {
                // The sensor type goes to index 3 when the array is built, so it is present even
                // when the address is not two bytes long.
                byte[] commandbytes = { 0xA2, 0x00, 0x00, (byte)sensortype, 0x00, 0x00, 0x00, 0x00 };
                if (DeviceAddress.Length == 2)
                {
                    commandbytes[1] = DeviceAddress[1];
                    commandbytes[2] = DeviceAddress[0];
                    commandbytes[commandbytes.Length - 1] = CalculateChecksumTS(commandbytes);
                }

                return new Payload(ControlItem.Thermostat_R3900, commandbytes, $"SensorType[{string.Join("|", DeviceAddress)}][{sensortype}]");
            }

            // Command 0xA3 Adjust valve control
            public static Payload ValveControl(byte[] DeviceAddress, int valvecontrol)
            {
                byte[] commandbytes = { 0xA3, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                if (DeviceAddress.Length == 2)
                {
                    commandbytes[1] = DeviceAddress[1];
                    commandbytes[2] = DeviceAddress[0];
                    // The value is shifted left two bits, so 1 gives 0x04 and 3 gives 0x0C, and
                    // the cast drops bits beyond the eighth.
                    commandbytes[3] = (byte)(valvecontrol << 2);
                    commandbytes[commandbytes.Length - 1] = CalculateChecksumTS(commandbytes);
                }

                return new Payload(ControlItem.Thermostat_R3900, commandbytes, $"ValveControl[{string.Join("|", DeviceAddress)}][{valvecontrol}]");
            }

            // Command 0xA4 Power Control
            public static Payload PowerControl(byte[] DeviceAddress, int powercontrol)
            {
                byte[] commandbytes = { 0xA4, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                if (DeviceAddress.Length == 2)
                {
                    commandbytes[1] = DeviceAddress[1];
                    commandbytes[2] = DeviceAddress[0];
                    // The value is shifted left four bits into the high nibble, so 1 gives 0x10.
                    commandbytes[3] = (byte)(powercontrol << 4);
                    commandbytes[commandbytes.Length - 1] = CalculateChecksumTS(commandbytes);
                }

                return new Payload(ControlItem.Thermostat_R3900, commandbytes, $"PowerControl[{string.Join("|", DeviceAddress)}][{powercontrol}]");
            }

            // Command 0xA5 Panel Lock
            public static Payload PanelLock(byte[] DeviceAddress, int lockmark, int lockpanel)
            {
                byte[] commandbytes = { 0xA5, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                if (DeviceAddress.Length == 2)
                {
                    commandbytes[1] = DeviceAddress[1];
                    commandbytes[2] = DeviceAddress[0];
                    // lockmark is shifted left five bits, so 1 gives 0x20 and only values 0–7 fit
                    // without loss. lockpanel goes to index 4 unshifted.
                    commandbytes[3] = (byte)(lockmark << 5);
                    commandbytes[4] = (byte)lockpanel;
                    commandbytes[commandbytes.Length - 1] = CalculateChecksumTS(commandbytes);
                }

                return new Payload(ControlItem.Thermostat_R3900, commandbytes, $"PanelLock[{string.Join("|", DeviceAddress)}][{lockmark}][{lockpanel}]");
            }

            // Command 0xAA Adjust time
            public static Payload AdjustTime(byte[] DeviceAddress, DateTime time)
            {
                // Second, minute, hour and day of week fill indices 3–6, and DayOfWeek counts
                // Sunday as 0 through Saturday as 6. The description uses time.ToString, which
                // follows the current culture.
                byte[] commandbytes = { 0xAA, 0x00, 0x00, (byte)time.Second, (byte)time.Minute, (byte)time.Hour, (byte)time.DayOfWeek, 0x00 };
                if (DeviceAddress.Length == 2)
                {
                    commandbytes[1] = DeviceAddress[1];
                    commandbytes[2] = DeviceAddress[0];
                    commandbytes[commandbytes.Length - 1] = CalculateChecksumTS(commandbytes);
                }

                return new Payload(ControlItem.Thermostat_R3900, commandbytes, $"AdjustTime[{string.Join("|", DeviceAddress)}][{time.ToString()}]");
            }
        }
        public static class ORC_Gateway_RS485
        {
            /// <summary>
            /// Computes the same byte sum modulo 256 as the thermostat checksum but without the XOR
            /// step.
            /// </summary>
            private static byte CalculateChecksum(byte[] msg)
            {
                byte checksum = 0xFF;

                byte sum = 0x00;

                int i = 0;

                sum = 0;

                for (i = 0; i < msg.Length; i++)
                {
                    sum = (byte)(sum + msg[i]);

                }
                checksum = (byte)(checksum & sum);


                return checksum;
            }
            /// <summary>
            /// Casts the array length to a byte. The frames built here are 6 to 9 bytes long.
            /// </summary>
            private static byte GetLength(byte[] msg)
            {
                return (byte)msg.Length;

            }

            public static Payload ZigBeeEnterSetup()
            {
                // hex command to enter Zigbee Setup
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x41, 0x01, 0x01, 0x00 };
                // The length goes in first so that index 2 already holds it when the checksum is
                // summed, and all later indices are computed from that stored length. For example,
                // AE D0 07 41 01 01 00 sums to 0x1C8, so 0xC8 is stored at index 6.
                commandbytes[2] = GetLength(commandbytes);
                commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeEnterSetup");
            }
            public static Payload ZigBeeExitSetup()
            {
                // hex command to exit Zigbee Setup
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x41, 0x01, 0x00, 0x00 };
                commandbytes[2] = GetLength(commandbytes);
                commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeExitSetup");
            }
            public static Payload ZigBeeClearDevice()
            {
                // hex command to clear all devices
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x42, 0x01, 0x00 };
                // Six-byte frames have no parameter byte, so the checksum sits at index 5.
                commandbytes[2] = GetLength(commandbytes);
                commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeClearDevice");
            }
            public static Payload ZigBeeScanDevices(byte deviceNo)
            {
                // hex command to scan all zigbee devices on network
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x4C, 0x01, 0x00, 0x00 };
                commandbytes[2] = GetLength(commandbytes);
                // deviceNo is written to index 5 before the checksum is calculated, so it is
                // included in the sum.
                commandbytes[commandbytes[2] - 2] = deviceNo;
                commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeScanDevices[{deviceNo}]");
            }
            public static Payload ZigBeeFirmwareVersion(byte[] zbDeviceAddress)
            {
                // hex command to get a zigbee device's firmware version
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x4E, 0x01, 0x00, 0x00, 0x00 };
                // If the address is not two bytes long, the length byte, address and checksum all
                // stay zero, yet the frame is still returned.
                if (zbDeviceAddress.Length == 2)
                {
                    commandbytes[2] = GetLength(commandbytes);
                    // The gateway address bytes keep the given order, unlike the reversed order in
                    // the thermostat frames.
                    commandbytes[commandbytes[2] - 3] = zbDeviceAddress[0];
                    commandbytes[commandbytes[2] - 2] = zbDeviceAddress[1];
                    commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                }
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeFirmwareVersion[{string.Join("|", zbDeviceAddress)}]");
            }
            public static Payload ZigBeeRestartDevice(byte[] zbDeviceAddress)
            {
                // hex command to restart a zigbee device
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x4F, 0x01, 0x00, 0x00, 0x00 };
                if (zbDeviceAddress.Length == 2)
                {
                    commandbytes[2] = GetLength(commandbytes);
                    commandbytes[commandbytes[2] - 3] = zbDeviceAddress[0];
                    commandbytes[commandbytes[2] - 2] = zbDeviceAddress[1];
                    commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                }
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeRestartDevice[{string.Join("|", zbDeviceAddress)}]");
            }
            public static Payload ZigBeeResetPanId(byte[] newPanId)
            {
                // hex command to reset gateway zigbee panid
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x50, 0x01, 0x00, 0x00, 0x00 };
                if (newPanId.Length == 2)
                {
                    commandbytes[2] = GetLength(commandbytes);
                    commandbytes[commandbytes[2] - 3] = newPanId[0];
                    commandbytes[commandbytes[2] - 2] = newPanId[1];
                    commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                }
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeResetPanId[{string.Join("|", newPanId)}]");
            }
            public static Payload ZigBeeReadPanId()
            {
                // hex command to read gateway zigbee panid
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x51, 0x01, 0x00 };
                commandbytes[2] = GetLength(commandbytes);
                commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeReadPanId");
            }
            public static Payload ZigBeeDeviceId(byte[] zbDeviceAddress)
            {
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x4F, 0x01, 0x00, 0x00, 0x00 };
                if (zbDeviceAddress.Length == 2)
                {
                    commandbytes[2] = GetLength(commandbytes);
                    commandbytes[commandbytes[2] - 3] = zbDeviceAddress[0];
                    commandbytes[commandbytes[2] - 2] = zbDeviceAddress[1];
                    commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                }
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZigBeeDeviceId[{string.Join("|", zbDeviceAddress)}]");
            }
            public static Payload CMDLightStatus(byte[] lightAddress)
            {
                // hex command to get a light's status
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x82, 0x01, 0x00, 0x00, 0x00 };
                if (lightAddress.Length == 2)
                {
                    commandbytes[2] = GetLength(commandbytes);
                    commandbytes[commandbytes[2] - 3] = lightAddress[0];
                    commandbytes[commandbytes[2] - 2] = lightAddress[1];
                    commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                }
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"ZBEnterSetup[{string.Join("|", lightAddress)}]");
            }

            public static Payload CMDLightControl(byte[] lightAddress, byte level)
            {
                // hex command to set a light's level
                byte[] commandbytes = { 0xAE, 0xD0, 0x00, 0x02, 0x01, 0x00, 0x00, 0x00, 0x00 };
                // Builds a nine-byte frame with the length 9 at index 2, the address at 5–6, the
                // level at 7 and the checksum at 8.
                if (lightAddress.Length == 2)
                {
                    commandbytes[2] = GetLength(commandbytes);
                    commandbytes[commandbytes[2] - 4] = lightAddress[0];
                    commandbytes[commandbytes[2] - 3] = lightAddress[1];
                    commandbytes[commandbytes[2] - 2] = level;
                    commandbytes[commandbytes[2] - 1] = CalculateChecksum(commandbytes);
                }
                return new Payload(ControlItem.ORC_Gateway_RS485, commandbytes, $"CMDLightControl[{string.Join("|", lightAddress)}][{level}]");
            }
        }

        /// <summary>
        /// Selects which device-specific event receives a reply and whether a failure raises
        /// OnError.
        /// </summary>
        public enum ControlItem
        {
            Thermostat_R3900,
            ORC_Gateway_RS485,
        }

        /// <summary>
        /// Wraps one value of any type for the events above, and Item can be set only through the
        /// constructor.
        /// </summary>
        public sealed class SoltedexEventArgs<T> : EventArgs
        {
            public T Item { get; private set; }
            public SoltedexEventArgs(T item) { Item = item; }
        }


    }
}
