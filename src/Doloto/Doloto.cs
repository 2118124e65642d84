/*
 * Parses command-line flags, checks that the input file, the application name, a "translated"
 * directory and each file in LogParser.filesToCopy are present, and then hands the work to
 * LogParser. CallGraph builds per-window call trees from a stream of enter and exit events. Each
 * event goes through CallGraph.Parse, which tracks the earliest enter and latest exit timestamp
 * per window and forwards the event to a per-window Parser.State that keeps a stack of open calls.
 * The states fill dictionaries shared with CallGraph through CallGraphState. WrapUp must run after
 * the last event, because it closes calls still open and only then computes Roots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.IO.Compression;
using DolotoLib;
using AjaxView.JavaScript;
using System.Diagnostics.CodeAnalysis;

namespace Doloto {
  class Program {
    static bool VERBOSE = false;
    static string APP = null;
    /// <summary>
    /// Stays -1 unless "-m" supplies a value; it is passed on to LogParser unchanged.
    /// </summary>
    static int MAX_LINE_NO = -1;
    static string FILE = null;

    /// <summary>
    /// Arguments are read left to right. "-a" and "-m" consume the following argument. Any other
    /// argument, including an unrecognised flag, is taken as the input file, and the last one seen
    /// is kept.
    /// </summary>
    static void Main(string[] args) {
      for (int i = 0; i < args.Length; i++) {
        var a = args[i];
        if (a.Equals("-v")) VERBOSE = true;
        else if (a.Equals("-a")) APP = args[++i];
        else if (a.Equals("-m")) MAX_LINE_NO = Int32.Parse(args[++i]);
        else FILE = a;
      }
      if(FILE == null) {
        System.Console.Error.WriteLine("Please specify the input file name");
        System.Environment.Exit(1);
      }
      if(APP == null) {
        System.Console.Error.WriteLine("Please specify the application name with -a <app>");
        System.Environment.Exit(1);
      }
      // The path is relative, so the check depends on the current working directory.
      if(!System.IO.Directory.Exists("translated")) {
        System.Console.Error.WriteLine("Expecting directory 'translated' to be present");
        System.Environment.Exit(1);
      }
      foreach(var file in LogParser.filesToCopy)
        if(!System.IO.File.Exists(file)) {
          System.Console.Error.WriteLine("Expecting file '{0}' to be present", file);
          System.Environment.Exit(1);
        }

      new LogParser(FILE, APP, VERBOSE, MAX_LINE_NO).Run();
    }
  }

public class CallGraph {
    /// <summary>
    /// Holds references to CallGraph's own dictionaries, not copies, so entries the parser adds are
    /// visible through CallGraph's fields.
    /// </summary>
    class CallGraphState {
      public Dictionary<long, HashSet<CallGraph.Node>> Nodes { get; private set; }
      public Dictionary<long, long> StartTimestamp { get; private set; }
      public Dictionary<long, long> EndTimestamp { get; private set; }
      public Dictionary<long, Dictionary<string, HashSet<string>>> GoesWith { get; private set; }
      
      public CallGraphState(Dictionary<long, long> startTimestamp, Dictionary<long, long> endTimestamp, Dictionary<long, HashSet<Node>> nodes, Dictionary<long, Dictionary<string, HashSet<string>>> goesWith) {
        StartTimestamp = startTimestamp;
        EndTimestamp = endTimestamp;
        Nodes = nodes;
        GoesWith = goesWith;
      }
    }
    
    /// <summary>
    /// One call instance in one window. Predecessors holds at most one entry, the caller, because a
    /// node is linked only when it is popped, and it is popped once. Successors lists callees in
    /// the order their exits were matched.
    /// </summary>
    public class Node {
      public long WinID { get; private set; }
      public string FunctionName { get; private set; }
      public string Location { get; private set; }
      public string PrettyLocation { get; private set; }
      public long EnterTimestamp { get; private set; }
      public long ExitTimestamp { get; set; }
      public string Type { get; private set; }
      public long Size { get; private set; }
      public int LengthInBytes { get; private set; }
      public bool IsGlobal { get; private set; }
      public LinkedList<Node> Successors { get; private set; }
      public LinkedList<Node> Predecessors { get; private set; }

      public Node(long winID, string functionName, string location, string prettyLocation, long enterTimestamp, string type, long size, int lengthInBytes, bool isGlobal) {
        WinID = winID;
        FunctionName = functionName;
        Location = location;
        PrettyLocation = prettyLocation;
        EnterTimestamp = enterTimestamp;
        Type = type;
        Size = size;
        LengthInBytes = lengthInBytes;
        IsGlobal = isGlobal;
        // -1 marks a call whose exit has not been matched yet.
        ExitTimestamp = -1;
        Successors = new LinkedList<Node>();
        Predecessors = new LinkedList<Node>();
      }
    }
    
    class Parser {
      CallGraphState callGraphState;
      Dictionary<long, State> parseState;

      public Parser(CallGraphState callGraphState) {
        this.callGraphState = callGraphState;
        this.parseState = new Dictionary<long, State>();
      }

      /// <summary>
      /// Per-window parse state. currentRoot is the node whose location is recorded as the partner
      /// of each newly entered call.
      /// </summary>
      public class State {
        long winID;
        Stack<CallGraph.Node> state;
        HashSet<CallGraph.Node> nodes;
        Dictionary<string, HashSet<string>> goesWith;
        CallGraph.Node currentRoot;

        public State(long winID, HashSet<CallGraph.Node> nodes, Dictionary<string, HashSet<string>> goesWith) {
          state = new Stack<Node>();
          this.winID = winID;
          this.nodes = nodes;
          this.goesWith = goesWith;
          this.currentRoot = null;
        }
        /// <summary>
        /// The first enter while currentRoot is null becomes the root. Every later enter records
        /// currentRoot.Location under the new node's Location, not its PrettyLocation. currentRoot
        /// changes only in Pop, so for enter A, enter B, enter C, both B and C get the partner A.
        /// </summary>
        void Push(string functionName, string location, string prettyLocation, long enterTimestamp, string type, long size, int lengthInBytes, bool isGlobal) {
          var node = new Node(winID, functionName, location, prettyLocation, enterTimestamp, type, size, lengthInBytes, isGlobal);
          if (currentRoot == null) 
            currentRoot = node;
          else {
            HashSet<string> set;
            if (!goesWith.ContainsKey(location)) set = goesWith[location] = new HashSet<string>();
            else set = goesWith[location];
            set.Add(currentRoot.Location);
          }
          state.Push(node);
          nodes.Add(node);
        }
        /// <summary>
        /// Pops until it finds a node with the same FunctionName and PrettyLocation. Nodes skipped
        /// on the way get no exit time and no caller. Example: with stack A,B,C (C on top), an exit
        /// for B discards C, stamps B, makes A the currentRoot and appends B to A.Successors. If no
        /// node matches, the stack ends up empty and the root is cleared.
        /// </summary>
        void Pop(string functionName, string location, string prettyLocation, long exitTimestamp, string type, long size, int lengthInBytes, bool isGlobal) {
          bool success = false;
          Node node = null;
          do {
            if (state.Count == 0) {
              break;
            }
            node = state.Pop();
            success = node.FunctionName == functionName && node.PrettyLocation == prettyLocation;
          } while (success == false) ;

          if (success == false) { 
            currentRoot = null;
            return;
          }

          node.ExitTimestamp = exitTimestamp;
          // The outermost open call has closed, so the next enter starts a new root.
          if(state.Count == 0) { 
            currentRoot = null;
            return;
          }
          var peek = state.Peek();
          currentRoot = peek;
          if(peek == null) return;
          peek.Successors.AddLast(node);
          node.Predecessors.AddLast(peek);
        }
        public void Parse(string functionName, string location, string prettyLocation, long timestamp, string type, long size, int lengthInBytes, bool isGlobal) {
          // The event type is matched by substring. Other types leave the stack untouched.
          if(type.Contains("FUNCENTER")) 
            Push(functionName, location, prettyLocation, timestamp, type, size, lengthInBytes, isGlobal);
          else if(type.Contains("FUNCEXIT"))
            Pop(functionName, location, prettyLocation, timestamp, type, size, lengthInBytes, isGlobal);
        }
        /// <summary>
        /// Closes calls still open at the end of the log, innermost first, so each callee's exit
        /// time is settled before its caller reads it. A node without callees gets a zero-length
        /// span (exit = enter). Otherwise it takes the exit time of its last callee. Example: with
        /// stack A,B where B has no callees, B's exit is set to its own enter time, B is appended
        /// to A, and A's exit then equals B's.
        /// </summary>
        public void PopAll() {
          while(state.Count != 0) {
            var node = state.Pop();

            if (node.Successors.Count == 0) node.ExitTimestamp = node.EnterTimestamp;
            else node.ExitTimestamp = node.Successors.Last.Value.ExitTimestamp;

            if(state.Count != 0) {
              var n = state.Peek();
              n.Successors.AddLast(node);
              node.Predecessors.AddLast(n);
            }
          }

        }
      }

      /// <summary>
      /// Creates the window's state on first use and registers its node set and goes-with
      /// dictionary in the shared state. This is the only place those per-window entries are
      /// created.
      /// </summary>
      public State GetState(long winID) {
        if (!parseState.ContainsKey(winID)) {
          var set = callGraphState.Nodes[winID] = new HashSet<CallGraph.Node>();
          var goesWith = callGraphState.GoesWith[winID] = new Dictionary<string, HashSet<string>>();
          return parseState[winID] = new State(winID, set, goesWith);
        } else return parseState[winID];
      }

      public void WrapUp() { 
        foreach(var kvp in parseState) {

          kvp.Value.PopAll();

        }
      }
    }
    
    Dictionary<long, HashSet<CallGraph.Node>> nodes;
    public Dictionary<long, long> StartTimestamp { get; private set; }
    public Dictionary<long, long> EndTimestamp { get; private set; }
    Dictionary<long, Dictionary<string, HashSet<string>>> goesWith;


    readonly Parser theParser;

    /// <summary>
    /// The dictionaries created here are handed to the parser by reference, so parsing fills these
    /// fields directly.
    /// </summary>
    public CallGraph(bool mergeNodes) {
      nodes = new Dictionary<long, HashSet<Node>>();
      StartTimestamp = new Dictionary<long, long>();
      EndTimestamp = new Dictionary<long, long>();
      goesWith = new Dictionary<long, Dictionary<string, HashSet<string>>>();
      theParser = new Parser(new CallGraphState(StartTimestamp, EndTimestamp, nodes, goesWith));
    }

    /// <summary>
    /// StartTimestamp keeps the smallest FUNCENTER time per window and EndTimestamp the largest
    /// FUNCEXIT time. For example, enters at 50 and then 20 leave 20. Events of any type still
    /// create the window's state.
    /// </summary>
    public void Parse(long winID, string functionName, string location, string prettyLocation, long timestamp, string type, long size, int lengthInBytes, bool isGlobal) {
      if(type.Contains("FUNCENTER")) {
        if(!StartTimestamp.ContainsKey(winID) || StartTimestamp[winID] > timestamp) 
          StartTimestamp[winID] = timestamp;
      } else if(type.Contains("FUNCEXIT")) {
        if(!EndTimestamp.ContainsKey(winID) || EndTimestamp[winID] < timestamp) 
          EndTimestamp[winID] = timestamp;
      }
      theParser.GetState(winID).Parse(functionName, location, prettyLocation, timestamp, type, size, lengthInBytes, isGlobal);      
    }
    public Dictionary<long, HashSet<Node>> Roots { get; private set; }

    /// <summary>
    /// A root is any node without a caller. This includes calls discarded during an unmatched exit,
    /// since they never receive one.
    /// </summary>
    void FindTheRoots() {
      Roots = new Dictionary<long, HashSet<Node>>();

      foreach(var kvp in nodes) {
        HashSet<Node> set = Roots[kvp.Key] = new HashSet<Node>();
        foreach(var node in kvp.Value) {
          if(node.Predecessors.Count == 0) {
            set.Add(node);
          }
        }
      }
    }
    public void WrapUp() { 
      theParser.WrapUp();
      FindTheRoots();
    }

    /// <summary>
    /// The dictionary is keyed by the Location strings that Push recorded. A winID that was never
    /// parsed makes the indexer throw KeyNotFoundException.
    /// </summary>
    public bool GoesWith(long winID, string prettyLocationCallee, string prettyLocationCaller) { 
      var dict = goesWith[winID];
      HashSet<string> set;
      dict.TryGetValue(prettyLocationCallee, out set);
      if (set == null) return false;
      else 
        return set.Contains(prettyLocationCaller);
    }

    /// <summary>
    /// Overwrites the file. Each window is written as a "WINID" line, then one tab-separated
    /// "ENTRY" line per location followed by its partner locations, then "DONE".
    /// </summary>
    public void DumpGoesWithToFile(string filename) {
      using(TextWriter tw = new StreamWriter(filename, false)) {
        foreach(var kvp in goesWith) {
          tw.WriteLine("WINID\t{0}", kvp.Key);
          foreach(var keyset in kvp.Value) {
            tw.Write("ENTRY\t{0}", keyset.Key);
            foreach(var set in keyset.Value) {
              tw.Write("\t{0}", set);
            }
            tw.WriteLine();
          }
          tw.WriteLine("DONE");
        }
      }
    }
  }
}
