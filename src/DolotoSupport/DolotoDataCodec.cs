/*
 * Packs each file under a directory tree into one deflate-compressed stream and unpacks it
 * elsewhere, replacing the directory path in both names and contents with a marker so the tree can
 * be relocated. Before compression the layout is a 4-byte little-endian entry count, then for each
 * file a 4-byte name length, a 4-byte data length, the UTF-16 name ending in "/", and the UTF-16
 * data. The constructor gathers the file list, CompressFiles builds the stream, DecompressFiles
 * reverses it, and Run selects between them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using IO = System.IO;
using System.IO.Compression;

namespace DolotoSupport
{
    public class DolotoDataCodec
    {
        /// <summary>
        /// Appended to each stored name. The decoder removes the last character of the name to undo
        /// it.
        /// </summary>
        const string FILE_NAME_SPLIT = "/";
        const string DATA_ROOT_MARKER = "$Root$";
        string workingDir;
        List<string> allFiles;

        /// <summary>
        /// Recursive walk that adds a directory's files before descending into its subdirectories.
        /// </summary>
        void FindFiles(string workingDirectory)
        {
            foreach (string file in IO.Directory.GetFiles(workingDirectory))
            {
                allFiles.Add(file);
            }

            foreach (string wd in IO.Directory.GetDirectories(workingDirectory))
            {
                this.FindFiles(wd);
            }
        }

        /// <summary>
        /// Little-endian. For example, 258 becomes {2, 1, 0, 0}.
        /// </summary>
        static byte[] Int2ByteArray(int i)
        {
            return new byte[] {
                (byte)((i & 0x000000FF)),
                (byte)((i & 0x0000FF00) >> 08),
                (byte)((i & 0x00FF0000) >> 16),
                (byte)((i & 0xFF000000) >> 24)
            };
        }

        /// <summary>
        /// Inverse of Int2ByteArray: {2, 1, 0, 0} gives 258.
        /// </summary>
        static int ByteArray2Int(byte[] i)
        {
            return (int)((
                (i[0] & 0x000000FF)) |
                (((i[1] << 08) & 0x0000FF00)) |
                (((i[2] << 16) & 0x00FF0000)) |
                (((i[3] << 24) & 0xFF000000))
            );
        }

        /// <summary>
        /// Stream.Read, including on a DeflateStream, may return fewer bytes than asked. The loop
        /// returns less than count only when the stream ends.
        /// </summary>
        static int ReadFull(IO.Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int n = stream.Read(buffer, total, count - total);
                if (n == 0) break;
                total += n;
            }
            return total;
        }

        /// <summary>
        /// Both sides are compared as full paths, with a trailing separator added to the folder, so
        /// "/out" does not match "/output/x". An empty folder stands for the root. The comparison
        /// ignores case.
        /// </summary>
        private static bool IsUnderFolder(string path, string folder)
        {
            string root = IO.Path.GetFullPath(folder.Length == 0 ? IO.Path.DirectorySeparatorChar.ToString() : folder);
            if (!root.EndsWith(IO.Path.DirectorySeparatorChar.ToString()))
                root += IO.Path.DirectorySeparatorChar;
            return IO.Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The trailing separator is removed so the marker replacement keeps the separator. For
        /// example, with "C:\data\", the file "C:\data\a.js" is stored as "$Root$\a.js/".
        /// </summary>
        public DolotoDataCodec(string workingDir)
        {
            this.workingDir = workingDir;
            if (workingDir.EndsWith(IO.Path.DirectorySeparatorChar.ToString()))
                this.workingDir = workingDir.Substring(0, workingDir.Length - 1);
            allFiles = new List<string>();
            FindFiles(workingDir);
        }

        public IO.MemoryStream CompressFiles()
        {
            IO.MemoryStream ms;
            ms = new IO.MemoryStream();

            byte[] currBA = Int2ByteArray(allFiles.Count);
            ms.Write(currBA, 0, currBA.Length);


            foreach (string fName in allFiles)
            {
                // Read with the system default encoding, then stored as UTF-16.
                String fData = IO.File.ReadAllText(fName, Encoding.Default);
                string shorterNameWithMarker =
                    string.Format("{0}{1}", fName.Replace(workingDir, DATA_ROOT_MARKER), FILE_NAME_SPLIT);
                byte[] fileNameInBytes = Encoding.Unicode.GetBytes(shorterNameWithMarker);
                // Every occurrence of the working directory in the text is replaced, not only at
                // the start, using a case-sensitive match.
                byte[] fileDataInBytes = Encoding.Unicode.GetBytes(fData.Replace(workingDir, DATA_ROOT_MARKER));

                currBA = Int2ByteArray(fileNameInBytes.Length);
                ms.Write(currBA, 0, currBA.Length);
                currBA = Int2ByteArray(fileDataInBytes.Length);
                ms.Write(currBA, 0, currBA.Length);
                ms.Write(fileNameInBytes, 0, fileNameInBytes.Length);
                ms.Write(fileDataInBytes, 0, fileDataInBytes.Length);
            }

            IO.MemoryStream compressed = new IO.MemoryStream();

            // leaveOpen is true, so disposing the DeflateStream flushes the data but leaves
            // compressed usable, and it is rewound for the caller.
            using (DeflateStream stream = new DeflateStream(compressed, CompressionMode.Compress, true))
            {
                byte[] t = ms.ToArray();
                stream.Write(t, 0, t.Length);
            }
            compressed.Position = 0;
            return compressed;
        }

        public static void DecompressFiles(string archiveName, string dest)
        {
            byte[] buff = new byte[4];

            // Trimming dest ensures that replacing the marker does not produce a doubled
            // separator.
            using (DeflateStream stream = new DeflateStream(new IO.FileStream(archiveName, IO.FileMode.Open), CompressionMode.Decompress))
            {
                if (dest.EndsWith(IO.Path.DirectorySeparatorChar.ToString()))
                    dest = dest.Substring(0, dest.Length - 1);

                int read = ReadFull(stream, buff, buff.Length);

                int numEntries = ByteArray2Int(buff);

                for (int c = 0; c < numEntries; c++)
                {
                    read = ReadFull(stream, buff, buff.Length);
                    // Stops early if the stream ends before the declared number of entries.
                    if (read == 0) break;
                    int fileNameLen = ByteArray2Int(buff);
                    read = ReadFull(stream, buff, buff.Length);
                    if (read == 0) break;
                    int fileDataLen = ByteArray2Int(buff);

                    byte[] bytes = new byte[fileNameLen];
                    ReadFull(stream, bytes, fileNameLen);
                    string fname = Encoding.Unicode.GetString(bytes, 0, fileNameLen);

                    fname = fname.Replace(DATA_ROOT_MARKER, dest);
                    // Drops the "/" terminator added during compression.
                    fname = fname.Substring(0, fname.Length - 1);

                    bytes = new byte[fileDataLen];
                    ReadFull(stream, bytes, fileDataLen);
                    string fdata = Encoding.Unicode.GetString(bytes, 0, fileDataLen);
                    fdata = fdata.Replace(DATA_ROOT_MARKER, dest);

                    // Entries whose resolved path falls outside dest are skipped.
                    if (!IsUnderFolder(fname, dest))
                    {
                        continue;
                    }

                    string dir = IO.Path.GetDirectoryName(fname);
                    if (!IO.Directory.Exists(dir))
                    {
                        IO.Directory.CreateDirectory(dir);
                    }

                    // File.WriteAllText writes UTF-8 here, not the UTF-16 used inside the archive.
                    IO.File.WriteAllText(fname, fdata);

                    bytes = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
            }

        }

        /// <summary>
        /// "c &lt;dir&gt;" writes doloto.files.zip into the directory being packed. "d
        /// &lt;archive&gt; &lt;outdir&gt;" unpacks. Bad arguments are reported by throwing an
        /// Exception carrying the usage text.
        /// </summary>
        public static void Run(string[] args)
        {
            if (args.Length == 0)
            {
                throw new Exception("usage: DolotoCompress [c|d] [options]");
            }

            if (args[0] != "c" && args[0] != "d")
            {
                throw new Exception("usage: DolotoCompress [c|d] [options]");
            }

            if (args[0] == "c")
            {
                if (args.Length == 1)
                {
                    throw new Exception("usage: DolotoCompress [c] [doloto data dir]");
                }

                if (!IO.Directory.Exists(args[1]))
                {
                    throw new Exception(String.Format("Directory {0} does not exist", args[1]));
                }

                DolotoDataCodec dc = new DolotoDataCodec(args[1]);

                IO.File.WriteAllBytes(IO.Path.Combine(args[1], "doloto.files.zip"), dc.CompressFiles().ToArray());
                return;
            }


            if (args[0] == "d")
            {
                if (args.Length < 3)
                {
                    throw new Exception("usage: DolotoCompress [d] [compressed doloto data] [output dir]");
                }

                if (!IO.File.Exists(args[1]))
                {
                    throw new Exception(String.Format("File {0} does not exist", args[1]));
                }

                DecompressFiles(args[1], args[2]);
                return;
            }

        }

        public static void Main(string[] args)
        {
            DolotoDataCodec.Run(args);
        }
    }
}
