/*
 * Unit tests of two model classes. CallGraphTests feeds enter and exit events straight to
 * CallGraph.Parse and, after WrapUp, checks how a mismatched exit is matched, which calls go with
 * which, and how calls still open are closed. StateManagerTests takes a checkpoint of the static
 * windows and files, empties them, and restores them, also checking what happens with unknown
 * tokens.
 */
using System;
using System.Linq;
using Doloto;
using Xunit;

namespace DolotoTests
{
    public class CallGraphTests
    {
        static void Call(CallGraph graph, long window, string type, string name, long timestamp)
        {
            // The location key is "loc:" plus the name, the pretty location is "<name>.js:1:1",
            // and size and length are both 10.
            graph.Parse(window, name, "loc:" + name, name + ".js:1:1", timestamp, type, 10, 10, true);
        }

        [Fact]
        public void MismatchedExitsPopToTheirFunctionAndOpenCallsEndAtWrapUp()
        {
            var graph = new CallGraph(false);
            Call(graph, 1, "FUNCENTER", "a", 1);
            Call(graph, 1, "FUNCENTER", "b", 2);
            // The exit names a while b is still open; the test expects the stack to pop back to a.
            Call(graph, 1, "FUNCEXIT", "a", 3);
            // An exit of a function that never entered.
            Call(graph, 1, "FUNCEXIT", "never", 4);
            Call(graph, 1, "FUNCENTER", "c", 5);
            Call(graph, 1, "FUNCENTER", "d", 6);
            // Window 2 keeps its own call stack, apart from window 1.
            Call(graph, 2, "FUNCENTER", "x", 7);
            Call(graph, 2, "FUNCENTER", "y", 8);
            graph.WrapUp();

            Assert.True(graph.GoesWith(1, "loc:b", "loc:a"));
            Assert.True(graph.GoesWith(1, "loc:d", "loc:c"));
            Assert.False(graph.GoesWith(1, "loc:d", "loc:a"));
            Assert.Equal(new[] { "a", "b", "c" }, graph.Roots[1].Select(n => n.FunctionName).OrderBy(n => n));
            var x = graph.Roots[2].Single();
            // x never exits, so WrapUp closes it at 8, the last timestamp seen in window 2.
            Assert.Equal(8, x.ExitTimestamp);
            Assert.Equal("y", x.Successors.Single().FunctionName);
        }
    }

    public class StateManagerTests
    {
        [Fact]
        public void CheckpointSavesEmptiesAndRestoresTheModel()
        {
            // The singleton and the static model are shared by the whole test process.
            var state = StateManager.Singleton;
            state.DoInitialization();
            var window = new WinIdInfo(1, "http://h/p.html");
            var file = FileInfo.GetFileInfo(5);

            object token = state.DoCheckpoint();
            FileInfo.ClearAllFiles();
            new WinIdInfo(3, "http://h/r.html");
            state.DoInitialization();
            // Initialization after the checkpoint drops the window created in between.
            Assert.Empty(WinIdInfo.AllWinIDs);
            Assert.Null(FileInfo.GetFileInfo(5, false));
            new WinIdInfo(2, "http://h/q.html");
            // A token that no checkpoint returned is rejected both when requesting state and when
            // undoing.
            Assert.Throws<CheckpointStateNotFoundException>(() => state.RequestState(new object()));
            Assert.Equal("Restoring checkpoint with invalid token.", Assert.Throws<Exception>(() => state.UndoCheckpoint(new object())).Message);

            // Undo brings back the very objects saved at the checkpoint and drops window 2, which
            // was made afterwards.
            state.UndoCheckpoint(token);
            Assert.Same(window, WinIdInfo.AllWinIDs.Single());
            Assert.Same(file, FileInfo.GetFileInfo(5, false));
            Assert.Equal("Reporting state of an invalid checkpoint", Assert.Throws<Exception>(() => state.ReportState(1, 2)).Message);
        }
    }
}
