/*
 * Serial port settings for the barcode scanner, each stored as an XML element, with a built-in
 * fallback set.
 */
using System.IO.Ports;
using System.Xml.Serialization;

namespace Plugin.SailPlay.App.Helpers.Config
{
    public class BarcodeScannerConfig
    {
        /// <summary>
        /// Имя устройства
        /// </summary>
        [XmlElement]
        public string PortName { get; set; }

        /// <summary>
        /// Скорость передачи
        /// </summary>
        [XmlElement]
        public int BaudRate { get; set; }

        /// <summary>
        /// Длина данных
        /// </summary>
        [XmlElement]
        public int DataBits { get; set; }

        /// <summary>
        /// Стоп-бит
        /// </summary>
        [XmlElement]
        public StopBits StopBits { get; set; }

        /// <summary>
        /// Creates a new instance on every access, so a caller can change the returned object
        /// without affecting later defaults: COM1, 9600 baud, 8 data bits, one stop bit.
        /// </summary>
        public static BarcodeScannerConfig Default => 
            new BarcodeScannerConfig { PortName = "COM1", BaudRate = 9600, DataBits = 8, StopBits = StopBits.One };
    }
}
