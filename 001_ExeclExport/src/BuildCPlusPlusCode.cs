using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExeclExport
{
	/// <summary>
	/// Emits a C++ header and source pair in memory; nothing reaches disk until Save. Class and
	/// function calls must nest in order, because the open class name becomes the prefix for
	/// out-of-line definitions.
	/// </summary>
	class BuildCPlusPlusCode : BuildCode
	{
		/// <summary>
		/// Indent strings by depth; GetIndent clamps deeper levels to the last entry, so nesting
		/// past four tabs stays at four.
		/// </summary>
		private String[] mIndentChar = new String[]{
			"",
			"\t",
			"\t\t",
			"\t\t\t",
			"\t\t\t\t"
		};

		private StreamWriter mHeadWrite;
		private StreamWriter mCppWrite;
		private MemoryStream mHeadStream;
		private MemoryStream mCppStream;

		private int mIndent = 0;

		private Stack<String> mClassStack;
		private String mClassName;

		public BuildCPlusPlusCode()
		{
			mHeadStream = new MemoryStream();
			mCppStream = new MemoryStream();
			// Both outputs are encoded as GB2312, so the generated files keep whatever Chinese
			// text the captions carry.
			mHeadWrite = new StreamWriter(mHeadStream,
				Encoding.GetEncoding("GB2312"));
			mCppWrite = new StreamWriter(mCppStream, Encoding.GetEncoding("GB2312"));

			mClassStack = new Stack<string>();
			mClassName = String.Empty;
		}

		/// <summary>
		/// 获取当前的缩进
		/// </summary>
		/// <returns></returns>
		private String GetIndent()
		{
			if (mIndent < mIndentChar.Length)
			{
				return mIndentChar[mIndent];
			}

			return mIndentChar[mIndentChar.Length - 1];
		}

		private void IncIndent()
		{
			mIndent++;
		}

		private void DecIndent()
		{
			// Never goes below zero, so an unmatched end call cannot make GetIndent read a
			// negative index.
			if (mIndent > 0)
			{
				mIndent--;
			}
		}

		private void PushClass(String name)
		{
			// A struct opened inside a class is qualified by it, as its .cpp definitions need.
			mClassStack.Push(mClassStack.Count > 0 ? mClassStack.Peek() + "::" + name : name);
			mClassName = mClassStack.Peek();
		}

		private void PopClass()
		{
			if (mClassStack.Count > 0)
			{
				mClassStack.Pop();
			}

			// After popping a nested struct, member definitions written to the .cpp go back to
			// naming the enclosing class; with nothing open the prefix is empty.
			if (mClassStack.Count > 0)
			{
				mClassName = mClassStack.Peek();
			}
			else
			{
				mClassName = String.Empty;
			}
		}

		/// <summary>
		/// 写入访问类型
		/// </summary>
		/// <param name="accessType"></param>
		public void WriteAccessType(AccessType accessType)
		{
			// Access labels sit one level left of the members, so the indent is dropped for the
			// label and restored after it.
			DecIndent();
			mHeadWrite.Write(GetIndent());
			if (accessType == AccessType.PublicAccess)
			{
				mHeadWrite.WriteLine("public:");
			}
			else if (accessType == AccessType.ProtectedAccess)
			{
				mHeadWrite.WriteLine("protected:");
			}
			else if (accessType == AccessType.PrivateAccess)
			{
				mHeadWrite.WriteLine("private:");
			}
			IncIndent();
		}

		/// <summary>
		/// 开启宏定义
		/// </summary>
		/// <param name="name"></param>
        public void WriteStartDefine(String name)
        {
            mHeadWrite.WriteLine("#pragma once");
        }

		/// <summary>
		/// 结束宏定义
		/// </summary>
		public void WriteEndDefine()
		{
		}

		/// <summary>
		/// 写入头文件Include
		/// </summary>
		/// <param name="name"></param>
		public void WriteHeadInclude(String name)
		{
			mHeadWrite.WriteLine("#include " + name);
		}

		/// <summary>
		/// 写入Cpp引入
		/// </summary>
		/// <param name="name"></param>
		public void WriteCppInclude(String name)
		{
			mCppWrite.WriteLine("#include " + name);
		}

		/// <summary>
		/// 写入类前置定义
		/// </summary>
		/// <param name="className"></param>
		public void WriteStartClass(String className)
		{
			mHeadWrite.WriteLine(String.Empty);
			mHeadWrite.Write(GetIndent());
			mHeadWrite.WriteLine("class " + className);
			mHeadWrite.Write(GetIndent());
			mHeadWrite.WriteLine("{");
			IncIndent();

			PushClass(className);
		}

		/// <summary>
		/// 写入类结束符
		/// </summary>
		public void WriteEndClass()
		{
			DecIndent();
			mHeadWrite.Write(GetIndent());
			mHeadWrite.WriteLine("};");
			PopClass();
		}

		/// <summary>
		/// 开始结构体
		/// </summary>
		/// <param name="structName"></param>
		public void WriteStartStruct(String structName)
		{
			mHeadWrite.Write(GetIndent());
			mHeadWrite.WriteLine("struct " + structName);
			mHeadWrite.Write(GetIndent());
			mHeadWrite.WriteLine("{");
			IncIndent();

			PushClass(structName);
		}

		/// <summary>
		/// 结束结构体
		/// </summary>
		public void WriteEndStruct()
		{
			DecIndent();
			mHeadWrite.Write(GetIndent());
			mHeadWrite.WriteLine("};");
			PopClass();
		}

		/// <summary>
		/// 写入成员
		/// </summary>
		/// <param name="fieldType"></param>
		/// <param name="fieldName"></param>
		/// <param name="fieldNote"></param>
		/// <param name="isStatic"></param>
		public void WriteField(String fieldType, String fieldName, 
		                       String fieldNote, Boolean isStatic)
		{
			if (fieldNote.Length > 0)
			{
				mHeadWrite.Write(GetIndent());
				mHeadWrite.WriteLine("//" + fieldNote);
			}
			mHeadWrite.Write(GetIndent());
			if (isStatic)
			{
				mHeadWrite.Write("static ");
				// A static member also needs a definition in the .cpp. It is always initialised
				// with nullptr, so only pointer-like types such as the singleton holder compile.
				mCppWrite.WriteLine(fieldType + " " + mClassName + "::" + fieldName + "(nullptr);");
			}
			mHeadWrite.WriteLine(fieldType + " " + fieldName + ";");
		}

		/// <summary>
		/// 写入函数
		/// </summary>
		/// <param name="funcType"></param>
		/// <param name="funcName"></param>
		/// <param name="funcParam"></param>
		/// <param name="isStatic"></param>
		public void WriteStartFunction(String funcType, String funcName, 
		                               String funcParam, Boolean isStatic,
			Boolean isConst = false)
		{
			mHeadWrite.Write(GetIndent());
			if (isStatic)
			{
				mHeadWrite.Write("static ");
			}
			String func = String.Empty;
			if (isConst)
			{
				func = funcType + " " + funcName + "(" + funcParam + ") const;";
			}
			else
			{
				func = funcType + " " + funcName + "(" + funcParam + ");";
			}
			mHeadWrite.WriteLine(func); // 头文件写入函数申明

			mCppWrite.WriteLine(String.Empty);
			if (isConst)
			{
				// The definition repeats const, because a signature without it would not match the
				// declaration.
				func = funcType + " " + mClassName + "::" + funcName + "(" + funcParam + ") const";
			}
			else
			{
				func = funcType + " " + mClassName + "::" + funcName + "(" + funcParam + ")";
			}
			mCppWrite.WriteLine(func); // Cpp写入函数名
			mCppWrite.WriteLine("{");
			// This raises only the header indent; the .cpp body is always indented by the single
			// tab that WriteFunction adds.
			IncIndent();
		}

		/// <summary>
		/// 写入函数
		/// </summary>
		/// <param name="function"></param>
		public void WriteFunction(String function)
		{
			// Every body line gets exactly one tab. Callers add any deeper nesting themselves with
			// leading tabs.
			mCppWrite.Write("\t");
			mCppWrite.WriteLine(function);
		}

		/// <summary>
		/// 结束函数声明
		/// </summary>
		public void WriteEndFunction()
		{
			DecIndent();
			mCppWrite.WriteLine("}");
		}

		public void Save(String fileName)
		{
			mHeadWrite.Flush();
			mCppWrite.Flush();

			{
				FileStream headFile = new FileStream(fileName + ".h", FileMode.Create);
				// GetBuffer returns the whole backing array, which can be longer than the data.
				// Only Length bytes are written, so the unused tail never reaches the file.
				headFile.Write(mHeadStream.GetBuffer(), 0, (int)mHeadStream.Length);
				headFile.Flush();
				headFile.Close();
			}
			{
				FileStream cppFile = new FileStream(fileName + ".cpp", FileMode.Create);
				cppFile.Write(mCppStream.GetBuffer(), 0, (int)mCppStream.Length);
				cppFile.Flush();
				cppFile.Close();
			}
		}
	}
}
