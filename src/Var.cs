/*
 * Builds, when the class is first used, a 256-entry scale table for AI type codes: the listed
 * codes get 1000, 100 or 10000, and every other code keeps 1, meaning no decimals.
 */
namespace LANNOTRA
{
    public static class Var
    {
        //scale (10^decimals) of the engineering data format, indexed by AI type code
        public static int[] gMEnginSize = new int[256];

        static Var()
        {
            for (int i = 0; i < gMEnginSize.Length; i++)
                gMEnginSize[i] = 1;
            foreach (int code in new int[] { 0x00, 0x01, 0x06, 0x07, 0x08, 0x0D })
                gMEnginSize[code] = 1000;
            foreach (int code in new int[] { 0x02, 0x03, 0x0B, 0x0C })
                gMEnginSize[code] = 100;
            foreach (int code in new int[] { 0x04, 0x05, 0x09, 0x0A })
                gMEnginSize[code] = 10000;
        }
    }
}
