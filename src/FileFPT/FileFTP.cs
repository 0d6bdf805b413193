using System;
using System.IO;

namespace ValreVio.FileFPT
{
    /// <summary>
    /// A file downloaded from the FTP folder.
    /// </summary>
    public class FileFTP
    {
        public string Name { get; set; }
        public byte[] FileBuffer { get; set; }

        /// <summary>The extension without the dot, such as "jpg".</summary>
        public string Extension { get { return Path.GetExtension(Name).TrimStart('.'); } }
        public int Length { get { return FileBuffer.Length; } }
        public string Base64 { get { return Convert.ToBase64String(FileBuffer); } }
    }
}
