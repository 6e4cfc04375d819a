/*
 * Runs ProtocolUpdate with --js, which reads JsExportProtoList.txt, where each line names an
 * output js file followed by its protos. The test checks the js and .d.ts files it generates and
 * the protos it merges by package, then loads the result in Node and round-trips messages.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class ProtocolUpdateJsTests
    {
        static readonly string ToolDir = Path.Combine(Run.Root, "003_ProtocolUpdate");
        /// <summary>
        /// JsPath is put ahead of PATH, so the program first finds tools in the repo's stubs folder
        /// and the tool's node_modules/.bin.
        /// </summary>
        static readonly string JsPath = Path.Combine(Run.Root, "stubs") + ":" + Path.Combine(ToolDir, "node_modules", ".bin");

        [Fact]
        public void ExportsTheListAndMergesItByPackage()
        {
            string dir = ProtocolUpdateTests.Setup();
            File.WriteAllText(Path.Combine(dir, "hello.proto"), "package game;\nimport \"common.proto\";\nmessage Hello { optional int32 id = 1; optional common.Pos at = 2; }\n");
            File.WriteAllText(Path.Combine(dir, "bye.proto"), "package game;\nmessage Bye { optional string why = 1; }\n");
            File.WriteAllText(Path.Combine(dir, "common.proto"), "package common;\nmessage Pos { optional int32 x = 1; }\n");
            // The two lines of the list give the count of 2 in the printed total.
            File.WriteAllText(Path.Combine(dir, "JsExportProtoList.txt"), "msg.js hello.proto bye.proto\ncommon.js common.proto\n");

            string output = Run.Mono(Path.Combine(dir, "ProtocolUpdate.exe"), "--js", dir, JsPath);

            Assert.Contains("共导出2个文件", output);
            string[] msg = File.ReadAllLines(Path.Combine(dir, "jsprotocol", "msg.js"));
            Assert.Equal("let $protobuf = protobuf;", msg[3]);
            Assert.Equal("$root.game = (function() {", msg[11]);
            Assert.Contains("class Hello", File.ReadAllText(Path.Combine(dir, "jsprotocol", "msg.d.ts")));
            // hello.proto and bye.proto share package game, so both are merged into game.proto,
            // with the import line placed before the package line.
            string merged = File.ReadAllText(Path.Combine(dir, "tmpproto", "game.proto"));
            Assert.Contains("message Hello", merged);
            Assert.Contains("message Bye", merged);
            Assert.Contains("import \"common.proto\";\npackage game;\n", merged);

            // The script uses only single quotes because Run.Node wraps it in double quotes.
            // Encoding and decoding Hello, including its common.Pos from the other package, shows
            // the generated proto_msg.js works.
            string script = "global.protobuf = require('protobufjs/minimal');" +
                " var root = require('" + Path.Combine(dir, "jsprotocol", "proto_msg.js") + "');" +
                " var hello = root.game.Hello.decode(root.game.Hello.encode({ id: 5, at: { x: 3 } }).finish());" +
                " var bye = root.game.Bye.decode(root.game.Bye.encode({ why: 'late' }).finish());" +
                " console.log(hello.id + ' ' + hello.at.x + ' ' + bye.why);";
            Assert.Equal("5 3 late", Run.Node(script, ToolDir));
        }

        [Fact]
        public void WithoutAListNothingIsExported()
        {
            string dir = ProtocolUpdateTests.Setup();
            File.WriteAllText(Path.Combine(dir, "bye.proto"), "package game;\nmessage Bye { optional string why = 1; }\n");

            // With no list file the count is 0, the run still ends normally, and no proto_msg.js
            // is written.
            string output = Run.Mono(Path.Combine(dir, "ProtocolUpdate.exe"), "--js", dir, JsPath);

            Assert.Contains("共导出0个文件", output);
            Assert.Contains("ProtocolUpdate: End...", output);
            Assert.False(File.Exists(Path.Combine(dir, "jsprotocol", "proto_msg.js")));
        }
    }
}
