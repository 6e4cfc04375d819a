/*
 * Generates the C++ header and source for a server-side config loader from a column-definition
 * table. BuildCode writes the includes, then a per-row struct with one member per column, then a
 * singleton class whose map is keyed by the first column. SaveCode hands the writer an output
 * path, so it is meant to follow BuildCode. The generated Load reads an XML file, passes its bytes
 * through FileEncrypt::decryptBuffer, parses them with tinyxml2 and fills mMapData from the Data
 * elements under the root. The hasKV flag adds a name-keyed map of the value columns, and isList
 * maps each key to a vector of rows instead of a single row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
namespace ExeclExport
{
    /// <summary>
    /// Each instance serves one table, and all output accumulates in the writer passed to the
    /// constructor.
    /// </summary>
    class BuildServerCFGLoadCode
    {
        /// <summary>
        /// Only the columns and the TableName are read here: the columns give names, C# types and
        /// captions, and the TableName names the class, the struct and the XML file.
        /// </summary>
        private DataTable mData;
        private BuildCode mBuildCode;
        /// <summary>
        /// C++ type and name of column 0, which is both the key type of mMapData and the parameter
        /// of the generated GetData.
        /// </summary>
        private string mKeyType;
        private string mKeyName;
        /// <summary>
        /// Per-row struct name is the table name plus Data, e.g. table Item gives ItemData.
        /// </summary>
        private string mDataTypeName;
        /// <summary>
        /// Set from ExcelData's key-value and list detection; these flags decide whether the struct
        /// gets mKV and whether map values are vectors.
        /// </summary>
        private bool mHasKV;
        private bool mIsList;
        public BuildServerCFGLoadCode(DataTable dataTable, BuildCode buildCode, bool hasKV, bool isList)
        {
            mData = dataTable;
            mBuildCode = buildCode;
            // Column 0 must exist; with no columns this indexer throws before any code is
            // generated.
            mKeyType = ExcelData.getCTypeString(mData.Columns[0].DataType);
            mKeyName = mData.Columns[0].ColumnName;
            mDataTypeName = mData.TableName + "Data";
            mHasKV = hasKV;
            mIsList = isList;
        }

        public void BuildCode()
        {
            // Header includes cover the map and vector types used in declarations; source includes
            // cover file reading, string splitting, XML parsing and this table's own header, e.g.
            // "Item.h".
            mBuildCode.WriteStartDefine(mData.TableName);

            mBuildCode.WriteHeadInclude("<boost/unordered_map.hpp>");
            mBuildCode.WriteHeadInclude("<vector>");

            mBuildCode.WriteCppInclude("\"stdafx.h\"");
            mBuildCode.WriteCppInclude("<cassert>");
            mBuildCode.WriteCppInclude("<fstream>");
            mBuildCode.WriteCppInclude("<iostream>");
            mBuildCode.WriteCppInclude("<iostream>");
            mBuildCode.WriteCppInclude("<boost/smart_ptr.hpp>");
            mBuildCode.WriteCppInclude("<boost/algorithm/string.hpp>");
            mBuildCode.WriteCppInclude("\"tinyxml2.h\"");
            mBuildCode.WriteCppInclude("\"" + mData.TableName + ".h\"");
            mBuildCode.WriteCppInclude("\"FileEncrypt.h\"");

            // The class body is written between WriteStartDefine and WriteEndDefine, which bracket
            // the whole output.
            BuildClassCode();
            mBuildCode.WriteEndDefine();
        }

        /// <summary>
        /// The path and the table name are joined by plain concatenation, so filePath must end with
        /// a separator; ExcelData.Load builds such paths with a trailing backslash.
        /// </summary>
        public void SaveCode(string filePath)
        {
            Directory.CreateDirectory(filePath);
            mBuildCode.Save(filePath + mData.TableName);
        }

        private void BuildClassCode()
        {
            // The row struct is written before the class because the class's map stores it by
            // value.
            BuildDataCode();

            mBuildCode.WriteStartClass(mData.TableName);
            mBuildCode.WriteAccessType(AccessType.PublicAccess);
            mBuildCode.WriteAccessType(AccessType.PrivateAccess);
            // Backing pointer that the generated GetSingleton fills on first call.
            mBuildCode.WriteField("std::auto_ptr<" + mData.TableName + ">", "msSingleton", string.Empty, true);

            mBuildCode.WriteAccessType(AccessType.PublicAccess);
            BuildGetCountFuncCode();
            BuildGetDataFuncCode();
            BuildGetMapDataFuncCode();
            BuildReloadFuncCode();
            BuildLoadFuncCode();
            BuildDefaultLoadFuncCode();
            BuildSingletonFuncCode();

            mBuildCode.WriteAccessType(AccessType.PrivateAccess);
            string fieldType = string.Empty;
            // isList picks the mapped type, e.g. key int and table Item gives
            // boost::unordered_map<int, std::vector<ItemData>> rather than
            // boost::unordered_map<int, ItemData>. GetData, GetMapData and Load branch on the same
            // flag, so all four must agree.
            if (mIsList)
            {
                fieldType = string.Format("boost::unordered_map<{0}, std::vector<{1}>>",
                                                                    mKeyType,
                                                                    mDataTypeName);
            }
            else
            {
               fieldType = string.Format("boost::unordered_map<{0}, {1}>",
                                                                    mKeyType,
                                                                    mDataTypeName);
            }
            mBuildCode.WriteField(fieldType, "mMapData", string.Empty,false);

            mBuildCode.WriteEndClass();
        }

        /// <summary>
        /// Generated lookup returns a pointer into mMapData, or NULL when the key is absent. The
        /// pointer refers into the map, so a later Reload, which clears it, leaves that pointer
        /// dangling.
        /// </summary>
        private void BuildGetDataFuncCode()
        {
            // Parameter is typed and named after the key column, e.g. "int Id".
            string param = string.Format("{0} {1}", mKeyType, mKeyName);
            if (mIsList)
            {
                mBuildCode.WriteStartFunction("const std::vector<" + mDataTypeName + ">*", "GetData", param, false,false);
            }
            else
            {
                mBuildCode.WriteStartFunction("const " + mDataTypeName + "*", "GetData", param, false, false);
            }
            mBuildCode.WriteFunction("auto it = mMapData.find(" + mKeyName + ");");
            mBuildCode.WriteFunction("if (it != mMapData.end())");
            mBuildCode.WriteFunction("{");
            mBuildCode.WriteFunction("\treturn &it->second;");
            mBuildCode.WriteFunction("}");
            mBuildCode.WriteFunction("return NULL;");
            mBuildCode.WriteEndFunction();
        }

        /// <summary>
        /// Clears first because Load only inserts: in the non-list case, keys already present would
        /// trip the duplicate assert, and in the list case rows would be appended twice. It calls
        /// the parameterless Load, so it always rereads the default ../Config path.
        /// </summary>
        private void BuildReloadFuncCode()
        {
            mBuildCode.WriteStartFunction("void", "Reload", "", false, false);
            mBuildCode.WriteFunction("mMapData.clear();");
            mBuildCode.WriteFunction("Load();");
            mBuildCode.WriteEndFunction();
        }

        /// <summary>
        /// Returns a non-const reference, so callers can modify the loaded map in place.
        /// </summary>
        private void BuildGetMapDataFuncCode()
        {
            string buildType = string.Empty;
            if(mIsList)
            {
                buildType = string.Format("boost::unordered_map<{0}, std::vector<{1}>>&",
                                                                    mKeyType, mDataTypeName);
            }else
            {
                buildType = string.Format("boost::unordered_map<{0}, {1}>&",
                                                                    mKeyType, mDataTypeName);
            }
            mBuildCode.WriteStartFunction(buildType, "GetMapData", string.Empty, false, false);
            mBuildCode.WriteFunction("return mMapData;");
            mBuildCode.WriteEndFunction();
        }

        /// <summary>
        /// In the list case this counts distinct keys, not rows.
        /// </summary>
        private void BuildGetCountFuncCode()
        {
            mBuildCode.WriteStartFunction("int", "GetCount", "", false, false);
            mBuildCode.WriteFunction("return (int)mMapData.size();");
            mBuildCode.WriteEndFunction();
        }

        /// <summary>
        /// The generated loader reads the whole file into a buffer one byte larger than the file,
        /// with that last byte set to zero. Failing to open the file, failing to parse it or
        /// finding no root element each asserts and returns, leaving mMapData as it was.
        /// </summary>
        private void BuildLoadFuncCode()
        {
            mBuildCode.WriteStartFunction("void", "Load", "const std::string& path", false, false);

            mBuildCode.WriteFunction("std::ifstream readStream(path, std::ios::binary);");
            mBuildCode.WriteFunction("if (!readStream.is_open())");
            mBuildCode.WriteFunction("{");
            mBuildCode.WriteFunction("\tassert(false);");
            mBuildCode.WriteFunction("\treturn;");
            mBuildCode.WriteFunction("}");
            mBuildCode.WriteFunction("readStream.seekg(0, std::ios::end);");
            // Seeking to the end makes tellg return the byte count; this int size is used for the
            // allocation, the read and Parse.
            mBuildCode.WriteFunction("int fileSize = readStream.tellg();");
            mBuildCode.WriteFunction("boost::shared_array<char> buffer(new char[fileSize+1]);");
            mBuildCode.WriteFunction("buffer.get()[fileSize] = '\\0';");
            mBuildCode.WriteFunction("readStream.seekg(0, std::ios::beg);");
            mBuildCode.WriteFunction("readStream.read(buffer.get(), fileSize);");
            mBuildCode.WriteFunction("readStream.close();");
            mBuildCode.WriteFunction("FileEncrypt::decryptBuffer( buffer, fileSize );");
            mBuildCode.WriteFunction("tinyxml2::XMLDocument xmlDoc;");
            mBuildCode.WriteFunction("auto result = xmlDoc.Parse(buffer.get(), fileSize);");
            mBuildCode.WriteFunction("if (result != tinyxml2::XML_SUCCESS)");
            mBuildCode.WriteFunction("{");
            mBuildCode.WriteFunction("\tassert(false);");
            mBuildCode.WriteFunction("\treturn;");
            mBuildCode.WriteFunction("}");
            mBuildCode.WriteFunction("auto root = xmlDoc.RootElement();");
            mBuildCode.WriteFunction("if (root == NULL)");
            mBuildCode.WriteFunction("{");
            mBuildCode.WriteFunction("\tassert(false);");
            mBuildCode.WriteFunction("\treturn;");
            mBuildCode.WriteFunction("}");
            // Starts at the first Data child of the root; the NextSiblingElement call below takes
            // the following sibling element whatever its name.
            mBuildCode.WriteFunction("auto element = root->FirstChildElement(\"Data\");");
            mBuildCode.WriteFunction("while (element != NULL)");
            mBuildCode.WriteFunction("{");
            // Every element fills a fresh struct, with one statement per column emitted by
            // BuildLoadFieldCode, reading attributes named after the columns.
            mBuildCode.WriteFunction("\t" + mDataTypeName + " data;");
            BuildLoadFieldCode();

            if(mIsList)
            {
                // Rows sharing a key are appended to that key's vector in file order; the first
                // such row creates the vector.
                mBuildCode.WriteFunction("\tauto fit = mMapData.find(data.m" + mKeyName + ");");
                mBuildCode.WriteFunction("\tif(fit != mMapData.end()){");
                mBuildCode.WriteFunction("\t\tfit->second.push_back(data);}");
                mBuildCode.WriteFunction("\telse{");
                mBuildCode.WriteFunction("\t\tstd::vector<" + mDataTypeName + "> tlist;tlist.push_back(data);");
                mBuildCode.WriteFunction("\t\tmMapData.insert(std::make_pair(data.m" + mKeyName + ", tlist));");
                mBuildCode.WriteFunction("\t}");
            }else
            {
                // A repeated key is printed and then asserted. If asserts are disabled,
                // unordered_map::insert leaves the existing entry untouched, so the first row with
                // that key is kept.
                mBuildCode.WriteFunction("\tif (mMapData.find(data.m" + mKeyName + ") != mMapData.end())std::cout <<\"data refind:\" << data.m"+ mKeyName + " << std::endl;");
                mBuildCode.WriteFunction("\tassert(mMapData.find(data.m" + mKeyName + ") == mMapData.end());");
                mBuildCode.WriteFunction("\tmMapData.insert(std::make_pair(data.m" + mKeyName + ", data));");
            }

            mBuildCode.WriteFunction("\telement = element->NextSiblingElement();");
            mBuildCode.WriteFunction("}");
            mBuildCode.WriteEndFunction();
        }

        /// <summary>
        /// The path is relative to the process working directory, e.g. table Item reads
        /// ../Config/Item.xml.
        /// </summary>
        private void BuildDefaultLoadFuncCode()
        {
            mBuildCode.WriteStartFunction("void", "Load", "", false, false);
            string path = "../Config/" + mData.TableName + ".xml";
            mBuildCode.WriteFunction("Load(\"" + path + "\");");
            mBuildCode.WriteEndFunction();
        }

        private void BuildLoadFieldCode()
        {
            int index = 0;
            foreach (DataColumn column in mData.Columns)
            {
                if (column.DataType == typeof(List<int>) || column.DataType == typeof(List<string>) || column.DataType == typeof(List<float>) || column.DataType == typeof(List<double>))
                {
                    // The braces scope the per-column temporaries, so names such as temp can
                    // repeat for every list column.
                    mBuildCode.WriteFunction("\t{");
                    mBuildCode.WriteFunction("\t\tconst char* " + column.ColumnName + " = element->Attribute(\"" + column.ColumnName + "\");");
                    mBuildCode.WriteFunction("\t\tstd::vector<std::string> vec" + column.ColumnName + ";");
                    // A missing attribute is split as an empty one.
                    mBuildCode.WriteFunction("\t\tboost::split(vec" + column.ColumnName + ", " + column.ColumnName + " ? " + column.ColumnName + " : \"\", boost::is_any_of(\",\"));");
                    if (column.DataType == typeof(List<int>))
                    {

                        mBuildCode.WriteFunction("\t\tint temp;");
                        mBuildCode.WriteFunction("\t\tfor (unsigned int i = 0; i < vec" + column.ColumnName + ".size(); i++)");
                        mBuildCode.WriteFunction("\t\t{");
                        mBuildCode.WriteFunction("\t\t\tif (tinyxml2::XMLUtil::ToInt(vec" + column.ColumnName + "[i].c_str(), &temp))");
                        mBuildCode.WriteFunction("\t\t\t{");
                        mBuildCode.WriteFunction("\t\t\t\tdata.m" + column.ColumnName + ".push_back(temp);");
                        mBuildCode.WriteFunction("\t\t\t}");
                        mBuildCode.WriteFunction("\t\t}");
                    }
                    else if (column.DataType == typeof(List<float>) || column.DataType == typeof(List<double>))
                    {
                        bool isFloat = column.DataType == typeof(List<float>);
                        mBuildCode.WriteFunction(isFloat ? "\t\tfloat temp;" : "\t\tdouble temp;");
                        mBuildCode.WriteFunction("\t\tfor (unsigned int i = 0; i < vec" + column.ColumnName + ".size(); i++)");
                        mBuildCode.WriteFunction("\t\t{");
                        mBuildCode.WriteFunction("\t\t\tif (tinyxml2::XMLUtil::" + (isFloat ? "ToFloat" : "ToDouble") + "(vec" + column.ColumnName + "[i].c_str(), &temp))");
                        mBuildCode.WriteFunction("\t\t\t{");
                        mBuildCode.WriteFunction("\t\t\t\tdata.m" + column.ColumnName + ".push_back(temp);");
                        mBuildCode.WriteFunction("\t\t\t}");
                        mBuildCode.WriteFunction("\t\t}");
                    }
                    else if (column.DataType == typeof(List<string>))
                    {
                        mBuildCode.WriteFunction("\t\tfor (unsigned int i = 0; i < vec" + column.ColumnName + ".size(); i++)");
                        mBuildCode.WriteFunction("\t\t{");
                        mBuildCode.WriteFunction("\t\t\tdata.m" + column.ColumnName + ".push_back(vec" + column.ColumnName + "[i]);");
                        mBuildCode.WriteFunction("\t\t}");
                    }
                    mBuildCode.WriteFunction("\t}");
                }
                else
                {
                    // Scalar columns read the attribute of the same name with the accessor of
                    // their type.
                    string funcData = "\tdata.m" + column.ColumnName + " = element->";
                    // The mKV entry is keyed by the column name and read with the same accessor as
                    // the struct member.
                    string funcKV = "\tdata.mKV.insert(std::make_pair( \"" + column.ColumnName + "\",element->";
                    if (column.DataType == typeof(int))
                    {
                        funcData += "IntAttribute";
                        funcKV += "IntAttribute";
                    }
                    else if (column.DataType == typeof(string))
                    {
                        funcData += "Attribute";
                        funcKV += "Attribute";
                    }
                    else if(column.DataType == typeof(float))
                    {
                        funcData += "FloatAttribute";
                        funcKV += "FloatAttribute";
                    }
                    else if(column.DataType == typeof(double))
                    {
                        funcData += "DoubleAttribute";
                        funcKV += "DoubleAttribute";
                    }
                    else if(column.DataType == typeof(bool))
                    {
                        funcData += "BoolAttribute";
                        funcKV += "BoolAttribute";
                    }
                    funcData = funcData + "(\"" + column.ColumnName + "\");";
                    funcKV = funcKV + "(\"" + column.ColumnName + "\")));";

                    mBuildCode.WriteFunction(funcData);
                    // Index 0 is the key column and is never put into mKV, so columns Id, Atk, Def
                    // store only Atk and Def. mKV's value type comes from column 1 alone, so every
                    // column inserted here has to match it.
                    if (mHasKV && index > 0)
                    {
                        mBuildCode.WriteFunction(funcKV);
                    }
                }
                // Counts every column, list columns included, so the position checked here matches
                // the one BuildDataCode uses.
                ++index;
            }
        }
        /// <summary>
        /// The generated accessor creates the instance on first call and afterwards returns the
        /// same raw pointer; msSingleton keeps ownership.
        /// </summary>
        private void BuildSingletonFuncCode()
        {
            mBuildCode.WriteStartFunction(mData.TableName + "*", "GetSingleton", "", true, false);
            mBuildCode.WriteFunction("if (msSingleton.get() == nullptr)");
            mBuildCode.WriteFunction("{");
            mBuildCode.WriteFunction("\tmsSingleton.reset(new " + mData.TableName + "());");
            mBuildCode.WriteFunction("}");
            mBuildCode.WriteFunction("return msSingleton.get();");
            mBuildCode.WriteEndFunction();
        }

        /// <summary>
        /// Each member is "m" plus the column name, with the column caption passed along, e.g. int
        /// column Atk becomes int mAtk. With hasKV the struct also gets mKV and a getKV lookup by
        /// column name, e.g. getKV("Atk").
        /// </summary>
        private void BuildDataCode()
        {
            mBuildCode.WriteStartStruct(mDataTypeName);
            string kvtype = string.Empty;
            int index = 0;
            foreach (DataColumn column in mData.Columns)
            {
                // Column 1 is the first value column after the key, and the type of mKV's values
                // is taken from it.
                if (mHasKV && index == 1)
                {
                    kvtype = ExcelData.getCTypeString(column.DataType);
                }
                mBuildCode.WriteField(ExcelData.getCTypeString(column.DataType), "m" + column.ColumnName, column.Caption, false);
                ++index;
            }
            if (mHasKV)
            {
                mBuildCode.WriteField("boost::unordered_map<std::string, " + kvtype + ">", "mKV", "key_value", false);
                mBuildCode.WriteStartFunction(kvtype, "getKV", "const std::string& key", false, true);
                mBuildCode.WriteFunction("auto it = mKV.find(key);");
                mBuildCode.WriteFunction("if (it != mKV.end())");
                mBuildCode.WriteFunction("{");
                mBuildCode.WriteFunction("\treturn it->second;");
                mBuildCode.WriteFunction("}");
                // A missing key gives the value type's default: 0, or an empty string.
                mBuildCode.WriteFunction("return " + kvtype + "();");
                mBuildCode.WriteEndFunction();
            }
            mBuildCode.WriteEndStruct();
        }
    }
}
