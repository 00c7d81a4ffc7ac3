/*
 * Glossy background colors; SmoothTextBox uses a value's name in its SharedResources cache key and
 * passes it to SmoothDrawing.FillGlossy.
 */
namespace EltaDor.SmoothUI.Utility
{
    /// <summary>
    /// Glossy background colors
    /// </summary>
    public enum GlossyColor
    {
        GlossyBlack = 0,
        GlossyBlue = 1,
        GlossyRed = 2,
        GlossyOrange = 3,
        GlossyLightBlue = 4,
        GlossyGreen = 5,
        GlossyGray = 6,
        GlossyGreenDark = 7,
        GlossyWhite = 8
    }
}
