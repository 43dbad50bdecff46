/*
 * Holds the location pieces of the report XML file and the enums that record how a sanitization
 * run started and ended; the enum member names appear verbatim in WMI output.
 */
namespace EasyCleanReportsProvider
{
    public static class Constants
    {
        public const string PROGRAM_DATA_PATH = "%PROGRAMDATA%";
        public const string EASY_CLEAN_REPORT_DATA_FILE_PATH = @"\MellaDor\IXVEVO Easy Clean";
        public const string EASY_CLEAN_REPORT_DATA_FILE_NAME = "EasyCleanReportingEntries.xml";
    }

    public enum SanitizationInvocationMethods
    {
        START_MENU_OR_TILE_OR_TASKBAR = 0,
    };

    public enum SanitizationTerminationMethods
    {
        APP_WINDOW_CLOSED_WITH_EXTERNAL_MOUSE = 0,
        KEYBOARD_SHORTCUT_COMBINATION = 1,
        SANITIZATION_TIMER_EXPIRED = 2
    }
}
