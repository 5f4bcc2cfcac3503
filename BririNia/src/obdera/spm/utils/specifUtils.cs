/*
 * Reads and rewrites the path table of a specification file through the vsegmCS kernel. Each
 * method opens the file, loads the EXT codes as 10-byte entries and the NAME paths as 256-byte
 * entries, and matches a code by trimmed comparison. Both lists start with an empty entry, so a
 * list position equals the 1-based entry number and each EXT code sits at the same position as its
 * NAME path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace obdera.spm.utils
{
    public static class specifUtils
    {
        /// <summary>
        /// Returns path by specific typeName (from EXT code)
        /// </summary>
        /// <param name="pathTypeName">Afa format path name (EXT razdel code) with length of 3 ASCII chars</param>
        /// <param name="specifFilePath">spc format specif full path</param>
        /// <returns>path value as string</returns>
        public static string GetSpecifPathValue(string pathTypeName, string specifFilePath)
        {
            vsegmCS.TSegmBase SPkernel = null;
            vsegmCS.VBaz.baz_wklbz(out SPkernel, 4, specifFilePath);
            List<string> EXT = new List<string>();
            EXT.Add("");
            EXT.AddRange(bazUtils.getStringFromBinaryBySize(bazUtils.getBytesFromSPBRazdel("EXT", 1, bazUtils.getRazdelItemsCount("EXT", SPkernel) * 10, SPkernel), 10));
            List<string> NAME = new List<string>();
            NAME.Add("");
            NAME.AddRange(bazUtils.getStringFromBinaryBySize(bazUtils.getBytesFromSPBRazdel("NAME", 1, bazUtils.getRazdelItemsCount("NAME", SPkernel) * 256, SPkernel), 256));
            // The kernel is closed before searching, since only the copied lists are needed. No
            // match returns an empty string.
            vsegmCS.VBaz.baz_wykbz(SPkernel);
            for (int i = 0; i < EXT.Count; i++)
            {
                if (EXT[i].Trim() == pathTypeName.Trim())
                {
                    return NAME[i];
                }
            }
            return "";
        }
        /// <summary>
        /// Sets path to specific bazPath typeName (from EXT code)
        /// </summary>
        /// <param name="pathTypeName">Afa format path name (EXT razdel code) with length of 3 ASCII chars</param>
        /// <param name="pathValue">path value as string</param>
        /// <param name="specifFilePath">spc format specif file full path</param>
        public static void SetSpecifPathValue(string pathTypeName, string pathValue, string specifFilePath)
        {
            byte[] buff = new byte[2048];
            int byteCount = 0;

            vsegmCS.TSegmBase SPkernel = null;
            vsegmCS.VBaz.baz_wklbz(out SPkernel, 4, specifFilePath);
            try
            {
            List<string> EXT = new List<string>();
            EXT.Add("");
            EXT.AddRange(bazUtils.getStringFromBinaryBySize(bazUtils.getBytesFromSPBRazdel("EXT", 1, bazUtils.getRazdelItemsCount("EXT", SPkernel) * 10, SPkernel), 10));
            List<string> NAME = new List<string>();
            NAME.Add("");
            NAME.AddRange(bazUtils.getStringFromBinaryBySize(bazUtils.getBytesFromSPBRazdel("NAME", 1, bazUtils.getRazdelItemsCount("NAME", SPkernel) * 256, SPkernel), 256));
            for (int i = 0; i < EXT.Count; i++)
            {
                // Every matching code gets the new path, not only the first. An unknown code
                // changes no path, but the file is still rewritten.
                if (EXT[i].Trim() == pathTypeName.Trim())
                {
                    NAME[i] = pathValue;
                }
            }
            //fill buffer
            for (int i = 1; i <= 8; i++)
            {
                //create sZ input byte array
                byte[] dirByteline = System.Text.Encoding.GetEncoding(1251).GetBytes(bazUtils.EndWithNull(bazUtils.fillStringWithSpaces(NAME[i], 256)));
                // Only entries 1 to 8 are written back, each passed through fillStringWithSpaces
                // with 256 and EndWithNull and then encoded in code page 1251. NAME must hold at
                // least nine items, counting the leading empty one, or indexing throws.
                // byteCount carries the write position and ends as the byte length handed to
                // bbb_zapbzb.
                byteCount = bazUtils.copyByteArrayToByteArray(dirByteline, buff, dirByteline.Length, byteCount);
            }
            // Writes the filled buffer into the NAME section starting at entry 1, then closes the
            // kernel.
            vsegmCS.VBaz.bbb_zapbzb(SPkernel, "NAME", 1, byteCount, buff);
            }
            finally
            {
                vsegmCS.VBaz.baz_wykbz(SPkernel);
            }
        }
    }
}
