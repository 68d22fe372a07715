/*
 * Named values for photo settings: exposure mode, whether the flash fired, color representation
 * and white balance. ExposureMode and WhiteBalanceMode end with an Unknown member.
 */
namespace WpfMediaEventOrganizer.Media.Photo
{
    public enum ExposureMode
    {
        Manual,
        NormalProgram,
        AperturePriority,
        ShutterPriority,
        LowSpeedMode,
        HighSpeedMode,
        PortraitMode,
        LandscapeMode,
        Unknown
    }

    public enum FlashMode
    {
        FlashFired,
        FlashDidNotFire
    }

    public enum ColorRepresentation
    {
        sRGB,
        Uncalibrated
    }

    public enum WhiteBalanceMode
    {
        Daylight,
        Fluorescent,
        Tungsten,
        Flash,
        StandardLightA,
        StandardLightB,
        StandardLightC,
        D55,
        D65,
        D75,
        Other,
        Unknown
    }


}
