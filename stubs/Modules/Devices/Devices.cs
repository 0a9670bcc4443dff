// Stand-in for the POS device client's command and reply types (Infor.Devices) and their serializer (InforDevices.Common).
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Infor.Devices
{
    public enum PrinterMode
    {
        ReceiptMode,
        SlipMode
    }

    [Serializable]
    [XmlInclude(typeof(PrinterMode))]
    public class DeviceCommand
    {
        public DeviceCommand()
        {
        }

        public DeviceCommand(string deviceName, string commandName, object[] parameters)
        {
            DeviceName = deviceName;
            CommandName = commandName;
            Parameters = parameters;
        }

        public string DeviceName { get; set; }
        public string CommandName { get; set; }
        public object[] Parameters { get; set; }
    }

    [Serializable]
    public class DeviceResponse
    {
        public bool IsSuccess { get; set; }
    }

    [Serializable]
    public class MSRResponse : DeviceResponse
    {
        public string AccountNumber { get; set; }
        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string ExpDate { get; set; }
        public string Track1data { get; set; }
        public string Track2data { get; set; }
        public string Track3data { get; set; }
    }

    [Serializable]
    public class MICRResponse : DeviceResponse
    {
        public string CheckNumber { get; set; }
        public string AccountNumber { get; set; }
        public string RoutingNumber { get; set; }
    }

    [Serializable]
    public class ScannerResponse : DeviceResponse
    {
        public string BarcodeSymbology { get; set; }
        public string ScanData { get; set; }
    }

    [Serializable]
    public class MachineInformationResponse : DeviceResponse
    {
        public string MachineName { get; set; }
        public string CPUSerial { get; set; }
        public string MACID { get; set; }
    }
}

namespace InforDevices.Common
{
    /// <summary>XML text of device commands and replies; the root element names the Infor.Devices type.</summary>
    public static class DeviceControlUtilities
    {
        public static string Serialize(object item)
        {
            StringWriter text = new StringWriter();
            new XmlSerializer(item.GetType()).Serialize(text, item);
            return text.ToString();
        }

        public static object Deserialize(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            using (XmlReader reader = XmlReader.Create(new StringReader(text)))
            {
                reader.MoveToContent();
                Type type = typeof(Infor.Devices.DeviceCommand).Assembly.GetType("Infor.Devices." + reader.LocalName);
                return type == null ? null : new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
