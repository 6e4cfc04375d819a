using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace ExeclExport
{
	/// <summary>
	/// Generates the C++ loader for one table: a row struct named TableName plus "Data", and a
	/// singleton class holding a map keyed by the first column.
	/// </summary>
	class BuildClientCFGLoadCode
	{
		// 导出数据表格式
		private DataTable mData;
		
		// 生成代码接口
		private BuildCode mBuildCode;

		// 主键类型
		private String mKeyType;
		// 主键名称
		private String mKeyName;

		private String mDataTypeName;

		public BuildClientCFGLoadCode(DataTable dataTable, BuildCode buildCode)
		{
			mData = dataTable;
			mBuildCode = buildCode;

			// The first column is the map key, so its type has to be usable as a std::map key.
			// Rows with the same key trip the assert in the generated loaders.
			mKeyType = ExcelData.getCTypeString(mData.Columns[0].DataType);
			mKeyName = mData.Columns[0].ColumnName;

			mDataTypeName = mData.TableName + "Data";
		}

		/// <summary>
		/// 生成代码
		/// </summary>
		public void BuildCode()
		{
			mBuildCode.WriteStartDefine(mData.TableName);
			mBuildCode.WriteHeadInclude("<map>");
			mBuildCode.WriteCppInclude("\"stdafx.h\"");
			mBuildCode.WriteCppInclude("\"tinyxml2/tinyxml2.h\"");
			mBuildCode.WriteCppInclude("\"LuaCfgHelper.h\"");
			mBuildCode.WriteCppInclude("<iostream>");
			mBuildCode.WriteCppInclude("<boost/algorithm/string.hpp>");
			mBuildCode.WriteCppInclude("\"" + mData.TableName + ".h\"");
			BuildClassCode();
			mBuildCode.WriteEndDefine();
		}

		public void SaveCode(String filePath)
		{
			if (!Directory.Exists(filePath))
			{
				Directory.CreateDirectory(filePath);
			}

			mBuildCode.Save(filePath + mData.TableName);
		}

		private void BuildClassCode()
		{
			// The row struct is written before the class because the class's map member names it.
			BuildDataCode();

			mBuildCode.WriteStartClass(mData.TableName);
			{
				mBuildCode.WriteAccessType(AccessType.PublicAccess);
				{
				}

				mBuildCode.WriteAccessType(AccessType.PrivateAccess);
				{
					// The header includes only <map>, so std::auto_ptr relies on <memory> arriving
					// through the including code.
					mBuildCode.WriteField("std::auto_ptr<" + mData.TableName + ">",
					                      "msSingleton", String.Empty, true);
				}

				mBuildCode.WriteAccessType(AccessType.PublicAccess);
				{
					BuildGetCountFuncCode();
					BuildGetDataFuncCode();
					BuildGetMapDataFuncCode();
					BuildLoadFuncCode();
					BuildLoadLuaFuncCode();
					BuildReloadFuncCode();
					BuildSingletonFuncCode();
					BuildReleaseFuncCode();
				}

				mBuildCode.WriteAccessType(AccessType.PrivateAccess);
				{
					String valueTypeName = String.Format("std::map<{0}, {1}>", mKeyType,
						mDataTypeName);
					mBuildCode.WriteField(valueTypeName, "mMapData", String.Empty, false);
				}
			}
			mBuildCode.WriteEndClass();
		}

		/// <summary>
		/// 生成GetData函数
		/// </summary>
		private void BuildGetDataFuncCode()
		{
			String funcParams = String.Format("{0} {1}", mKeyType, mKeyName);
			// Returns a pointer into mMapData. It stays valid until Reload or Release clears or
			// destroys the map.
			mBuildCode.WriteStartFunction("const " + mDataTypeName + "*", "GetData",
				funcParams, false);
			mBuildCode.WriteFunction("auto it = mMapData.find(" + mKeyName + ");");
			mBuildCode.WriteFunction("if (it != mMapData.end())");
			mBuildCode.WriteFunction("{");
			mBuildCode.WriteFunction("\treturn &it->second;");
			mBuildCode.WriteFunction("}");
			mBuildCode.WriteFunction("return NULL;");
			mBuildCode.WriteEndFunction();
		}

		/// <summary>
		/// 获取Map数据函数
		/// </summary>
		private void BuildGetMapDataFuncCode()
		{
			String funcType = String.Format("const std::map<{0}, {1}>&", mKeyType,
				mDataTypeName);
			mBuildCode.WriteStartFunction(funcType, "GetMapData", String.Empty, false);
			mBuildCode.WriteFunction("return mMapData;");
			mBuildCode.WriteEndFunction();
		}

		/// <summary>
		/// 获取数据个数
		/// </summary>
		private void BuildGetCountFuncCode()
		{
			mBuildCode.WriteStartFunction("int", "GetCount", "", false);
			mBuildCode.WriteFunction("return (int)mMapData.size();");
			mBuildCode.WriteEndFunction();
		}

		/// <summary>
		/// 生成Load函数
		/// </summary>
		private void BuildLoadFuncCode()
		{
			mBuildCode.WriteStartFunction("void", "Load", "", false);

			mBuildCode.WriteFunction("tinyxml2::XMLDocument xmlDoc;");
			String relativePath = "Config/" + mData.TableName + ".xml";
			mBuildCode.WriteFunction("std::string content = FileUtils::getInstance()->getStringFromFile(\"" + 
				relativePath + "\");");
			mBuildCode.WriteFunction("auto result = xmlDoc.Parse(content.c_str(), content.length());");
			mBuildCode.WriteFunction("if (result != tinyxml2::XML_SUCCESS)");
			mBuildCode.WriteFunction("{");
			mBuildCode.WriteFunction("\tCCLOGERROR(\"Result:%d\", result);");
			mBuildCode.WriteFunction("\tCCASSERT(false, \"result != tinyxml2::XML_SUCCESS\");");
			mBuildCode.WriteFunction("\treturn;");
			mBuildCode.WriteFunction("}");
			mBuildCode.WriteFunction("auto root = xmlDoc.RootElement();");
			mBuildCode.WriteFunction("if (root == NULL)");
			mBuildCode.WriteFunction("{");
			mBuildCode.WriteFunction("\tCCASSERT(false, \"root == NULL\");");
			mBuildCode.WriteFunction("\treturn;");
			mBuildCode.WriteFunction("}");
			mBuildCode.WriteFunction("auto element = root->FirstChildElement(\"Data\");");
			mBuildCode.WriteFunction("while (element != NULL)");
			mBuildCode.WriteFunction("{");
			mBuildCode.WriteFunction("\t" + mDataTypeName + " data;");
			BuildLoadFieldCode();
			// In release builds, where CCASSERT does nothing, a duplicate key is only logged. The
			// insert that follows keeps the first row and drops the later one.
			mBuildCode.WriteFunction("\tif (mMapData.find(data.m" + mKeyName + ") != mMapData.end())" +
			                         "std::cout <<\"data refind:\" << data.m" + mKeyName + " << std::endl;");
			mBuildCode.WriteFunction("\tCCASSERT(mMapData.find(data.m" + mKeyName + ") == mMapData.end(), \"data.m" + mKeyName + " is exists\");");
			mBuildCode.WriteFunction("\tmMapData.insert(std::make_pair(data.m" + mKeyName + ", data));");
			mBuildCode.WriteFunction("\telement = element->NextSiblingElement();");
			mBuildCode.WriteFunction("}");

			String logCode = "CCLOG(\"" + mData.TableName + " Loaded. Load Data:%u\", mMapData.size());";
			mBuildCode.WriteFunction(logCode);
			
			mBuildCode.WriteEndFunction();
		}

		/// <summary>
		/// 创建Lua的加载代码
		/// </summary>
		private void BuildLoadLuaFuncCode()
		{
			mBuildCode.WriteStartFunction("void", "LoadLua", "", false);

			// The Lua path is lower-case "config/" with no extension, unlike the XML path
			// "Config/", so each path only resolves where the file lookup allows it.
			String relativePath = "config/" + mData.TableName;
			mBuildCode.WriteFunction("LuaEngine::getInstance()->executeScriptFile(\"" + 
				relativePath + "\");");
			mBuildCode.WriteFunction("lua_State* L = LuaEngine::getInstance()->getLuaStack()->getLuaState();");
			mBuildCode.WriteFunction("lua_getglobal(L, \"" + mData.TableName + "\");");
			mBuildCode.WriteFunction("CCASSERT(lua_istable(L, -1) == 1, \"is not table\");");
			mBuildCode.WriteFunction("lua_pushstring(L, \"datas\");");
			// After this the global table and "datas" are the top two values on the stack.
			mBuildCode.WriteFunction("lua_gettable(L, -2);");
			mBuildCode.WriteFunction("CCASSERT(lua_istable(L, -1) == 1, \"is not table\");");
			mBuildCode.WriteFunction("lua_pushnil(L);");
			// "datas" sits just below the nil key, whatever the caller left under it.
			mBuildCode.WriteFunction("while(lua_next(L, -2))");
			mBuildCode.WriteFunction("{");
			mBuildCode.WriteFunction("\tCCASSERT(lua_istable(L, -1) == 1, \"is not table\");");

			mBuildCode.WriteFunction("\t" + mDataTypeName + " data;");
			BuildLoadLuaFieldCode();
			mBuildCode.WriteFunction("\tif (mMapData.find(data.m" + mKeyName + ") != mMapData.end())" +
			                         "std::cout <<\"data refind:\" << data.m" + mKeyName + " << std::endl;");
			mBuildCode.WriteFunction("\tCCASSERT(mMapData.find(data.m"+mKeyName+") == mMapData.end(), \"data.m" + mKeyName + " is exists\");");
			mBuildCode.WriteFunction("\tmMapData.insert(std::make_pair(data.m" + mKeyName + ", data));");

			// Pops only the value, so the key stays on the stack for the next lua_next call.
			mBuildCode.WriteFunction("\tlua_pop(L, 1);");
			mBuildCode.WriteFunction("}");
			// Pops "datas" and the table global, leaving what the caller had pushed.
			mBuildCode.WriteFunction("lua_pop(L, 2);");
			
			String logCode = "CCLOG(\"" + mData.TableName + " Loaded. Load Data:%u\", mMapData.size());";
			mBuildCode.WriteFunction(logCode);
			
			mBuildCode.WriteEndFunction();
		}

		/// <summary>
		/// Reload函数
		/// </summary>
		private void BuildReloadFuncCode()
		{
			mBuildCode.WriteStartFunction("void", "Reload", "", false);
			// Reload always reads the XML source through Load, even when the data first came from
			// LoadLua.
			mBuildCode.WriteFunction("mMapData.clear();");
			mBuildCode.WriteFunction("Load();");
			mBuildCode.WriteEndFunction();
		}

		/// <summary>
		/// 生成LuaField
		/// </summary>
		private void BuildLoadLuaFieldCode()
		{
			// Column types not listed here get no read call, so those fields keep their default
			// values.
			foreach (DataColumn column in mData.Columns)
			{
				String loadCode;
				if (column.DataType == typeof(List<int>))
				{
					loadCode = String.Format("\tLuaCfgHelper::readVectorInt(L, \"{0}\", data.m{1});", column.ColumnName, column.ColumnName);
					mBuildCode.WriteFunction(loadCode);
				}
				else if (column.DataType == typeof(List<string>))
				{
					loadCode = String.Format("\tLuaCfgHelper::readVectorString(L, \"{0}\", data.m{1});", column.ColumnName, column.ColumnName);
					mBuildCode.WriteFunction(loadCode);
				}
				else if (column.DataType == typeof(List<float>))
				{
					loadCode = String.Format("\tLuaCfgHelper::readVectorFloat(L, \"{0}\", data.m{1});", column.ColumnName, column.ColumnName);
					mBuildCode.WriteFunction(loadCode);
				}
				else if (column.DataType == typeof(int))
				{
					loadCode = String.Format("\tLuaCfgHelper::readInt(L, \"{0}\", data.m{1});", column.ColumnName, column.ColumnName);
					mBuildCode.WriteFunction(loadCode);
				}
				else if (column.DataType == typeof(String))
				{
					loadCode = String.Format("\tLuaCfgHelper::readString(L, \"{0}\", data.m{1});", column.ColumnName, column.ColumnName);
					mBuildCode.WriteFunction(loadCode);
				}
				else if (column.DataType == typeof(float))
				{
					loadCode = String.Format("\tLuaCfgHelper::readFloat(L, \"{0}\", data.m{1});", column.ColumnName, column.ColumnName);
					mBuildCode.WriteFunction(loadCode);
				}
				else if (column.DataType == typeof(Boolean))
				{
					loadCode = String.Format("\tLuaCfgHelper::readBool(L, \"{0}\", data.m{1});", column.ColumnName, column.ColumnName);
					mBuildCode.WriteFunction(loadCode);
				}
			}
		}

		/// <summary>
		/// 创建字段代码
		/// </summary>
		private void BuildLoadFieldCode()
		{
			foreach (DataColumn column in mData.Columns)
			{
				if (column.DataType == typeof(List<int>) || 
					column.DataType == typeof(List<String>) || 
					column.DataType == typeof(List<float>) || 
					column.DataType == typeof(List<double>))
				{
					mBuildCode.WriteFunction("\t{");
					mBuildCode.WriteFunction("\t\tconst char* " + column.ColumnName + " = element->Attribute(\"" + column.ColumnName + "\");");
					mBuildCode.WriteFunction("\t\tstd::vector<std::string> vec" + column.ColumnName + ";");
					// A missing attribute is split as an empty one, which gives a single empty
					// piece that the int and float loops then skip because it does not parse.
					mBuildCode.WriteFunction("\t\tboost::split(vec" + column.ColumnName + ", " 
					                         + column.ColumnName + " ? " + column.ColumnName + " : \"\", boost::is_any_of(\",\"));");

					if (column.DataType == typeof(List<int>))
					{
						mBuildCode.WriteFunction("\t\tint temp;");
						mBuildCode.WriteFunction("\t\tfor (unsigned int i = 0; i < vec" + column.ColumnName + ".size(); i++)");
						mBuildCode.WriteFunction("\t\t{");
						// Entries that fail to parse are dropped silently. For example, "1,x,3"
						// yields {1,3}.
						mBuildCode.WriteFunction("\t\t\tif (tinyxml2::XMLUtil::ToInt(vec" + column.ColumnName + "[i].c_str(), &temp))");
						mBuildCode.WriteFunction("\t\t\t{");
						mBuildCode.WriteFunction("\t\t\t\tdata.m" + column.ColumnName + ".push_back(temp);");
						mBuildCode.WriteFunction("\t\t\t}");
						mBuildCode.WriteFunction("\t\t}");
					} else if (column.DataType == typeof(List<float>) || column.DataType == typeof(List<double>))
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
					} else if (column.DataType == typeof(List<string>))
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
					String loadCode = "\tdata.m" + column.ColumnName + " = element->";
					if (column.DataType == typeof(int))
					{
						loadCode += "IntAttribute";
					}
					else if (column.DataType == typeof(String))
					{
						loadCode += "Attribute";
					}
					else if (column.DataType == typeof(float))
					{
						loadCode += "FloatAttribute";
					}
					else if (column.DataType == typeof(double))
					{
						loadCode += "DoubleAttribute";
					}
					else if (column.DataType == typeof(Boolean))
					{
						loadCode += "BoolAttribute";
					}
					loadCode += "(\"" + column.ColumnName + "\");";
					mBuildCode.WriteFunction(loadCode);
				}
			}
		}

		/// <summary>
		/// 生成GetSingleton函数
		/// </summary>
		private void BuildSingletonFuncCode()
		{
			mBuildCode.WriteStartFunction(mData.TableName + "*", "GetSingleton", "", true);
			mBuildCode.WriteFunction("if (msSingleton.get() == nullptr)");
			mBuildCode.WriteFunction("{");
			mBuildCode.WriteFunction("\tmsSingleton.reset(new " + mData.TableName + "());");
			mBuildCode.WriteFunction("}");
			mBuildCode.WriteFunction("return msSingleton.get();");
			mBuildCode.WriteEndFunction();
		}

		private void BuildReleaseFuncCode()
		{
			mBuildCode.WriteStartFunction("void", "Release", "", true);
			mBuildCode.WriteFunction("msSingleton.reset(nullptr);");
			mBuildCode.WriteEndFunction();
		}

		/// <summary>
		/// 生成数据代码
		/// </summary>
		private void BuildDataCode()
		{

			mBuildCode.WriteStartStruct(mDataTypeName);

			foreach (DataColumn column in mData.Columns)
			{
				// The column caption becomes a comment above the struct member.
				mBuildCode.WriteField(ExcelData.getCTypeString(column.DataType),
				                      "m" + column.ColumnName, column.Caption, false);
			}
			mBuildCode.WriteEndStruct();
		}
	}
}
