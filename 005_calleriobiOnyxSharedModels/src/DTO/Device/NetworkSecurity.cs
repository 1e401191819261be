
/*
 * Wi-Fi security modes in tens, from Wpa2Psk 10 to Wpa2Wpa3Psk 90, with Unknown 0. The remaining
 * names alias these, e.g. WPA2 and Wpa2Personal equal Wpa2Psk.
 */
namespace callerio.biOnyx.Shared.Models.DTO.Device
{
    public enum NetworkSecurity
    {
        Unknown = 0,
        Wpa2Psk = 10,
        Wpa2Enterprise = 20,
        Wpa = 30,
        Wep = 40,
        WpaPsk = 50,
        WpaWpa2Psk = 60,
        Open = 70,
        Wpa3Psk = 80,
        Wpa2Wpa3Psk = 90,
        Unsecure = Open,
        WEP = Wep,
        WPA = Wpa,
        WPA2 = Wpa2Psk,
        Wpa2Personal = Wpa2Psk,
        Wpa2Wpa3Personal = Wpa2Wpa3Psk,
        Wpa3Personal = Wpa3Psk,
        WpaWpa2Personal = WpaWpa2Psk,
    }
}
