/*
 * Sub-types grouped in hundreds by line, each pair such as 300 and 301 differing only in the name
 * suffix; DLineControllerExtension 110 sits in the 100 block.
 */
namespace callerio.biOnyx.Shared.Models.Device
{
    public enum DeviceSubType
    {
        Unknown = 0,
        Default = 10,
        DlineFingerprintNxp = 100,
        DlineFingerprintRenesas = 101,
        DLineControllerExtension = 110,
        XlineBaseNxp = 200,
        XLineBaseRenesas = 201,
        SlineFingerprintNxp = 300,
        SLineFingerprintRenesas = 301,
        BiometricsModuleNxp = 400,
        BiometricsModuleRenesas = 401
    }
}
