/// <summary>
/// Hands the type or member to the game's scripts through the binding generator.
/// </summary>
public class ExportAttribute : System.Attribute
{
  public Export Export { get; set; }
}

/// <summary>
/// Keeps a member of an exported type for C# alone.
/// </summary>
public class NotExportAttribute : System.Attribute
{
}
