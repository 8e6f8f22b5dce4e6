/*
 * Talks to one Bluetooth LE device through Plugin.BLE by sending text commands. The static
 * GetBLEDevices scans for nearby device names. IdentifyDevice scans for a given name and stores
 * the match in _device. ConnectToDevice connects and sends a volume setting and an "ip" request.
 * WriteWIFIData builds a WIFI command and sends it through SendBLEData, which runs the private
 * WriteAsync(string) inside ModalWorker. All write paths share the cached service and
 * characteristic fields and send the UTF-8 command in pieces of at most 20 bytes.
 */
using Android.App;
using Newtonsoft.Json;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using BraroZo.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static Android.Content.ClipData;

namespace BraroZo.Core
{
    public class BLE
    {
        #region Константы
        public static string ecServerId = "0000FFF0-0000-1000-8000-00805F9B34FB"; //серверный сервис
        public static string ecWriteCharacteristicId = "0000FFF2-0000-1000-8000-00805F9B34FB"; //канал записи
        public static string ecReadCharacteristicId = "0000FFF1-0000-1000-8000-00805F9B34FB"; //канал чтения
        #endregion

        #region Закрытые переменные
        /// <summary>
        /// Set by the constructor and replaced by IdentifyDevice whenever a device with the
        /// requested name is found.
        /// </summary>
        private IDevice _device;
        private IAdapter _adapter;
        /// <summary>
        /// The service and both characteristics are looked up only while they are null. Once found,
        /// they are reused by every write method of this instance.
        /// </summary>
        private IService _service;
        private ICharacteristic _characteristicW;
        private ICharacteristic _characteristicR;
        #endregion

        #region конструктор
        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="device"></param>
        public BLE(IDevice device)
        {
            // The same adapter that the static scan methods use.
            _adapter = CrossBluetoothLE.Current.Adapter;
            _device = device;
        }
        #endregion

        #region Подключение к устройству
        /// <summary>
        /// Подключиться к устройству
        /// </summary>
        private async void ConnectToDeviceAsync()
        {
            // Connects only and sends no command, unlike ConnectToDevice.
            try
            {
                await _adapter.ConnectToDeviceAsync(_device);                

            }
            catch (DeviceConnectionException)
            {

            }
        }
        /// <summary>
        /// Подключение и отправка данных
        /// </summary>
        public async void ConnectToDevice()
        {
            // As async void, this returns to its caller at the first await, and any exception ends
            // the attempt without reaching the caller.
            try
            {
                await _adapter.ConnectToDeviceAsync(_device);
                // The service lookup inside WriteAsync needs the connection, so it runs only after
                // the connect completes.
                await WriteAsync();                
            }
            catch (DeviceConnectionException)
            {

            }
            catch (Exception)
            { 

            }
        }
        #endregion

        #region Запись данных в порт
        /// <summary>
        /// запись данные в порт 
        /// </summary>
        public async Task WriteAsync1()
        {
            // Sends the same volume command as WriteAsync, then asks for "AppID" (31 bytes, sent
            // as 20 + 11). Unlike WriteAsync it does not start notifications.
            Guid serverGuid = Guid.Parse(ecServerId);
            if (_service == null)
            {
                _service = await _device.GetServiceAsync(serverGuid);
            }
            if (_service != null)
            {
                Guid guid = Guid.Parse(ecWriteCharacteristicId);
                if (_characteristicW == null)
                {
                    _characteristicW = await _service.GetCharacteristicAsync(guid);
                    if (_characteristicW != null)
                    {
                        _characteristicW.WriteType = CharacteristicWriteType.WithoutResponse;
                        _characteristicW.ValueUpdated += (o, args) =>
                        {
                            var bytes = args.Characteristic.Value;
                            string Response = Encoding.UTF8.GetString(bytes);
                        };
                    }
                }
                if (_characteristicW != null)
                {
                    string data = "+SET-DEVICE:{\"Hardware\":{\"volume\":90}}\r\n";

                    byte[] senddata = Encoding.UTF8.GetBytes(data);
                    // Splits the 40-byte volume command into two writes of 20 bytes each.
                    for (int start = 0; start < senddata.Length; start += 20)
                    {
                        int count = Math.Min(20, senddata.Length - start);
                        byte[] packet = new byte[count];
                        Array.Copy(senddata, start, packet, 0, count);
                        await _characteristicW.WriteAsync(packet);
                    }
                }
                Guid readguid = Guid.Parse(ecReadCharacteristicId);
                // If WriteAsync already cached the read characteristic, this reuses it. Its
                // notifications then stay as WriteAsync left them.
                if (_characteristicR == null)
                {
                    _characteristicR = await _service.GetCharacteristicAsync(readguid);
                    if (_characteristicR != null)
                    {
                        _characteristicR.ValueUpdated += (o, args) =>
                        {
                            var bytes = args.Characteristic.Value;
                            string Response = Encoding.UTF8.GetString(bytes);
                        };
                    }
                }
                // The request is only sent when both characteristics exist, because its answer is
                // read back from the read characteristic.
                if (_characteristicW != null && _characteristicR != null)
                {
                    string data = "+GET-DEVICE:{\"types\":\"AppID\"}\r\n";

                    byte[] senddata = Encoding.UTF8.GetBytes(data);
                    for (int start = 0; start < senddata.Length; start += 20)
                    {
                        int count = Math.Min(20, senddata.Length - start);
                        byte[] packet = new byte[count];
                        Array.Copy(senddata, start, packet, 0, count);
                        await _characteristicW.WriteAsync(packet);
                    }
                    // Waits 200 ms after the last packet before reading back the read
                    // characteristic.
                    await Task.Delay(200);
                    await _characteristicR.ReadAsync();
                }
            }
        }
        /// <summary>
        /// запись данные в порт 
        /// </summary>
        public async Task WriteAsync()
        {
            Guid serverGuid = Guid.Parse(ecServerId);
            if (_service == null)
            {
                _service = await _device.GetServiceAsync(serverGuid);
            }
            if (_service != null)
            {
                Guid guid = Guid.Parse(ecWriteCharacteristicId);

                if (_characteristicW == null)
                {
                    _characteristicW = await _service.GetCharacteristicAsync(guid);
                    if (_characteristicW != null)
                    {
                        // Writes without waiting for a per-packet acknowledgement. The loops below
                        // still await each write, so the pieces go out in order.
                        _characteristicW.WriteType = CharacteristicWriteType.WithoutResponse;
                        _characteristicW.ValueUpdated += (o, args) =>
                        {
                            var bytes = args.Characteristic.Value;
                            string Response = Encoding.UTF8.GetString(bytes);
                        };
                    }
                }
                if (_characteristicW != null)
                {
                    string data = "+SET-DEVICE:{\"Hardware\":{\"volume\":90}}\r\n";
                    byte[] senddata = Encoding.UTF8.GetBytes(data);
                    for (int start = 0; start < senddata.Length; start += 20)
                    {
                        int count = Math.Min(20, senddata.Length - start);
                        byte[] packet = new byte[count];
                        Array.Copy(senddata, start, packet, 0, count);
                        await _characteristicW.WriteAsync(packet);
                    }
                }

                Guid readguid = Guid.Parse(ecReadCharacteristicId);

                if (_characteristicR == null)
                {
                    _characteristicR = await _service.GetCharacteristicAsync(readguid);
                    if (_characteristicR != null)
                    {
                        _characteristicR.ValueUpdated += (o, args) =>
                        {
                            var bytes = args.Characteristic.Value;
                            string Response = Encoding.UTF8.GetString(bytes);
                        };
                        // Notifications are switched on only when the read characteristic is first
                        // found, so this happens at most once per instance.
                        await _characteristicR.StartUpdatesAsync();
                    }
                }
                if (_characteristicW != null && _characteristicR != null)
                {
                    // This request is 28 bytes long, so it goes out as 20 plus 8. On the second
                    // pass start is 20 and count is min(20, 8) = 8.
                    string data = "+GET-DEVICE:{\"types\":\"ip\"}\r\n";

                    byte[] senddata = Encoding.UTF8.GetBytes(data);
                    for (int start = 0; start < senddata.Length; start += 20)
                    {
                        int count = Math.Min(20, senddata.Length - start);
                        byte[] packet = new byte[count];
                        Array.Copy(senddata, start, packet, 0, count);
                        await _characteristicW.WriteAsync(packet);
                    }
                    await Task.Delay(200);
                    await _characteristicR.ReadAsync();
                }
            }
        }
        #endregion

        #region Вспомогательные функции
        /// <summary>
        /// Команда + данные 1
        /// </summary>
        /// <param name="data">Строка данных</param>
        private string SetDeviceData(string data)
        {
            // The triple braces produce literal braces around data. For example, "a":1 becomes
            // +SET-DEVICE:{"a":1} followed by CR LF.
            return $"+SET-DEVICE:{{{data}}}\r\n";
        }
        /// <summary>
        /// Команда + данные 2
        /// </summary>
        /// <param name="data">Строка данных</param>
        private string GetDeviceData(string data)
        {
            // Same framing as SetDeviceData but with the GET-DEVICE prefix.
            return $"+GET-DEVICE:{{{data}}}\r\n";
        }
        /// <summary>
        /// Запись команды
        /// </summary>
        /// <param name="data"></param>
        private async Task WriteAsync(string data)
        {
            // Sends any command in 20-byte pieces through the write characteristic. No reply is
            // read here. A device without the service or the write characteristic is an error.
            if (_service == null)
            {
                Guid serverGuid = Guid.Parse(ecServerId);
                _service = await _device.GetServiceAsync(serverGuid);
            }
            if (_service != null)
            {
                if (_characteristicW == null)
                {
                    Guid guid = Guid.Parse(ecWriteCharacteristicId);
                    _characteristicW = await _service.GetCharacteristicAsync(guid);
                    if (_characteristicW != null)
                    {
                        _characteristicW.WriteType = CharacteristicWriteType.WithoutResponse;
                        _characteristicW.ValueUpdated += (o, args) =>
                        {
                            var bytes = args.Characteristic.Value;
                            string Response = Encoding.UTF8.GetString(bytes);
                        };
                    }
                }
                if (_characteristicW != null)
                {
                    byte[] senddata = Encoding.UTF8.GetBytes(data);
                    // Empty data sends no packets and returns normally, provided the write
                    // characteristic was found.
                    for (int start = 0; start < senddata.Length; start += 20)
                    {
                        int count = Math.Min(20, senddata.Length - start);
                        byte[] packet = new byte[count];
                        Array.Copy(senddata, start, packet, 0, count);
                        await _characteristicW.WriteAsync(packet);
                    }
                }
            }
            if (_characteristicW == null)
                throw new InvalidOperationException("Устройство не поддерживает запись команд");
        }
        #endregion

        #region Отправка данных
        /// <summary>
        /// Установка WiFi сети
        /// </summary>
        /// <param name="wifi"></param>
        /// <param name="password"></param>
        public void WriteWIFIData(string wifi, string password, EventHandler<Tuple<bool, string>> onWriteHandler)
        {
            // Passed to SendBLEData as info, which also names the request in any error text.
            string uiInfo = "Установка WiFi сети";
            // Values are inserted as JSON strings (quotes and backslashes escaped). For ssid Net1
            // and password abc the device gets
            // +SET-DEVICE:{"WIFI":{"ssid":"Net1","passwd":"abc"}} followed by CR LF.
            string dataStr = $"\"WIFI\":{{\"ssid\":{JsonConvert.ToString(wifi)},\"passwd\":{JsonConvert.ToString(password)}}}";
            dataStr = SetDeviceData(dataStr);

            SendBLEData(uiInfo, dataStr, (sndr, ev) =>
            {
                // A box is shown only for a failure that carries a message. The handler is then
                // called for success and failure alike, so onWriteHandler must not be null.
                if (!ev.Item1 && !string.IsNullOrEmpty(ev.Item2))
                    MessageBox.Show(ev.Item2, "Внимание!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                onWriteHandler.Invoke(sndr, ev);
            });
        }
        /// <summary>
        /// Отправка данных в устройство
        /// </summary>
        /// <param name="info"></param>
        /// <param name="data"></param>
        public void SendBLEData(string info, string data, EventHandler<Tuple<bool, string>> onGetHandler)
        {
            // The first delegate does the work and stores e.Result. The second receives that value
            // as ev.Result.
            ModalWorker.Run<string, Tuple<bool, string>>(info, data,
            (sndr, e) =>
            {
                try
                {
                    // The worker runs on a background thread, so it waits for the write here and a
                    // failure reaches the catch below.
                    WriteAsync(data).GetAwaiter().GetResult();

                    // Success carries an empty message, so WriteWIFIData shows no box for it.
                    e.Result = new Tuple<bool, string>(true, string.Empty);
                }
                catch (Exception ex)
                {
                    // For info "Установка WiFi сети" and exception message X, this gives: Ошибка
                    // запроса "Установка WiFi сети". X
                    string error = string.Format("Ошибка запроса \"{0}\". " + ex.Message, info);
                    e.Result = new Tuple<bool, string>(false, error);
                }
            },
            (sndr, ev) =>
            {
                // Passes this BLE object as sender rather than the worker's sender.
                onGetHandler.Invoke(this, ev.Result);
            });
        }
        #endregion

        #region Опрос устройств
        /// <summary>
        /// Опрос Bluetooth устройств
        /// </summary>
        /// <param name="onGetHandler"></param>
        public static void GetBLEDevices(EventHandler<string[]> onGetHandler)
        {
            ModalWorker.Run<object, List<string>>("Чтение списка Bluetooth устройств", null,
            (sndr, e) =>
            {
                List<IDevice> deviceList = new List<IDevice>();
                IAdapter adapter = CrossBluetoothLE.Current.Adapter;
                // The scan runs for 3000 ms. Scanning starts without awaiting, and the loop polls
                // IsScanning every 300 ms until the timeout ends the scan.
                adapter.ScanTimeout = 3000;
                EventHandler<DeviceEventArgs> onDiscovered = (s, a) =>
                {
                    deviceList.Add(a.Device);
                };
                adapter.DeviceDiscovered += onDiscovered;
                adapter.StartScanningForDevicesAsync();
                while (adapter.IsScanning)
                {
                    e.Sleep(300);
                }
                // Unsubscribes so that devices found by later scans are not added to this list.
                adapter.DeviceDiscovered -= onDiscovered;

                List<string> devList = new List<string>();

                if (deviceList != null && deviceList.Count > 0) 
                {
                    for (int index = 0; index < deviceList.Count; index++)
                    {
                        // Devices without a name are left out, and repeated names are kept as they
                        // come.
                        if(!String.IsNullOrEmpty(deviceList[index].Name))
                            devList.Add(deviceList[index].Name);
                    }
                }                
                e.Result = devList;
            },
            (sndr, ev) =>
            {
                string[] result = null;
                // When no named device is found, the handler gets null instead of an empty array.
                if (ev != null && ev.Result != null && ev.Result.Count > 0)
                    result = ev.Result.ToArray();

                onGetHandler.Invoke(null, result);
            });
        }
        #endregion

        #region Идентификация устройства
        /// <summary>
        /// Идентификация устройства
        /// </summary>
        /// <param name="deviceName"></param>
        public void IdentifyDevice(string deviceName, EventHandler<IDevice> onDeviceHandler)
        {
            ModalWorker.Run<string, IDevice>("Идентификация устройства", deviceName,
            (sndr, e) =>
            {
                IAdapter adapter = CrossBluetoothLE.Current.Adapter;
                // Allows up to 10 s. Stopping the scan on a match makes IsScanning false, so the
                // polling loop exits early.
                adapter.ScanTimeout = 10000;
                EventHandler<DeviceEventArgs> onDiscovered = (s, a) =>
                {
                    // Uses exact, case-sensitive string equality on the advertised name.
                    if (a != null && a.Device.Name == deviceName)
                    {
                        _device = a.Device;
                        adapter.StopScanningForDevicesAsync();
                    }
                };
                adapter.DeviceDiscovered += onDiscovered;
                adapter.StartScanningForDevicesAsync();
                while (adapter.IsScanning)
                {
                    e.Sleep(300);
                }
                adapter.DeviceDiscovered -= onDiscovered;

                // If nothing matches, _device keeps its earlier value, so the caller gets the
                // previously stored device rather than null.
                e.Result = _device;
            },
            (sndr, ev) =>
            {
                // Reads _device directly, which is the same value stored in ev.Result.
                onDeviceHandler.Invoke(this, _device);
            });
        }
        #endregion
    }
}
