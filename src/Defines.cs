/// <summary>internal "invisible" class</summary>
internal struct Defines {
    /// <summary>
    /// Upper-case name, while connectors are looked up with "filemanageri".
    /// </summary>
    public const string ModuleName = "FILEMANAGERI";
}
