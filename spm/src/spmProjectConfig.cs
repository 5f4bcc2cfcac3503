/*
 * Holds project settings with defaults: a root model code, additional model directories, a base
 * directory name and a text encoding kept as a code page number.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace obdera.spm
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

    public class spmProjectConfig
    {

        public string RootModelCode { get; set; } = string.Empty;

        /// <summary>
        /// Starts with one entry, the sys subfolder beside the executing assembly's file.
        /// </summary>
        public List<string> AdditionalModelDirectories { get; set; } = new List<string>() { Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "sys" };


        public string SPBaseDirectory { get; set; } = "spd";

        /// <summary>
        /// Defaults to UTF-8's code page.
        /// </summary>
        public int Encoding { get; set; } = System.Text.Encoding.UTF8.CodePage;
    }
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
}
