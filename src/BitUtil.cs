/*
 * Tests, sets and clears bit flags in an int, returning new values without changing the passed
 * one.
 */
namespace Beldavia
{
    /// <summary>
    /// Helpers for testing, setting and clearing bit flags.
    /// </summary>
    public static class BitUtil
    {
        public static bool IsSet(int val, int flag)
        {
            // True only when every bit of flag is set: val 5 with flag 3 gives false, and flag 0
            // always gives true.
            return (val & flag) == flag;
        }

        public static bool IsNotSet(int val, int flag)
        {
            return (val & flag) != flag;
        }

        public static int Set(int val, int flag)
        {
            return val | flag;
        }

        public static int Clear(int val, int flag)
        {
            return val & ~flag;
        }
    }
}
