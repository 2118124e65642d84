/*
 * Tests the command-line entry of DolotoDataCodec. One test packs a folder with "c", which leaves
 * doloto.files.zip inside that folder, then unpacks the archive with "d" into another folder and
 * compares the files. The other test checks the exact message thrown for each wrong argument list.
 * Temp gives every test a fresh folder of its own. Parallel runs are turned off for the assembly
 * because tests share process-wide state, such as the current directory that LogParserTests
 * switches and the model singletons.
 */
using System;
using System.IO;
using DolotoSupport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DolotoTests
{
    public class DolotoCompressTests
    {
        [Fact]
        public void PacksAFolderAndUnpacksItElsewhere()
        {
            string root = Temp.Directory();
            string data = Path.Combine(root, "data");
            Directory.CreateDirectory(Path.Combine(data, "sub", "deep"));
            // The text names the packed folder itself, so the assertion below can check that
            // unpacking writes the output folder's path in its place.
            File.WriteAllText(Path.Combine(data, "top.txt"), "log kept in " + data + "/top.txt");
            // A nested folder and non-ASCII text check that subfolders and encoding survive the
            // round trip.
            File.WriteAllText(Path.Combine(data, "sub", "deep", "inner.txt"), "ünïcode");

            DolotoDataCodec.Run(new[] { "c", data + Path.DirectorySeparatorChar });
            string output = Path.Combine(root, "out");
            DolotoDataCodec.Run(new[] { "d", Path.Combine(data, "doloto.files.zip"), output });

            Assert.Equal("log kept in " + output + "/top.txt", File.ReadAllText(Path.Combine(output, "top.txt")));
            Assert.Equal("ünïcode", File.ReadAllText(Path.Combine(output, "sub", "deep", "inner.txt")));
        }

        [Theory]
        [InlineData(new string[0], "usage: DolotoCompress [c|d] [options]")]
        [InlineData(new[] { "x" }, "usage: DolotoCompress [c|d] [options]")]
        [InlineData(new[] { "c" }, "usage: DolotoCompress [c] [doloto data dir]")]
        [InlineData(new[] { "c", "/no/such/dir" }, "Directory /no/such/dir does not exist")]
        [InlineData(new[] { "d", "a.zip" }, "usage: DolotoCompress [d] [compressed doloto data] [output dir]")]
        [InlineData(new[] { "d", "/no/such.zip", "out" }, "File /no/such.zip does not exist")]
        public void WrongArgumentsThrowTheirUsage(string[] args, string message)
        {
            // Assert.Throws matches the exact type, so each case must throw a plain Exception and
            // not a subclass.
            Assert.Equal(message, Assert.Throws<Exception>(() => DolotoDataCodec.Run(args)).Message);
        }
    }

    static class Temp
    {
        public static string Directory()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a new folder
            // name.
            string dir = Path.Combine(Path.GetTempPath(), "doloto-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
