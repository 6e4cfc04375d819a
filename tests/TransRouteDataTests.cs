/*
 * Runs TransRouteData on an XML route file and loads the js module it writes in Node to check the
 * data.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class TransRouteDataTests
    {
        static readonly string Exe = Path.Combine(Run.ProgramDir("004_TransRouteData"), "TransRouteData.exe");

        [Fact]
        public void WritesEachRouteAsAModuleEntry()
        {
            string dir = Run.TempDir();
            File.WriteAllText(Path.Combine(dir, "route.xml"),
                "<root>\n" +
                "  <RouteData ID=\"3\" StartPosX=\"1.5\" StartPosY=\"-2\" LifeTime=\"10\">\n" +
                "    <PointData Speed=\"4\" Ratotion=\"90\" Gradient=\"0.5\" Duration=\"2\"/>\n" +
                "    <PointData Speed=\"6\" Ratotion=\"45\" Gradient=\"0\" Duration=\"1.25\"/>\n" +
                "  </RouteData>\n" +
                "  <RouteData ID=\"8\" StartPosX=\"0\" StartPosY=\"0\" LifeTime=\"5\"/>\n" +
                "</root>\n");

            Run.Mono(Exe, "route.xml out.js", dir);

            // getData looks a route up by its ID, and getAllData's keys come back as strings "3"
            // and "8". Route 8 has no PointData elements and gets an empty array.
            string output = Run.Node("var m = require('./out.js'); var r = m.getData(3);" +
                " console.log(JSON.stringify([r, Object.keys(m.getAllData()), m.getData(8).PointData.length]));", dir);

            // Attribute text becomes JSON numbers, e.g. "-2" becomes -2 and "1.25" stays 1.25.
            Assert.Equal("[{\"ID\":3,\"StartPosX\":1.5,\"StartPosY\":-2,\"LifeTime\":10,\"PointData\":[" +
                "{\"Speed\":4,\"Ratotion\":90,\"Gradient\":0.5,\"Duration\":2}," +
                "{\"Speed\":6,\"Ratotion\":45,\"Gradient\":0,\"Duration\":1.25}]},[\"3\",\"8\"],0]", output);
        }

        [Fact]
        public void NeedsExactlyTwoArguments()
        {
            string dir = Run.TempDir();
            File.WriteAllText(Path.Combine(dir, "route.xml"), "<root/>");
            // A third argument makes the program print its usage message and write no output file.
            Assert.Contains("需要传源文件与目标文件", Run.Mono(Exe, "route.xml out.js extra", dir));
            Assert.False(File.Exists(Path.Combine(dir, "out.js")));
        }
    }
}
