/*
 * Records one window id with its url and the file records it refers to, while the static set
 * AllWinIDs collects each instance created. That set is tied to StateManager: the static
 * constructor starts it empty and subscribes so that static initialization resets it, a checkpoint
 * stores a copy, and a restore brings back the stored set or empties it when no checkpoint exists.
 * Each instance caches FileInfo objects by hash and returns them sorted, or flattened into their
 * functions ordered by time.
 */
using System;
using System.Collections.Generic;

namespace Doloto
{
    class WinIdInfo
    {
        internal Dictionary<long, long> TS = new Dictionary<long, long>();
        private Dictionary<long, FileInfo> files = new Dictionary<long, FileInfo>();

        public long winid;
        public string url;
        public HashSet<FileInfo> ReferencedScripts { get; private set; }

        internal enum SortingType { TimeStamp = 0, RequestTime, FileSize };
        /// <summary>
        /// Object identity is the key under which the registry is stored with StateManager.
        /// </summary>
        static public readonly object checkpointID = new object();

        public List<string> HTMLFiles { get; private set; }
        public static HashSet<WinIdInfo> AllWinIDs { get; private set; }

        /// <summary>
        /// The constructor adds the instance to AllWinIDs, which the static constructor has already
        /// initialised.
        /// </summary>
        internal WinIdInfo(long winid, string url)
        {
            this.winid = winid;
            this.url = url;

            AllWinIDs.Add(this);
            HTMLFiles = new List<string>();
            ReferencedScripts = new HashSet<FileInfo>();
        }

        static WinIdInfo()
        {
            // Runs first so AllWinIDs is non-null before any instance registers itself.
            CleanUp(new object(), new EventArgs());
            StateManager.Singleton.StaticInitializer += new StateManagerNotificationDelegate(CleanUp);
            StateManager.Singleton.CreateCheckpoint += new StateManagerNotificationDelegate(DoCheckpoint);
            StateManager.Singleton.RestoreCheckpoint += new StateManagerNotificationDelegate(RestoreCheckpoint);
        }

        static void DoCheckpoint(object sender, EventArgs args)
        {
            // Stores a new set, so instances created after the checkpoint do not change what was
            // saved. The instances themselves are shared, not copied.
            StateManager.Singleton.ReportState(checkpointID, new HashSet<WinIdInfo>(AllWinIDs));
        }

        static void RestoreCheckpoint(object sender, EventArgs args)
        {
            try
            {
                RestoreCheckpointInternal(sender, args);
            }
            catch (CheckpointStateNotFoundException)
            {
                // When no checkpoint was recorded, the registry is reset to empty.
                CleanUp(sender, new EventArgs());
            }
        }
        static void RestoreCheckpointInternal(object sender, EventArgs args)
        {
            AllWinIDs = (HashSet<WinIdInfo>)StateManager.Singleton.RequestState(checkpointID);
        }

        static void CleanUp(object sender, EventArgs args)
        {
            AllWinIDs = new HashSet<WinIdInfo>();
        }

        /// <summary>
        /// The first request for a hash fetches the FileInfo and caches it in files. Later calls
        /// return the cached object.
        /// </summary>
        internal FileInfo RetrieveFileInfo(long hash)
        {
            FileInfo fi;
            files.TryGetValue(hash, out fi);
            if (fi == null)
            {
                fi = FileInfo.GetFileInfo(hash);
                files.Add(hash, fi);
            }
            return fi;
        }

        /// <summary>
        /// Sorts a copy of the cached values in ascending order by the chosen key. Array.Sort is
        /// not stable, so the order of ties is unspecified. Any other SortingType value leaves the
        /// dictionary's enumeration order.
        /// </summary>
        internal List<FileInfo> GetSortedFiles(SortingType st)
        {
            FileInfo[] fia = new FileInfo[files.Values.Count];

            files.Values.CopyTo(fia, 0);

            switch (st)
            {
                case SortingType.TimeStamp:
                    Array.Sort(fia,
                        delegate(FileInfo x, FileInfo y) { return x.ts.CompareTo(y.ts); }
                    );
                    break;
                case SortingType.RequestTime:
                    Array.Sort(fia,
                        delegate(FileInfo x, FileInfo y) { return x.reqTime.CompareTo(y.reqTime); }
                    );
                    break;
                case SortingType.FileSize:
                    Array.Sort(fia,
                        delegate(FileInfo x, FileInfo y) { return x.totalSize.CompareTo(y.totalSize); }
                    );
                    break;
            }

            return new List<FileInfo>(fia);
        }

        /// <summary>
        /// Collects the functions of all cached files and orders them by absTimeStamp, earliest
        /// first.
        /// </summary>
        internal List<FuncInfo> GetSortedFunctions()
        {
            List<FuncInfo> fil = new List<FuncInfo>();

            foreach (FileInfo fi in files.Values)
            {
                foreach (FuncInfo funcinfo in fi.Functions)
                {
                    fil.Add(funcinfo);
                }
            }

            FuncInfo[] fia = new FuncInfo[fil.Count];

            fil.CopyTo(fia, 0);

            Array.Sort(fia,
                delegate(FuncInfo x, FuncInfo y) { return x.absTimeStamp.CompareTo(y.absTimeStamp); }
            );

            Console.WriteLine("Returning {0} functions", fia.Length);

            return new List<FuncInfo>(fia);
        }

        public override string ToString()
        {
            return url != null ? String.Format("WinId {0} for URL {1}", winid, url) : String.Format("WinId {0}", winid);
        }
    }
}
