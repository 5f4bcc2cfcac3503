/*
 * Names the field widths and file version of the TSegmBase header layout.
 */
namespace vsegmCS
{
    internal static class DefineConstants
    {
        public const int RAZDEL_NAME_SIZE = 0x17;
        public const int SEGM_BASE_NAME_SIZE = 0x13;
        public const int DATE_TEXT_SIZE = 11;
        public const int SEGM_BASE_FILE_VERSION = 0x2001;
    }
}
