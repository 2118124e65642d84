/*
 * Identifies a source position by hash, line and character, and makes that triple, formatted as
 * the Location string, the only basis for ToString, equality and hashing, so uri, prettyLoc and
 * winid never affect whether two locations match.
 */
using System;

namespace Doloto
{
    class FuncLocation
    {
	internal long hash;

        public string Location
        {
            get
            {
                return String.Format("{0}:{1}:{2}", hash, line, ch);
            }
        }
        
        internal int line;
	internal int ch;
	internal Uri uri;
	internal String prettyLoc;
        internal long winid;

	internal FuncLocation(long hash, Uri uri, String prettyLoc, long winid, int line, int ch)
	{
	    this.uri=uri;
	    this.hash=hash;
	    this.line = line;
            this.winid = winid;
	    this.ch = ch;
	    this.prettyLoc = prettyLoc;
	}
        public override string ToString()
        {
            return Location;
        }
        public override bool Equals(Object obj)
        {
            return obj is FuncLocation && Location.Equals( ( (FuncLocation)obj ).Location );
        }

        public override int GetHashCode()
        {
            return Location.GetHashCode();
        }
    }
}
