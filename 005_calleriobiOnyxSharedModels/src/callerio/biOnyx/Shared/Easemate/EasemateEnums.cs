namespace callerio.biOnyx.Shared.Easemate
{
    /// <summary>
    /// Format of a fingerprint template.
    /// </summary>
    public enum TemplateType
    {
        Unknown = 0,
        Easemate_20 = 20,
        Easemate_30 = 30,
    }

    /// <summary>
    /// Version of the template library that produced a template; compared as a number.
    /// </summary>
    public enum TemplateVersion
    {
        Unknown = 0,
    }

    /// <summary>
    /// Fingerprint sensor that took the image.
    /// </summary>
    public enum SensorType
    {
        Unknown = 0,
        Uru4500 = 1,
        Synochip537 = 2,
        Cs1k = 3,
    }

    /// <summary>
    /// Kind of sensor device (light source) used for enrollment.
    /// </summary>
    public enum DeviceType
    {
        Unknown = 0,
        Ir = 1,
        Uv = 2,
        Th = 3,
        Debug = 4,
        Virtual = 5,
    }

    /// <summary>
    /// Flip and rotation applied to the sensor image, in steps of ten degrees.
    /// </summary>
    public enum ImageFlipRotation
    {
        Rotate0 = 0,
        Degree10 = 10,
        Degree20 = 20,
        Degree30 = 30,
        Degree40 = 40,
        Degree50 = 50,
        Degree60 = 60,
        Degree70 = 70,
        Degree80 = 80,
        Degree90 = 90,
        Degree100 = 100,
        Degree110 = 110,
        Degree120 = 120,
        Degree130 = 130,
        Degree140 = 140,
        Degree150 = 150,
        Degree160 = 160,
        Degree170 = 170,
        Degree180 = 180,
    }
}
