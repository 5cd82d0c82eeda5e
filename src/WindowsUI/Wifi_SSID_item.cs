/*
 * Plain holder of one entry's values: a byte ID, Name, Singal and Encrypt text, a SignalIMG string
 * and an imgSource image, all freely settable with no checks.
 */
using System.Windows;
using System.Net.NetworkInformation;

namespace DSP.Controls.WindowsUI
{
    /// <summary>
    /// เก็บข้อมูลของ WIFI SSID scan
    /// </summary>

    public class Wifi_SSID_item
    {
        public byte ID { get; set; }
        public string Name { get; set; }
        public string Singal { get; set; }
        public string SignalIMG { get; set; }
        public System.Windows.Media.ImageSource imgSource { get; set; }
        public string Encrypt { get; set; }
    }
}
