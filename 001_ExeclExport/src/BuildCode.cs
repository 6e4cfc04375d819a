namespace ExeclExport
{
    /// <summary>
    /// NoneAccess is the first member, so it is the default value of an AccessType field or
    /// variable.
    /// </summary>
    enum AccessType
    {
        NoneAccess,
        PublicAccess,
        ProtectedAccess,
        PrivateAccess,
    }

    interface BuildCode
    {
        void WriteStartDefine(string name);
        void WriteEndDefine();
        void WriteHeadInclude(string name);
        void WriteCppInclude(string name);
        void WriteStartClass(string className);
        void WriteEndClass();
        void WriteAccessType(AccessType accessType);
        void WriteStartStruct(string structName);
        void WriteEndStruct();
        void WriteField(string fieldType, string fieldName, string fieldNote, bool isStatic);
        /// <summary>
        /// Callers may leave out isConst, which then defaults to false; isStatic must always be
        /// given.
        /// </summary>
        void WriteStartFunction(string funcType, string funcName, string funcParam, bool isStatic, bool isConst = false);
        void WriteFunction(string function);
        void WriteEndFunction();
        void Save(string path);
    }
}
