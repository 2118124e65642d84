/*
 * Runs LogParser end to end and then reads what it wrote into 'translated'. The input is either
 * the shipped sample log or a small log that Log builds. Log writes tab-separated WINDOW, FILE,
 * FUNC, FUNCENTER and FUNCEXIT records with exactly the field counts LogParser expects. Translate
 * runs the parser with the current directory switched to a fresh working folder, because the
 * parser writes to a relative 'translated' folder and copies doloto.js from the current directory.
 * The tests check cluster boundaries, joining by goes-with, clustering per window, cutting the
 * log, and the error reported for a bad record.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Doloto;
using DolotoLib;
using Xunit;

namespace DolotoTests
{
    public class LogParserTests
    {
        /// <summary>
        /// The build output folder, which holds doloto.js, sample/training.log and doloto.exe.
        /// </summary>
        static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;

        // A working folder as doloto expects it: 'translated' and the files to copy.
        static string Prepare(string work)
        {
            Directory.CreateDirectory(Path.Combine(work, "translated"));
            // LogParser.Write copies each of its filesToCopy from the current directory, so every
            // working folder needs its own doloto.js.
            File.Copy(Path.Combine(Output, "doloto.js"), Path.Combine(work, "doloto.js"));
            return work;
        }

        // Runs doloto in a new working folder and returns that folder's 'translated'.
        static string Translate(string log, int maxLineNo)
        {
            string work = Prepare(Temp.Directory());
            string previous = Environment.CurrentDirectory;
            // The switch is undone in the finally block, so a failing run does not leave later
            // tests working in this temp folder.
            Environment.CurrentDirectory = work;
            try
            {
                // "t" prefixes the output names, as in t.cluster1.js and t.goeswith.txt; false
                // turns off echoing each record.
                new LogParser(log, "t", false, maxLineNo).Run();
            }
            finally
            {
                Environment.CurrentDirectory = previous;
            }
            return Path.Combine(work, "translated");
        }

        // A script of one-line functions f1..fn and a log of it in which each entry of 'calls' is
        // "timestamp f<i>" (a call and its return) or "timestamp f<i> f<j>" (f<j> called from f<i>).
        static string Log(int functions, params string[] calls)
        {
            string dir = Temp.Directory();
            // Function i sits alone on line i from column 1, so its length is the whole line's
            // length; record uses that as both the size and length fields.
            var script = Enumerable.Range(1, functions).Select(i => "function f" + i + "() { return " + i + "; }").ToArray();
            File.WriteAllLines(Path.Combine(dir, "a.js"), script);
            // The FILE record maps script hash 9 in window 1 to the saved file a.js, which the
            // parser reads from the log's own folder.
            var log = new[] { "WINDOW\t1\t0\thttp://h/p.html", "FILE\t1\t0\t9\thttp://h/a.js\ta.js\t0\t0" }.ToList();
            // Builds a ten-field record: type, window 1, timestamp, hash 9, line i, column 1,
            // size, length, global flag and name. The last word of call picks the function, so
            // "5000 f1 f2" records f2.
            Func<string, string, string> record = (type, call) =>
            {
                var parts = call.Split(' ');
                int i = int.Parse(parts[parts.Length - 1].Substring(1));
                return String.Join("\t", type, "1", parts[0], "9", i, "1", script[i - 1].Length, script[i - 1].Length, "True", "f" + i);
            };
            // FUNC records at timestamp 0 declare every function, so one that is never entered,
            // such as f5 in the gap test, still exists and lands in the last cluster.
            for (int i = 1; i <= functions; i++) log.Add(record("FUNC", "0 f" + i));
            foreach (string call in calls)
            {
                var parts = call.Split(' ');
                log.Add(record("FUNCENTER", parts[0] + " " + parts[1]));
                // For "ts f<i> f<j>", the enter and exit of f<j> fall between those of f<i>, which
                // makes the call graph see f<j> called from f<i>.
                if (parts.Length == 3)
                {
                    log.Add(record("FUNCENTER", call));
                    log.Add(record("FUNCEXIT", call));
                }
                log.Add(record("FUNCEXIT", parts[0] + " " + parts[1]));
            }
            File.WriteAllLines(Path.Combine(dir, "a.log"), log);
            return Path.Combine(dir, "a.log");
        }

        static string[] Lines(string translated, string file)
        {
            return File.ReadAllLines(Path.Combine(translated, file));
        }

        [Fact]
        public void SampleIsSplitIntoStartUpCodeAndClusters()
        {
            string translated = Translate(Path.Combine(Output, "sample", "training.log"), -1);
            string app = File.ReadAllText(Path.Combine(translated, "app.js"));

            // start stays in app.js unchanged, later becomes a stub, and helper, nested inside
            // later, moves with later's code, so the name helper is gone from app.js.
            Assert.Contains("function start() {\n  show(format(\"start\", counter));\n}", app);
            Assert.Contains("function later() { return eval(__doloto(\"t.cluster1.js\", 1)).apply(this, arguments); }", app);
            Assert.DoesNotContain("helper", app);
            Assert.Equal(new[] { "__dolotoCode[1] = \"(function later() {\\n  counter = counter + 1;\\n  var helper = function (n) {\\n    return n + counter;\\n  };\\n  return show(format(\\\"later\\\", helper(10)));\\n})\";" },
                Lines(translated, "t.cluster1.js"));
            // unused and neverCalled never ran, so they form the last cluster; ids follow source
            // order across the script, which is why later holds 1 between them.
            Assert.Equal(new[] { "__dolotoCode[0] = \"(function unused(x) {\\n  return \\\"unused \\\" + x;\\n})\";", "__dolotoCode[2] = \"(function neverCalled() {\\n  return \\\"never\\\";\\n})\";" },
                Lines(translated, "t.cluster2.js"));
            Assert.Contains("function format(label, value) {", File.ReadAllText(Path.Combine(translated, "lib.js")));
            // doloto.js is inserted in front of the page's first script tag.
            Assert.Contains("<script src=\"doloto.js\"></script><script src=\"lib.js\"></script>", File.ReadAllText(Path.Combine(translated, "index.html")));
            Assert.Equal(File.ReadAllText(Path.Combine(Output, "doloto.js")), File.ReadAllText(Path.Combine(translated, "doloto.js")));
            Assert.Contains("ENTRY\t7002:14:16\t7002:12:1", Lines(translated, "t.goeswith.txt"));
        }

        [Fact]
        public void EachPauseLongerThanTheGapStartsTheNextCluster()
        {
            // First runs at 100, 1100, 2101 and 2200 give pauses of 1000, 1001 and 99. Only 1001
            // exceeds the gap, so f1 and f2 stay in cluster 0 and f3 and f4 form cluster 1. f5
            // never ran and gets cluster 2. Ids go 0, 1, 2 in source order over the moved
            // functions.
            string translated = Translate(Log(5, "100 f1", "1100 f2", "2101 f3", "2200 f4"), -1);
            var script = Lines(translated, "a.js");

            Assert.Equal("function f2() { return 2; }", script[1]);
            Assert.Equal("function f3() { return eval(__doloto(\"t.cluster1.js\", 0)).apply(this, arguments); }", script[2]);
            Assert.Equal("function f5() { return eval(__doloto(\"t.cluster2.js\", 2)).apply(this, arguments); }", script[4]);
            Assert.Equal(new[] { "__dolotoCode[0] = \"(function f3() { return 3; })\";", "__dolotoCode[1] = \"(function f4() { return 4; })\";" },
                Lines(translated, "t.cluster1.js"));
        }

        [Fact]
        public void FunctionThatGoesWithAnEarlierClusterJoinsIt()
        {
            // f2 first runs at 5000, 4900 ms after f1, which would open cluster 1. Because it is
            // called from f1, it goes with f1 and joins cluster 0, so it stays in place. f3
            // follows 1 ms later in cluster 1.
            var script = Lines(Translate(Log(3, "100 f1", "5000 f1 f2", "5001 f3"), -1), "a.js");

            Assert.Equal("function f2() { return 2; }", script[1]);
            Assert.StartsWith("function f3() { return eval(__doloto(\"t.cluster1.js\"", script[2]);
        }

        [Fact]
        public void EachWindowClustersOnlyWhatRanInIt()
        {
            // a.js is shared. Window 1 runs its f2 just after a pause that b.js's f1 ends, and its f3 after a
            // second pause; window 2 opens later and runs f3 at its start.
            string dir = Temp.Directory();
            File.WriteAllLines(Path.Combine(dir, "a.js"), new[] { "function f1() { return 1; }", "function f2() { return 2; }", "function f3() { return 3; }" });
            File.WriteAllLines(Path.Combine(dir, "b.js"), new[] { "function f1() { return 1; }" });
            var log = new[] { "WINDOW\t1\t0\thttp://h/p.html", "FILE\t1\t0\t9\thttp://h/a.js\ta.js\t0\t0", "FILE\t1\t0\t8\thttp://h/b.js\tb.js\t0\t0" }.ToList();
            // Each call is an enter and an exit at the same timestamp; 27 is the length of every
            // one-line function here.
            Action<int, int, int, int> call = (window, timestamp, hash, i) =>
            {
                foreach (var type in new[] { "FUNCENTER", "FUNCEXIT" })
                    log.Add(String.Join("\t", type, window, timestamp, hash, i, 1, 27, 27, "True", "f" + i));
            };
            call(1, 100, 9, 1);
            call(1, 5000, 8, 1);
            call(1, 5001, 9, 2);
            // Window 1 gives a.js's f1 cluster 0 and b.js's f1, entered 4900 ms later, cluster 1.
            // a.js's f2 joins it 1 ms after that, and f3 gets cluster 2 after 3999 ms.
            call(1, 9000, 9, 3);
            log.Add("WINDOW\t2\t9500\thttp://h/q.html");
            // Window 2 needs its own FILE record for hash 9, since ParseFunction finds the script
            // through the window and rejects it while it has no url.
            log.Add("FILE\t2\t9500\t9\thttp://h/a.js\ta.js\t0\t0");
            // f3 runs first in window 2, so it gets cluster 0 there and, taking its lowest
            // cluster, stays in place.
            call(2, 9600, 9, 3);
            File.WriteAllLines(Path.Combine(dir, "a.log"), log);

            var script = Lines(Translate(Path.Combine(dir, "a.log"), -1), "a.js");

            Assert.Equal("function f1() { return 1; }", script[0]);
            Assert.StartsWith("function f2() { return eval(__doloto(\"t.cluster1.js\"", script[1]);
            Assert.Equal("function f3() { return 3; }", script[2]);
        }

        [Fact]
        public void MaxLinesCutsTheLog()
        {
            // Reading stops after 17 records, so the clustering sees only the start of the sample.
            string translated = Translate(Path.Combine(Output, "sample", "training.log"), 17);

            Assert.Equal(3, Lines(translated, "t.cluster1.js").Length);
            Assert.False(File.Exists(Path.Combine(translated, "t.cluster2.js")));
        }

        [Fact]
        public void MalformedRecordEndsTheProgramWithItsLine()
        {
            string log = Log(1);
            // A fourth record whose timestamp field "soon" is not a number; Number reports index 2
            // as field 3.
            File.AppendAllText(log, "FUNCENTER\t1\tsoon\t9\t1\t1\t27\t27\tTrue\tf1\n");
            string work = Prepare(Path.GetDirectoryName(log));
            // Runs the program in its own process, because a bad record makes the parser call
            // Environment.Exit(1), which would end the test host.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Output, "doloto.exe") + "\" -a t a.log")
            {
                WorkingDirectory = work,
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (var doloto = Process.Start(start))
            {
                // Standard error is read to the end before waiting, so the child cannot block on a
                // full pipe.
                string error = doloto.StandardError.ReadToEnd();
                doloto.WaitForExit();
                Assert.Equal("line 4: field 3 \"soon\" is not a number", error.Trim());
                Assert.Equal(1, doloto.ExitCode);
            }
        }
    }
}
