/*
 * Holds one profiled function's record: its name, size, length, global flag, absolute timestamp,
 * gap and source location. URL and SavedFileLocation are not stored but are looked up again on
 * every read through FileInfo.RetrieveFileInfo, keyed by the location's hash.
 */
using System.IO;
using System;

namespace Doloto
{
    class FuncInfo
    {		
	public int length;
	public string name;
	public FuncLocation location;
	public int size,count;
	public bool isGlobal;
        public long absTimeStamp, gap;
        public string URL
        {
            get
            {
                // A null location throws here, because every read of either property dereferences
                // location.hash.
                return FileInfo.RetrieveFileInfo(location.hash).url;
            }
        }
        public string SavedFileLocation
        {
            get
            {
                return FileInfo.RetrieveFileInfo(location.hash).savedFile;
            }
        }

        internal FuncInfo (string name, FuncLocation location, int size, int length, bool isGlobal, long absTimeStamp, long gap)
        {
            this.name = name;
            this.location = location;
            this.size = size;
            this.length = length;
            this.isGlobal = isGlobal;
            this.absTimeStamp = absTimeStamp;
            this.gap = gap;
	}

        public override string ToString()
        {
            return String.Format("Function {0} @ {1}", name, location.ToString());
        }
        
    }
}
