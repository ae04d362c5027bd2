/// <summary>
/// How the names in an export are written.
/// </summary>
public enum ExportFormat
{
    Original,
    CamelCase,
    SnakeCase
}
