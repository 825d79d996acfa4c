/*
 * Shared constants: progress weightings as fractions, and the slot count of extension lists.
 */
namespace BackupAgent {
    public class @global {
        public const double PERCENT_FILE_TRANSFER = 0.8;
        public const double PERCENT_SENDING_PART = 0.5;
        public const double PERCENT_COUNTING_PART = 0.5;

        public const int MAX_EXT = 300;
    }
}
