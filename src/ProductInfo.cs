/*
 * Stores a product name with one resolved substring replaced, and a three-part version string,
 * both fixed at construction.
 */
using System;

internal sealed class ProductInfo
{
    private readonly string mProductName;
    private readonly string mProductVersion;

    public ProductInfo(string pProductName, Version pProductVersion)
    {
        mProductName = pProductName.Replace(StringTable.Resolve(1922822574), StringTable.Resolve(1922822557));
        mProductVersion = pProductVersion.ToString(3);
    }

    public string ProductName { get { return this.mProductName; } }

    public string Version { get { return this.mProductVersion; } }
}
