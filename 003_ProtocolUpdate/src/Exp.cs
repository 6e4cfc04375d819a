/// <summary>
/// Holds shared regex patterns, whose group 1 captures a package name or a quoted import path, and
/// the folder and file names the exporters use.
/// </summary>
public class Exp
{
    public const string EXP_ROOT = @"^\$root\..+ = \(function\(\) \{$";
    public const string EXP_PACKAGE = @"^\s*package\s+(.+);$";
    public const string EXP_IMPORT = "^\\s*import\\s+(\".+\");$";
    public const string JS_DIR = "\\jsprotocol\\";
    public const string JS_TMP = "tmpjs";
    public const string PROTO_TMP = "tmpproto";
    public const string JS_SUB_DIR = "jsprotocol";
    public const string ALL_PROTO = "proto_msg.js";
}
