/*
 * Defines the colour and style names the shared code accepts, with lowercase member names.
 */
namespace Aldator.Common {
    public enum SupportedColours {
        black,
        white,
        red
    }

    public enum SupportedStyles {
        normal,
        background,
        foreground,
        borderrectangle
    }
}
