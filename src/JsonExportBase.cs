/*
 * Base for exporters that write a Record to JSON files. Callers set indentation, text encoding and
 * key naming style. Derived classes then call WriteJson, which serializes with the invariant
 * culture, enum names as strings and a contract resolver matching the naming style. ConvertName
 * applies that same style to single strings. The static helpers copy captured-data geometry into
 * export types, rounding each component to three or four decimals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Gallabex.CapturedData;

abstract class JsonExportBase
{
    protected readonly Record sourceRecord;
    bool indentedOut = true;
    Encoding encodingOut = Encoding.UTF8;
    ExportFormat namingConvention;

    public JsonExportBase(Record sourceRecord)
    {
        this.sourceRecord = sourceRecord;
    }

    /// <summary>
    /// Whether written JSON-formatted output files will be indented
    /// </summary>
    public bool IsIndented()
    {
        return this.indentedOut;
    }

    public void SetIndented(bool value)
    {
        this.indentedOut = value;
    }

    /// <summary>
    /// The naming convention to be used for the keys of the written JSON-formatted output
    /// </summary>
    public ExportFormat GetNamingStyle()
    {
        return this.namingConvention;
    }

    public void SetNamingStyle(ExportFormat value)
    {
        this.namingConvention = value;
    }

    /// <summary>
    /// Text encoding of written output files
    /// </summary>
    public Encoding GetEncoding()
    {
        return this.encodingOut;
    }

    public void SetEncoding(Encoding value)
    {
        this.encodingOut = value;
    }

    protected void WriteJson(object obj, string path)
    {
        // Numbers are formatted with the invariant culture, so decimal separators do not follow
        // the machine locale. StringEnumConverter writes enum members by name instead of by
        // number.
        string json = JsonConvert.SerializeObject
        (
            obj,

            this.IsIndented() ? Formatting.Indented : Formatting.None,

            new JsonSerializerSettings
            {
                Culture = CultureInfo.InvariantCulture,
                Converters = new List<JsonConverter>() { new StringEnumConverter() },
                ContractResolver = GetContractResolver()
            }
        );

        string data = json;

        // Any existing file is replaced. With the default Encoding.UTF8 the output starts with a
        // UTF-8 byte-order mark.
        File.WriteAllText(path, data, this.GetEncoding());
    }

    public static string ToCamelCase(string data)
    {
        // Null, empty and whitespace-only input is returned unchanged instead of throwing.
        if (string.IsNullOrWhiteSpace(data))
        {
            return data;
        }

        // Only the first character is lowered: "JointPosition" becomes "jointPosition" and
        // "HTTPCode" becomes "hTTPCode".
        return char.ToLowerInvariant(data[0]) + data.Substring(1);
    }

    public static string ToSnakeCase(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return data;
        }

        // Inserts an underscore before every uppercase letter except one at the start, then
        // lowercases the whole string. "JointPosition" becomes "joint_position" and "HTTPCode"
        // becomes "h_t_t_p_code".
        string result = Regex.Replace(data, @"(?<!^)(?=[A-Z])", match => "_" + match.Value);

        return result.ToLowerInvariant();
    }

    /// <summary>
    /// Converts <paramref name="data"/> to camel case or snake case if this exporter <see cref="GetNamingStyle"/> is camel case or snake case respectively
    /// </summary>
    public string ConvertName(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return data;
        }

        switch (this.GetNamingStyle())
        {
            case ExportFormat.Original: return data;
            case ExportFormat.CamelCase: return ToCamelCase(data);
            case ExportFormat.SnakeCase: return ToSnakeCase(data);
            // Any ExportFormat value other than the three handled here throws, here and in
            // GetContractResolver below.
            default: throw new NotSupportedException();
        }
    }

    IContractResolver GetContractResolver()
    {
        switch (this.GetNamingStyle())
        {
            case ExportFormat.Original: return new DefaultContractResolver();
            case ExportFormat.CamelCase: return new CamelCasePropertyNamesContractResolver();
            case ExportFormat.SnakeCase: return new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() };
            default: throw new NotSupportedException();
        }
    }

    internal static FloorPlane ToQuad(PlaneEquation src)
    {
        // The plane's X, Y and Z become A, B and C at four decimals, and W becomes D at three
        // decimals.
        FloorPlane result = new FloorPlane
        {
            A = RoundTo(src.X, 4),
            B = RoundTo(src.Y, 4),
            C = RoundTo(src.Z, 4),
            D = RoundTo(src.W, 3)
        };

        return result;
    }

    internal static Point2d ToPoint2D(Point2D src)
    {
        Point2d result = new Point2d
        {
            X = RoundTo(src.X, 3),
            Y = RoundTo(src.Y, 3)
        };

        return result;
    }

    internal static JointPosition ToPoint3D(Vector32 src)
    {
        JointPosition result = new JointPosition
        {
            X = RoundTo(src.X, 3),
            Y = RoundTo(src.Y, 3),
            Z = RoundTo(src.Z, 3)
        };

        return result;
    }

    internal static Vector4d ToVector4(Vector42 src)
    {
        Vector4d result = new Vector4d
        {
            X = RoundTo(src.X, 4),
            Y = RoundTo(src.Y, 4),
            Z = RoundTo(src.Z, 4),
            W = RoundTo(src.W, 4)
        };

        return result;
    }

    protected static double RoundTo(double src, int nrDecimals)
    {
        // Math.Round with a decimal count uses round-half-to-even by default, so exact midpoints
        // go to the even last digit.
        double result = Math.Round(src, nrDecimals);

        return result;
    }

    internal static TDst[] ConvertAll<TSrc, TDst>(IReadOnlyList<TSrc> src, Func<TSrc, TDst> doTransform)
    {
        // Null input gives null rather than an empty array; otherwise each element is transformed
        // in index order.
        if (src == null)
        { 
            return null; 
        }

        TDst[] result = new TDst[src.Count];

        for (int i = 0; i < result.Length; i++)
        {
            result[i] = doTransform(src[i]);
        }

        return result;
    }
}
