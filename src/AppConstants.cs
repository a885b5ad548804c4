/*
 * Holds the website address used by the main window's link and by printed labels.
 */
namespace ObsaTia;

public static class AppConstants
{
    public const string WebsiteUrl = "https://vendor.example";
    public const string WebsiteDisplay = "vendor.example";
}
