/*
 * Runs the Excel export program end to end on .xls workbooks written with NPOI and checks the XML,
 * TypeScript, Lua and client and server C++ files it produces. Most tests copy the build output to
 * a temp folder, put the sheets beside the exe, and run its "auto" mode with a separate working
 * folder, where the output folders appear. A sheet's rows are read as field names, descriptions,
 * types and one more header row, with data from the fifth row on. A second auto run uses the
 * CFG.check file left beside the exe by the first run to skip sheets that did not change. The last
 * test instead drives the form's buttons in this process.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Tests
{
    public class ExeclExportTests
    {
        /// <summary>
        /// Each test copies this folder through Setup instead of running in it, so each test gets
        /// its own sheets and its own CFG.check.
        /// </summary>
        static readonly string ExeDir = Run.ProgramDir("001_ExeclExport");

        /// <summary>Writes an .xls whose first sheet is Sheet1; numbers go in as numeric cells, null leaves a cell empty.</summary>
        static void WriteSheet(string path, params string[][] rows)
        {
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; ++r)
            {
                IRow row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; ++c)
                {
                    double number;
                    // A null cell is never created, so the reader sees an empty cell there; the
                    // Shield row uses this to get empty vectors.
                    if (rows[r][c] == null)
                        continue;
                    // A value that parses as an invariant-culture double becomes a numeric cell,
                    // so "1" and "1.5" are numbers while "true" and "1,2" stay text, because Float
                    // style does not allow a thousands comma. The export must turn those numbers
                    // back into text, e.g. Rate 1.5 appears as "1.5" in the XML.
                    if (double.TryParse(rows[r][c], NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        row.CreateCell(c).SetCellValue(number);
                    else
                        row.CreateCell(c).SetCellValue(rows[r][c]);
                }
            }
            // File.Create overwrites an existing file, which lets a test rewrite the same sheet
            // with one changed cell.
            using (FileStream file = File.Create(path))
            {
                book.Write(file);
            }
        }

        /// <summary>A copy of the build output, for the sheets to go beside the exe, and an empty working folder.</summary>
        static string[] Setup()
        {
            string dir = Run.TempDir();
            string exeDir = Path.Combine(dir, "exe");
            string work = Path.Combine(dir, "work");
            Run.CopyDir(ExeDir, exeDir);
            Directory.CreateDirectory(work);
            // Tests use dirs[0] for the exe folder holding the sheets and dirs[1] for the working
            // folder that receives the output.
            return new string[] { exeDir, work };
        }

        /// <summary>
        /// The working folder is the current directory of the process, so Xml, ts, Lua and Code are
        /// created under it, while CFG.check is written beside the exe.
        /// </summary>
        static string Auto(string exeDir, string work)
        {
            return Run.Mono(Path.Combine(exeDir, "ExeclExport.exe"), "auto", work);
        }

        static string Read(string work, string file)
        {
            return File.ReadAllText(Path.Combine(work, file), Encoding.UTF8);
        }

        static string ReadCode(string work, string file)
        {
            // The C++ files carry the Chinese description cells as comments, such as //编号, and are
            // decoded as GB2312 so they match the expected strings.
            return File.ReadAllText(Path.Combine(work, file), Encoding.GetEncoding("GB2312"));
        }

        static string[][] ItemSheet()
        {
            // Nine columns cover every scalar type and the four vector types; "vector<string>" is
            // lower case, yet Tags still becomes std::vector<std::string>. The second data row
            // puts a quote, a newline and a backslash in Name to test escaping, and its empty
            // vector cells come out as empty arrays.
            return new[] {
                new[] { "ID", "Name", "Rate", "Weight", "Open", "Items", "Tags", "Scales", "Ratios" },
                new[] { "编号", "名字", "比率", "重量", "开启", "物品", "标签", "缩放", "比例" },
                new[] { "INT", "STRING", "FLOAT", "DOUBLE", "BOOL", "VECTOR<INT>", "vector<string>", "VECTOR<FLOAT>", "VECTOR<DOUBLE>" },
                new[] { "p" },
                new[] { "1", "Sword", "1.5", "2.25", "true", "1,2", "a,b", "0.5", "1.5,2" },
                new[] { "2", "Shield \"S\"\n\\", "0", "3", "false", null, null, null, null },
            };
        }

        [Fact]
        public void AutoExportsEveryOutputOfASheet()
        {
            string[] dirs = Setup();
            WriteSheet(Path.Combine(dirs[0], "Item.xls"), ItemSheet());
            WriteSheet(Path.Combine(dirs[0], "Short.xls"), new[] { "ID" }, new[] { "编号" });

            string output = Auto(dirs[0], dirs[1]);

            Assert.Contains("Complete Parse Excel:", output);
            // Short.xls has only two header rows, so it gets no CFG.check entry, and the run still
            // completes.
            Assert.DoesNotContain("Short.xls", File.ReadAllText(Path.Combine(dirs[0], "CFG.check")));
            XElement first = XDocument.Load(Path.Combine(dirs[1], "Xml", "Item.xml")).Root.Elements("Data").First();
            Assert.Equal("Sword", first.Attribute("Name").Value);
            Assert.Equal("1.5", first.Attribute("Rate").Value);
            Assert.Equal("1,2", first.Attribute("Items").Value);
            string ts = Read(dirs[1], "ts/Item.ts");
            Assert.Contains("export default class Item {", ts);
            // In the ts output, FLOAT and DOUBLE values always carry a decimal (2 becomes 2.0, 0
            // becomes 0.0), INT values stay bare, and each row is keyed by its ID as a string.
            Assert.Contains("{\"1\":{\"ID\":1,\"Name\":\"Sword\",\"Rate\":1.5,\"Weight\":2.25,\"Open\":true,\"Items\":[1,2],\"Tags\":[\"a\",\"b\"],\"Scales\":[0.5],\"Ratios\":[1.5,2.0]}", ts);
            Assert.Contains(",\"2\":{\"ID\":2,\"Name\":\"Shield \\\"S\\\"\\n\\\\\",\"Rate\":0.0,\"Weight\":3.0,\"Open\":false,\"Items\":[],\"Tags\":[],\"Scales\":[],\"Ratios\":[]}", ts);
            Assert.Contains("// ID:编号, Name:名字", ts);
            string lua = Read(dirs[1], "Lua/Item.lua");
            // Lua gets the same values without forced decimals: Ratios "1.5,2" gives {1.5,2} here
            // but [1.5,2.0] in the ts file.
            Assert.Contains("self.datas[1] = {ID = 1, Name = \"Sword\", Rate = 1.5, Weight = 2.25, Open = true, Items = {1,2}, Tags = {\"a\",\"b\"}, Scales = {0.5}, Ratios = {1.5,2}}", lua);
            Assert.Contains("self.datas[2] = {ID = 2, Name = \"Shield \\\"S\\\"\\n\\\\\", Rate = 0, Weight = 3, Open = false, Items = {}, Tags = {}, Scales = {}, Ratios = {}}", lua);
            Assert.EndsWith("Item:init()\n", lua);
            string clientHead = ReadCode(dirs[1], "Code/Client/Item.h");
            // Each struct member takes an m prefix and is preceded by its description cell as a
            // comment.
            Assert.Contains("struct ItemData\n{\n\t//编号\n\tint mID;\n\t//名字\n\tstd::string mName;", clientHead);
            Assert.Contains("\tstd::vector<std::string> mTags;", clientHead);
            Assert.Contains("\tdouble mWeight;", clientHead);
            Assert.Contains("\tconst ItemData* GetData(int ID);", clientHead);
            Assert.Contains("\tstd::map<int, ItemData> mMapData;", clientHead);
            string clientCpp = ReadCode(dirs[1], "Code/Client/Item.cpp");
            // The client header keeps rows in a std::map, while the .cpp reads vectors both
            // through LuaCfgHelper and by splitting the XML attribute on commas.
            Assert.Contains("const ItemData* Item::GetData(int ID)\n{\n\tauto it = mMapData.find(ID);", clientCpp);
            Assert.Contains("\tdata.mRate = element->FloatAttribute(\"Rate\");", clientCpp);
            Assert.Contains("\tLuaCfgHelper::readVectorInt(L, \"Items\", data.mItems);", clientCpp);
            Assert.Contains("\tdata.mWeight = element->DoubleAttribute(\"Weight\");", clientCpp);
            Assert.Contains("\t\tboost::split(vecItems, Items ? Items : \"\", boost::is_any_of(\",\"));", clientCpp);
            Assert.Contains("\t\t\tif (tinyxml2::XMLUtil::ToDouble(vecRatios[i].c_str(), &temp))", clientCpp);
            string serverHead = ReadCode(dirs[1], "Code/Server/Item.h");
            Assert.Contains("\tconst ItemData* GetData(int ID);", serverHead);
            // The server uses boost::unordered_map, and with no KEY_VALUE column its struct has no
            // mKV member.
            Assert.Contains("\tboost::unordered_map<int, ItemData> mMapData;", serverHead);
            Assert.DoesNotContain("mKV", serverHead);
            string serverCpp = ReadCode(dirs[1], "Code/Server/Item.cpp");
            Assert.Contains("void Item::Load(const std::string& path)", serverCpp);
            Assert.Contains("\tdata.mOpen = element->BoolAttribute(\"Open\");", serverCpp);
            Assert.Contains("\tdata.mWeight = element->DoubleAttribute(\"Weight\");", serverCpp);
            Assert.Contains("\t\tboost::split(vecRatios, Ratios ? Ratios : \"\", boost::is_any_of(\",\"));", serverCpp);
        }

        [Fact]
        public void AutoSkipsASheetThatDidNotChange()
        {
            string[] dirs = Setup();
            string sheet = Path.Combine(dirs[0], "Item.xls");
            string[][] rows = ItemSheet();
            WriteSheet(sheet, rows);
            Auto(dirs[0], dirs[1]);
            // Deleting Xml after the first run lets the second run show whether it wrote anything.
            Directory.Delete(Path.Combine(dirs[1], "Xml"), true);

            string output = Auto(dirs[0], dirs[1]);

            // The unchanged sheet is not parsed again, so neither the start message nor a new Xml
            // folder appears.
            Assert.DoesNotContain("Start Parse Excel", output);
            Assert.False(Directory.Exists(Path.Combine(dirs[1], "Xml")));

            // rows[5][1] is the Name cell of the Shield row; changing it changes the file, so the
            // third run exports the sheet again.
            rows[5][1] = "Bow";
            WriteSheet(sheet, rows);
            Auto(dirs[0], dirs[1]);
            Assert.Contains("Name=\"Bow\"", Read(dirs[1], "Xml/Item.xml"));
        }

        [Fact]
        public void KeyValueColumnGivesTheServerRowAKeyValueMap()
        {
            string[] dirs = Setup();
            // The KEY_VALUE column has empty description and type cells and holds "x" in its data
            // row.
            WriteSheet(Path.Combine(dirs[0], "Attr.xls"),
                new[] { "ID", "KEY_VALUE", "Atk", "Def" },
                new[] { "编号", null, "攻击", "防御" },
                new[] { "INT", null, "INT", "INT" },
                new string[0],
                new[] { "1", "x", "5", "7" });
            WriteSheet(Path.Combine(dirs[0], "Text.xls"),
                new[] { "ID", "KEY_VALUE", "Title" }, new[] { "编号", null, "标题" }, new[] { "INT", null, "STRING" }, new string[0], new[] { "1", "x", "a" });

            Auto(dirs[0], dirs[1]);

            XElement row = XDocument.Load(Path.Combine(dirs[1], "Xml", "Attr.xml")).Root.Element("Data");
            // The KEY_VALUE column is dropped from the XML row, and the other attributes keep
            // their column order.
            Assert.Equal(new[] { "ID=\"1\"", "Atk=\"5\"", "Def=\"7\"" }, row.Attributes().Select(a => a.ToString()).ToArray());
            string serverHead = ReadCode(dirs[1], "Code/Server/Attr.h");
            Assert.Contains("\t//key_value\n\tboost::unordered_map<std::string, int> mKV;\n\tint getKV(const std::string& key) const;", serverHead);
            string serverCpp = ReadCode(dirs[1], "Code/Server/Attr.cpp");
            Assert.Contains("int AttrData::getKV(const std::string& key) const", serverCpp);
            // Every value column except ID is inserted into mKV under its column name, read with
            // the getter that matches the column type.
            Assert.Contains("\tdata.mKV.insert(std::make_pair( \"Def\",element->IntAttribute(\"Def\")));", serverCpp);
            Assert.DoesNotContain("\"ID\",element", serverCpp);
            Assert.DoesNotContain("mKV", ReadCode(dirs[1], "Code/Client/Attr.h"));
            // In Text, a STRING column makes getKV return strings, and a missing key returns an
            // empty std::string.
            Assert.Contains("\t\treturn it->second;\n\t}\n\treturn std::string();", ReadCode(dirs[1], "Code/Server/Text.cpp"));
        }

        [Fact]
        public void ListKeyGivesTheServerAMapOfRowVectors()
        {
            string[] dirs = Setup();
            WriteSheet(Path.Combine(dirs[0], "Drop.xls"),
                new[] { "ID", "Item" },
                new[] { "编号", "物品" },
                new[] { "LIST<INT>", "INT" },
                new string[0],
                new[] { "1", "10" },
                new[] { "1", "11" },
                new[] { "2", "20" });

            Auto(dirs[0], dirs[1]);

            // All three rows reach the XML even though two share an ID.
            Assert.Equal(3, XDocument.Load(Path.Combine(dirs[1], "Xml", "Drop.xml")).Root.Elements("Data").Count());
            string serverHead = ReadCode(dirs[1], "Code/Server/Drop.h");
            Assert.Contains("\tconst std::vector<DropData>* GetData(int ID);", serverHead);
            Assert.Contains("\tboost::unordered_map<int, std::vector<DropData>> mMapData;", serverHead);
            // The server maps each ID to a vector and pushes every row with that ID, while the
            // client still keeps one DropData per key.
            Assert.Contains("\t\tfit->second.push_back(data);}", ReadCode(dirs[1], "Code/Server/Drop.cpp"));
            Assert.Contains("\tstd::map<int, DropData> mMapData;", ReadCode(dirs[1], "Code/Client/Drop.h"));
        }

        [Fact]
        public void WindowButtonsExportOnlyALoadedSheet()
        {
            // The sheets sit in dir rather than beside an exe, because the form loads the file it
            // is given.
            string dir = Run.TempDir();
            string work = Path.Combine(dir, "work");
            Directory.CreateDirectory(work);
            WriteSheet(Path.Combine(dir, "Short.xls"), new[] { "ID" }, new[] { "编号" });
            WriteSheet(Path.Combine(dir, "Item.xls"), ItemSheet());
            WriteSheet(Path.Combine(dir, "Note.xls"), new[] { "ID", "Text" }, new[] { "编号", "说明" }, new[] { "INT" }, new string[0], new[] { "1", "hello" });
            string old = Directory.GetCurrentDirectory();
            // The current directory is process-wide, so it is pointed at work to collect the
            // output and restored in finally.
            Directory.SetCurrentDirectory(work);
            try
            {
                using (ExeclExport.Form1 form = new ExeclExport.Form1())
                {
                    form.Show();
                    Button buildXml = (Button)form.Controls["BuildXml"];
                    Button buildCode = (Button)form.Controls["BuildCCode"];
                    // 浏览 hands the file picked in its dialog to the form's ExcelData.Load.
                    object data = typeof(ExeclExport.Form1).GetField("mExcelData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    // mExcelData is non-public, so both the field and its Load are reached through
                    // reflection.
                    MethodInfo load = data.GetType().GetMethod("Load");

                    buildXml.PerformClick();
                    buildCode.PerformClick();
                    load.Invoke(data, new object[] { Path.Combine(dir, "Short.xls") });
                    buildXml.PerformClick();
                    // Clicking with no sheet loaded, or after loading a sheet with only two header
                    // rows, writes nothing.
                    Assert.Empty(Directory.GetFileSystemEntries(work));

                    load.Invoke(data, new object[] { Path.Combine(dir, "Item.xls") });
                    buildXml.PerformClick();
                    // BuildXml writes only the Xml and ts folders; Code and Lua come from
                    // BuildCCode.
                    Assert.Equal(new[] { "ts", "Xml" }, Directory.GetDirectories(work).Select(Path.GetFileName).OrderBy(n => n).ToArray());
                    Assert.True(File.Exists(Path.Combine(work, "Xml", "Item.xml")));
                    Assert.True(File.Exists(Path.Combine(work, "ts", "Item.ts")));
                    buildCode.PerformClick();
                    Assert.True(File.Exists(Path.Combine(work, "Code", "Client", "Item.cpp")));
                    Assert.True(File.Exists(Path.Combine(work, "Code", "Server", "Item.h")));
                    Assert.True(File.Exists(Path.Combine(work, "Lua", "Item.lua")));

                    // Another sheet picked later, whose type cell is left empty.
                    load.Invoke(data, new object[] { Path.Combine(dir, "Note.xls") });
                    buildXml.PerformClick();
                    // Note's type row names only ID, yet its Text column is still exported as
                    // text.
                    Assert.Equal("hello", XDocument.Load(Path.Combine(work, "Xml", "Note.xml")).Root.Element("Data").Attribute("Text").Value);
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
            }
        }
    }
}
