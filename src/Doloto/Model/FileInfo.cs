/*
 * Keeps a process-wide registry of files keyed by a long hash, and each file keeps its functions
 * keyed by location. The static constructor creates the empty registry and hooks it to
 * StateManager. A checkpoint reports a shallow copy of the registry, and a restore puts the saved
 * dictionary back, or empties the registry when no saved state is found. Hash lookups either
 * return null on a miss or create and register a new entry. Functions are added or found through
 * RetrieveFuncInfo and listed in time or gap order by GetSortedFunctions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Doloto
{
    class FileInfo
    {
        internal enum SortingType
        {
            AbsoluteTime,
            Gap
        }

        // list of files taken singleton style
        private static Dictionary<long, FileInfo> allFiles;

        public int usedSize, totalSize;
        public long hash;
        public long ts = -1; // log file timestamp

        public long reqTime, respTime;
        public string url;
        // contains all the function
        private Dictionary<FuncLocation, FuncInfo> functions = new Dictionary<FuncLocation, FuncInfo>();

        private FileInfo(long hash)
        {
            this.hash = hash;

            // "Singleton style"
            if (allFiles.ContainsKey(hash))
                return;

            allFiles.Add(hash, this);
        }

        public override string ToString()
        {
            if (url != null)
                return String.Format("File {0} [{1}]", url, hash);

            return String.Format("File [{0}]", hash);
        }

        public string savedFile;

        public Dictionary<FuncLocation, FuncInfo>.ValueCollection Functions
        {
            get
            {
                return functions.Values;
            }
        }

        public static readonly object checkpointID = new object();

        static FileInfo()
        {
            // Runs before the handlers are attached, so the registry exists even if no
            // StateManager event ever fires.
            CleanUp(new object(), new EventArgs());
            StateManager.Singleton.StaticInitializer += new StateManagerNotificationDelegate(CleanUp);
            StateManager.Singleton.CreateCheckpoint += new StateManagerNotificationDelegate(DoCheckpoint);
            StateManager.Singleton.RestoreCheckpoint += new StateManagerNotificationDelegate(RestoreCheckpoint);
        }

        private static void DoCheckpoint(object sender, EventArgs args)
        {
            // The copy holds the same FileInfo objects, so later changes to a file's functions
            // still show through the saved state; only adding or removing files afterwards leaves
            // it unchanged.
            StateManager.Singleton.ReportState(checkpointID, new Dictionary<long, FileInfo>(allFiles));
        }

        private static void RestoreCheckpoint(object sender, EventArgs args)
        {
            try
            {
                RestoreCheckpointInternal(sender, args);
            }
            catch (CheckpointStateNotFoundException)
            {
                // When no state was saved under checkpointID, the registry falls back to empty
                // instead of keeping the current entries.
                CleanUp(sender, new EventArgs());
            }
        }

        private static void RestoreCheckpointInternal(object sender, EventArgs args)
        {
            allFiles = (Dictionary<long, FileInfo>)StateManager.Singleton.RequestState(checkpointID);
        }

        private static void CleanUp(object sender, EventArgs args)
        {
            allFiles = new Dictionary<long, FileInfo>();
        }

        public static void ClearAllFiles()
        {
            allFiles.Clear();
        }

        // gets a FileInfo on a given hash
        // if the file doesn't exist returns null
        public static FileInfo GetFileInfo(long hash, bool create)
        {
            FileInfo res = null;
            allFiles.TryGetValue(hash, out res);

            // With create false, a missing hash yields null and nothing is registered.
            if (res == null)
            {
                if (create)
                {
                    res = new FileInfo(hash);                    
                }                
            }
            return res;
        }

        // sometimes we want to make sure that the file Info exists 
        // we still only create a file Info in functional files_info
        // not binary (they are created in FuncXXXX.Profile)
        public static FileInfo GetFileInfo(long hash)
        {
            return GetFileInfo(hash, true);
        }

        public static FileInfo RetrieveFileInfo(long hash)
        {
            FileInfo fi;
            allFiles.TryGetValue(hash, out fi);
            // Same result as GetFileInfo(hash): a miss always creates and registers a new entry,
            // so the return is never null.
            if (fi == null)
                fi = new FileInfo(hash);
            return fi;
        }

        // gets a list of files that contain functions from a certain URL
        public static List<FileInfo> GetFileInfo(string url)
        {

            List<FileInfo> res = new List<FileInfo>();

            foreach (FileInfo fi in allFiles.Values)
            {
                // Files with no url are skipped, and the match ignores case. An unmatched url
                // gives an empty list, not null.
                if (fi.url != null && fi.url.Equals(url, StringComparison.InvariantCultureIgnoreCase))
                    res.Add(fi);
            }

            return res;
        }

        // retrieve all the URL's that were used in this work, it's
        // used for cleanup
        public static Dictionary<long, FileInfo>.ValueCollection AllFiles()
        {
            return allFiles.Values;
        }

        internal FuncInfo RetrieveFuncInfo(String func, FuncLocation loc, int size, int length, bool isGlobal, long absTimeStamp, long gap)
        {
            bool created;
            return RetrieveFuncInfo(func, loc, size, length, isGlobal, absTimeStamp, gap, out created);
        }

        internal FuncInfo RetrieveFuncInfo(String func, FuncLocation loc, int size, int length, bool isGlobal, long absTimeStamp, long gap, out bool created)
        {
            FuncInfo fi;
            functions.TryGetValue(loc, out fi);

            // An existing entry keeps the name, size, length and global flag it was first created
            // with; the arguments of this call only fill in a new entry.
            created = fi == null;
            if (fi == null)
            {
                fi = new FuncInfo(func, loc, size, length, isGlobal, absTimeStamp, gap);
                functions.Add(loc, fi);
            }

            // patch unknown initial gap
            if (fi.gap == long.MaxValue)
            {
                fi.gap = gap;
                fi.absTimeStamp = absTimeStamp;
            }

            return fi;
        }


        internal FuncInfo GetFuncInfo(FuncLocation loc)
        {
            FuncInfo fi = null;
            functions.TryGetValue(loc, out fi);
            return fi;
        }


        internal List<FuncInfo> GetSortedFunctions(SortingType st)
        {
            // Sorting works on a copied array, so the dictionary itself is never reordered.
            FuncInfo[] res = new FuncInfo[functions.Values.Count];
            functions.Values.CopyTo(res, 0);
            if (st == SortingType.AbsoluteTime)
            {
                Array.Sort(res, delegate(FuncInfo x, FuncInfo y)
                {
                    return x.absTimeStamp.CompareTo(y.absTimeStamp);
                });
            }
            else
            {
                // Every SortingType other than AbsoluteTime sorts by gap, ascending, so entries
                // whose gap is still long.MaxValue come last. Array.Sort is not stable, so entries
                // with equal keys may come out in any order.
                Array.Sort(res, delegate(FuncInfo x, FuncInfo y)
                {
                    return x.gap.CompareTo(y.gap);
                });
            }

            return new List<FuncInfo>(res);
        }
    }

}
