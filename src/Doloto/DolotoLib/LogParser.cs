/*
 * Turns a tab-separated training log into a code-split application. Run resets the static model
 * and reads each record into windows, scripts and functions. As it reads, it feeds enter and exit
 * events to a CallGraph and notes, per window, when each function first ran. It then groups
 * functions into clusters by those first-run times. Each referenced script is rewritten so that
 * functions of cluster 0 stay and the rest become stubs whose code goes to one file per cluster.
 * Output goes to the relative 'translated' folder, which must already exist, and a malformed
 * record ends the process with exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IO = System.IO;
using AjaxView.JavaScript;
using Doloto;

namespace DolotoLib {
  /// <summary>
  /// Reads the training log of an application, clusters its functions by the time they first ran and
  /// writes the code-split application into 'translated'.
  /// </summary>
  public class LogParser {
    /// <summary>
    /// Copied by Write from the current directory into 'translated', overwriting any copy there.
    /// </summary>
    public static readonly string[] filesToCopy = { "doloto.js" };

    // a pause longer than this (in milliseconds) between two functions run for the first time starts a new cluster
    const long CLUSTER_GAP = 1000;
    const string TRANSLATED = "translated";

    /// <summary>
    /// file is the log path, app prefixes every output name, and logDirectory is where the saved
    /// scripts and pages named in FILE and HTML records are read from.
    /// </summary>
    readonly string file, app, logDirectory;
    readonly bool verbose;
    readonly int maxLineNo;
    readonly CallGraph callGraph = new CallGraph(false);
    // per window: the timestamp of the last function that ran for the first time
    readonly Dictionary<long, long> lastFirstRun = new Dictionary<long, long>();
    // per window: each function that ran there, with the timestamp of its first run there
    readonly Dictionary<long, Dictionary<FuncInfo, long>> firstRuns = new Dictionary<long, Dictionary<FuncInfo, long>>();

    /// <summary>
    /// A maxLineNo of -1 reads the whole log.
    /// </summary>
    public LogParser(string file, string app, bool verbose, int maxLineNo) {
      this.file = file;
      this.app = app;
      this.verbose = verbose;
      this.maxLineNo = maxLineNo;
      // A relative log path is resolved against the current directory at construction.
      logDirectory = IO.Path.GetDirectoryName(IO.Path.GetFullPath(file));
    }

    public void Run() {
      // Clears the static windows and files left by any earlier run before new records fill them.
      StateManager.Singleton.DoInitialization();
      ReadLog();
      // Calls still open are closed before goes-with is dumped and consulted by Cluster.
      callGraph.WrapUp();
      callGraph.DumpGoesWithToFile(IO.Path.Combine(TRANSLATED, app + ".goeswith.txt"));
      Write(Cluster());
    }

    void ReadLog() {
      int lineNo = 0;
      foreach (string record in IO.File.ReadLines(file)) {
        // With maxLineNo 17, exactly the first 17 records are parsed.
        if (maxLineNo != -1 && lineNo >= maxLineNo) break;
        lineNo++;
        if (verbose) Console.WriteLine(record);
        try {
          // Record types not named in ParseRecord are skipped without error.
          ParseRecord(record.Split('\t'));
        } catch (Exception e) {
          // lineNo is 1-based and counts every record read, so it names the failing record.
          Console.Error.WriteLine("line {0}: {1}", lineNo, e.Message);
          Environment.Exit(1);
        }
      }
    }

    void ParseRecord(string[] f) {
      switch (f[0]) {
        case "WINDOW":
          Expect(f, 4);
          // The new window is found afterwards through WinIdInfo.AllWinIDs, which is where Window
          // searches.
          new WinIdInfo(Number(f, 1), f[3]);
          break;
        case "HTML":
          Expect(f, 5);
          Window(Number(f, 1)).HTMLFiles.Add(f[4]);
          break;
        case "FILE":
          Expect(f, 8);
          var window = Window(Number(f, 1));
          // Field 3 is the script hash that FUNC, FUNCENTER and FUNCEXIT records refer to, and
          // field 2 is the timestamp.
          var script = window.RetrieveFileInfo(Number(f, 3));
          script.url = f[4];
          script.savedFile = f[5];
          script.reqTime = Number(f, 6);
          script.respTime = Number(f, 7);
          script.ts = Number(f, 2);
          // The size of the saved copy, which Write reports beside the rewritten size.
          script.totalSize = (int)new IO.FileInfo(SavedFile(f[5])).Length;
          window.ReferencedScripts.Add(script);
          break;
        case "FUNC":
        case "FUNCENTER":
        case "FUNCEXIT":
          ParseFunction(f);
          break;
      }
    }

    void ParseFunction(string[] f) {
      Expect(f, 10);
      long winid = Number(f, 1), timestamp = Number(f, 2), hash = Number(f, 3);
      int line = (int)Number(f, 4), ch = (int)Number(f, 5), size = (int)Number(f, 6), length = (int)Number(f, 7);
      bool isGlobal;
      if (!bool.TryParse(f[8], out isGlobal))
        throw new FormatException(String.Format("field 9 \"{0}\" is neither True nor False", f[8]));
      string name = f[9];

      var script = Window(winid).RetrieveFileInfo(hash);
      // Only a FILE record sets the url, so a function of an unannounced script is refused.
      if (script.url == null)
        throw new FormatException(String.Format("script {0} has no FILE record", hash));
      var uri = new Uri(script.url);
      // The short location reads like "a.js:3:1", taken from the script URL's last path segment.
      var loc = new FuncLocation(hash, uri, String.Format("{0}:{1}:{2}", IO.Path.GetFileName(uri.AbsolutePath), line, ch), winid, line, ch);

      if (f[0] == "FUNC") {
        // A declared function gets gap long.MaxValue; Cluster counts a function as never run while
        // its gap is still that value.
        script.RetrieveFuncInfo(name, loc, size, length, isGlobal, timestamp, long.MaxValue);
        return;
      }
      callGraph.Parse(winid, name, loc.Location, loc.prettyLoc, timestamp, f[0], size, length, isGlobal);
      if (f[0] == "FUNCENTER") {
        var known = script.GetFuncInfo(loc);
        long gap = 0, last;
        // Only a function's first entry measures a gap and moves the window's last first-run time.
        // For example, first runs at 100 and 1100 give the second one a gap of 1000, while later
        // entries pass a gap of 0.
        if (known == null || known.gap == long.MaxValue) {
          if (lastFirstRun.TryGetValue(winid, out last)) gap = timestamp - last;
          lastFirstRun[winid] = timestamp;
        }
        var func = script.RetrieveFuncInfo(name, loc, size, length, isGlobal, timestamp, gap);
        func.count++;
        if (!firstRuns.ContainsKey(winid)) firstRuns[winid] = new Dictionary<FuncInfo, long>();
        // Keeps the earliest entry per window, so a script shared by two windows gives the
        // function one first-run time in each.
        if (!firstRuns[winid].ContainsKey(func)) firstRuns[winid][func] = timestamp;
      }
    }

    static void Expect(string[] f, int count) {
      // The count must match exactly, so extra fields are rejected as well as missing ones.
      if (f.Length != count)
        throw new FormatException(String.Format("{0} needs {1} fields, found {2}", f[0], count, f.Length));
    }

    static long Number(string[] f, int i) {
      long n;
      if (!long.TryParse(f[i], out n))
        throw new FormatException(String.Format("field {0} \"{1}\" is not a number", i + 1, f[i]));
      return n;
    }

    static WinIdInfo Window(long winid) {
      foreach (var window in WinIdInfo.AllWinIDs)
        if (window.winid == winid) return window;
      throw new FormatException(String.Format("window {0} has no WINDOW record", winid));
    }

    string SavedFile(string savedFile) {
      return IO.Path.Combine(logDirectory, savedFile);
    }

    static string Translated(string savedFile) {
      // Keeps only the file name, so every output lands directly in 'translated'.
      return IO.Path.Combine(TRANSLATED, IO.Path.GetFileName(savedFile));
    }

    string ClusterFile(int cluster) {
      return String.Format("{0}.cluster{1}.js", app, cluster);
    }

    /// <summary>
    /// Assigns each function its cluster: per window, over the functions that ran there in the order of their
    /// first run there, each pause longer than CLUSTER_GAP starts the next cluster and a function that goes with
    /// a function of an earlier cluster joins that cluster; a function takes its lowest cluster over the windows
    /// where it ran, and the functions never run form one last cluster.
    /// </summary>
    Dictionary<FuncInfo, int> Cluster() {
      var clusters = new Dictionary<FuncInfo, int>();
      var neverRun = new List<FuncInfo>();
      // Starts at 1, so if every run function stays in cluster 0, the never-run functions get
      // cluster 1.
      int lastCluster = 1;
      foreach (var window in WinIdInfo.AllWinIDs) {
        foreach (var func in window.GetSortedFunctions())
          if (func.gap == long.MaxValue) neverRun.Add(func);
        Dictionary<FuncInfo, long> ran;
        // A window where no function was entered adds no runs.
        if (!firstRuns.TryGetValue(window.winid, out ran)) continue;
        var own = new Dictionary<FuncInfo, int>();
        int k = 0;
        // Starting from the earliest time means the first function never counts as a pause.
        long previous = ran.Values.Min();
        foreach (var run in ran.OrderBy(r => r.Value)) {
          var func = run.Key;
          // The comparison is strict, so a pause of exactly 1000 ms stays in the same cluster.
          if (run.Value - previous > CLUSTER_GAP) k++;
          previous = run.Value;
          int c = k;
          // c only moves down, so the function ends in the lowest earlier cluster it goes with, or
          // in k when there is none.
          foreach (var earlier in own)
            if (earlier.Value < c && callGraph.GoesWith(window.winid, func.location.Location, earlier.Key.location.Location))
              c = earlier.Value;
          own[func] = c;
          int known;
          // Example: f3 gets cluster 2 in one window and 0 in another, so it keeps 0.
          if (!clusters.TryGetValue(func, out known) || c < known) clusters[func] = c;
          // Tracks one past the highest cluster used, which becomes the never-run cluster.
          lastCluster = Math.Max(lastCluster, c + 1);
        }
      }
      foreach (var func in neverRun) clusters[func] = lastCluster;
      return clusters;
    }

    void Write(Dictionary<FuncInfo, int> clusters) {
      var clusterCode = new SortedDictionary<int, StringBuilder>();
      // A script referenced from several windows is rewritten only once, by the first window that
      // lists it.
      var written = new HashSet<FileInfo>();
      // Ids run across all scripts of one run, so each moved function has its own slot in
      // __dolotoCode.
      int nextId = 0;
      foreach (var window in WinIdInfo.AllWinIDs) {
        foreach (var script in window.ReferencedScripts) {
          if (!written.Add(script)) continue;
          string text = IO.File.ReadAllText(SavedFile(script.savedFile));
          var funcs = new List<FuncInfo>(script.Functions);
          // Sorting by line, then column, lets one forward pass copy the text, and puts outer
          // functions before the ones nested in them.
          funcs.Sort(delegate(FuncInfo x, FuncInfo y) {
            return x.location.line != y.location.line ? x.location.line.CompareTo(y.location.line) : x.location.ch.CompareTo(y.location.ch);
          });
          var result = new StringBuilder();
          // pos is how far the source has been copied, end is where the last moved function ends,
          // and moved counts functions moved or carried along.
          int pos = 0, end = 0, moved = 0;
          foreach (var func in funcs) {
            int start = JavaScriptText.Offset(text, func.location.line, func.location.ch);
            // A function starting inside one already moved travels within its code, like helper
            // inside later, so it needs no stub of its own.
            if (start < end) {
              moved++; // moves with the function that holds it
              continue;
            }
            int cluster = clusters[func];
            // Cluster 0 stays in place without advancing end, so functions nested in it are still
            // visited and can be moved on their own.
            if (cluster == 0) continue;
            string code = text.Substring(start, func.length);
            // Copies the untouched text before the function, then the stub, which keeps the
            // function's header up to its first brace.
            result.Append(text, pos, start - pos).Append(JavaScriptText.Stub(code, ClusterFile(cluster), nextId));
            if (!clusterCode.ContainsKey(cluster)) clusterCode[cluster] = new StringBuilder();
            // The parentheses make eval of the stored code yield the function itself, as in
            // __dolotoCode[1] = "(function later() ...)".
            clusterCode[cluster].AppendFormat("__dolotoCode[{0}] = {1};", nextId++, JavaScriptText.Quote("(" + code + ")")).AppendLine();
            pos = end = start + func.length;
            moved++;
          }
          // The rest of the script after the last moved function.
          string rewritten = result.Append(text, pos, text.Length - pos).ToString();
          IO.File.WriteAllText(Translated(script.savedFile), rewritten);
          Console.WriteLine("{0}: {1} of {2} functions moved, {3} of {4} bytes",
            script.url, moved, funcs.Count, Encoding.UTF8.GetByteCount(rewritten), script.totalSize);
        }
        foreach (var html in window.HTMLFiles) {
          string page = IO.File.ReadAllText(SavedFile(html));
          // The loader goes in front of the first script tag, matched case-insensitively, or at
          // the end of a page without one.
          int at = page.IndexOf("<script", StringComparison.OrdinalIgnoreCase);
          IO.File.WriteAllText(Translated(html), page.Insert(at < 0 ? page.Length : at, "<script src=\"doloto.js\"></script>"));
        }
      }
      // Only clusters that received code get a file, so a cluster with no moved function, such as
      // cluster 2 when the log is cut, has none.
      foreach (var kvp in clusterCode)
        IO.File.WriteAllText(IO.Path.Combine(TRANSLATED, ClusterFile(kvp.Key)), kvp.Value.ToString());
      foreach (var copy in filesToCopy)
        IO.File.Copy(copy, IO.Path.Combine(TRANSLATED, copy), true);
    }
  }
}
