/*
 * Runs ProtocolUpdate on .proto files in a copy of its build output and checks the .pb.h and
 * .pb.cc files and Lua files it generates. It also checks its change tracking through proto.check,
 * the error when protoc is missing, and how --import lets protos import from a shared folder.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class ProtocolUpdateTests
    {
        /// <summary>A copy of the build output, in a folder whose name has a space, two folders below a share/protocol folder.</summary>
        internal static string Setup()
        {
            // With this layout, ../../share/protocol from the working folder lies inside the temp
            // folder, and the space in "my work" is passed in every path the program uses.
            string dir = Path.Combine(Run.TempDir(), "client", "proto", "my work");
            Run.CopyDir(Run.ProgramDir("003_ProtocolUpdate"), dir);
            return dir;
        }

        static string Update(string dir, string args)
        {
            return Run.Mono(Path.Combine(dir, "ProtocolUpdate.exe"), args, dir);
        }

        static void WriteProto(string path, string package, string body)
        {
            // proto2 syntax is declared because the message fields use optional.
            File.WriteAllText(path, "syntax = \"proto2\";\npackage " + package + ";\n" + body + "\n");
        }

        [Fact]
        public void RegeneratesOnlyTheProtosThatChanged()
        {
            string dir = Setup();
            WriteProto(Path.Combine(dir, "login.proto"), "login", "message Login { optional string name = 1; }");
            WriteProto(Path.Combine(dir, "chat.proto"), "chat", "message Say { optional string text = 1; }");

            string first = Update(dir, "");

            Assert.Contains("ProtocolUpdate: login", first);
            Assert.Contains("ProtocolUpdate: chat", first);
            Assert.Contains("class Login", File.ReadAllText(Path.Combine(dir, "login.pb.h")));
            Assert.True(File.Exists(Path.Combine(dir, "login.pb.cc")));
            Assert.Contains("class Say", File.ReadAllText(Path.Combine(dir, "chat.pb.h")));
            Assert.True(File.Exists(Path.Combine(dir, "chat.pb.cc")));

            // Deleting both headers and changing only chat.proto shows the second run skips login:
            // its header is not recreated.
            File.Delete(Path.Combine(dir, "login.pb.h"));
            File.Delete(Path.Combine(dir, "chat.pb.h"));
            WriteProto(Path.Combine(dir, "chat.proto"), "chat", "message Shout { optional string text = 1; }");
            string second = Update(dir, "");

            Assert.DoesNotContain("ProtocolUpdate: login", second);
            Assert.False(File.Exists(Path.Combine(dir, "login.pb.h")));
            Assert.Contains("class Shout", File.ReadAllText(Path.Combine(dir, "chat.pb.h")));
        }

        [Fact]
        public void StopsWithoutProtoc()
        {
            string dir = Setup();
            // With protoc.exe gone the program stops before starting, and writes no proto.check.
            File.Delete(Path.Combine(dir, "protoc.exe"));
            WriteProto(Path.Combine(dir, "login.proto"), "login", "message Login { optional string name = 1; }");

            string output = Update(dir, "");

            // The reported path joins the folder and protoc.exe with a backslash.
            Assert.Contains("error: can't find " + dir + "\\protoc.exe", output);
            Assert.DoesNotContain("ProtocolUpdate: Start...", output);
            Assert.False(File.Exists(Path.Combine(dir, "proto.check")));
        }

        [Fact]
        public void ImportFindsProtosInTheSharedFolder()
        {
            string dir = Setup();
            string share = Path.Combine(dir, "..", "..", "share", "protocol");
            Directory.CreateDirectory(share);
            WriteProto(Path.Combine(share, "common.proto"), "common", "message Pos { optional int32 x = 1; }");
            WriteProto(Path.Combine(dir, "move.proto"), "move", "import \"common.proto\";\nmessage Move { optional common.Pos to = 1; }");

            // Without --import, protoc is not pointed at the shared folder, so common.Pos is
            // undefined; with the flag, move.proto compiles.
            Assert.Contains("\"common.Pos\" is not defined", Update(dir, ""));
            Update(dir, "--import");

            Assert.Contains("class Move", File.ReadAllText(Path.Combine(dir, "move.pb.h")));
        }

        [Fact]
        public void LuaRunsEveryProtoThroughThePlugin()
        {
            string dir = Setup();
            WriteProto(Path.Combine(dir, "login.proto"), "login", "message Login { optional string name = 1; }");
            WriteProto(Path.Combine(dir, "chat.proto"), "chat", "message Say { optional string text = 1; }");
            Update(dir, "");
            File.Delete(Path.Combine(dir, "chat.pb.h"));

            // --lua writes a Lua file for chat.proto although it has not changed since the last
            // run, and it does not recreate chat.pb.h.
            Update(dir, "--lua");

            Assert.Contains("login.proto", File.ReadAllText(Path.Combine(dir, "luaprotocol", "login_pb.lua")));
            Assert.Contains("chat.proto", File.ReadAllText(Path.Combine(dir, "luaprotocol", "chat_pb.lua")));
            Assert.False(File.Exists(Path.Combine(dir, "chat.pb.h")));

            Directory.Delete(Path.Combine(dir, "luaprotocol"), true);
            // The luaprotocol folder is deleted first, so it is rebuilt only by the run with --vs
            // added.
            Update(dir, "--lua --vs");

            Assert.Contains("login.proto", File.ReadAllText(Path.Combine(dir, "luaprotocol", "login_pb.lua")));
            Assert.Contains("chat.proto", File.ReadAllText(Path.Combine(dir, "luaprotocol", "chat_pb.lua")));
        }
    }
}
