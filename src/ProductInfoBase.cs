/// <summary>
/// Holds descriptive strings about a product, each with a public getter and a protected setter, so
/// only derived classes can fill them in. The constructor sets only the product code, so every
/// other field stays null until a derived class calls one of the load methods. LoadPrimaryValues
/// and LoadSecondaryValues each set the identifier, company and description from different
/// StringTable entries, then share LoadContactValues for author, website, contact and license.
/// LoadExtendedValues first applies LoadBaseValues, which sets all seven fields, and then replaces
/// the identifier and description. ToString returns the identifier, so it is null before any load
/// has run.
/// </summary>
public abstract class ProductInfoBase
{
    private string _identifier;
    private string _productName;
    private string _version;
    private string _company;
    private string _copyright;
    private string _trademark;
    private string _description;
    private string _author;
    private string _website;
    private string _contact;
    private string _license;
    /// <summary>
    /// The product code comes from the string table when the object is created. The other fields
    /// start out null.
    /// </summary>
    private string _productCode = StringTable.Resolve(1922803918);

    protected ProductInfoBase()
    {
    }

    public string ProductCode
    {
        get { return _productCode; }
        protected set { _productCode = value; }
    }

    public string Identifier()
    {
        return _identifier;
    }

    protected void SetIdentifier(string value)
    {
        _identifier = value;
    }

    public string ProductName
    {
        get { return _productName; }
        protected set { _productName = value; }
    }

    public string Version
    {
        get { return _version; }
    }

    protected void SetVersion(string value)
    {
        _version = value;
    }

    public string Company()
    {
        return _company;
    }

    protected void SetCompany(string value)
    {
        _company = value;
    }

    public string Copyright()
    {
        return _copyright;
    }

    protected void SetCopyright(string value)
    {
        _copyright = value;
    }

    public string Trademark()
    {
        return _trademark;
    }

    protected void SetTrademark(string value)
    {
        _trademark = value;
    }

    public string Description()
    {
        return _description;
    }

    protected void SetDescription(string value)
    {
        _description = value;
    }

    public string Author()
    {
        return _author;
    }

    protected void SetAuthor(string value)
    {
        _author = value;
    }

    public string Website()
    {
        return _website;
    }

    protected void SetWebsite(string value)
    {
        _website = value;
    }

    public string Contact()
    {
        return _contact;
    }

    protected void SetContact(string value)
    {
        _contact = value;
    }

    public string License()
    {
        return _license;
    }

    protected void SetLicense(string value)
    {
        _license = value;
    }

    public override string ToString()
    {
        return Identifier();
    }

    private void LoadContactValues()
    {
        // These four contact fields are shared by the primary and secondary load methods.
        SetAuthor(StringTable.Resolve(1922804532));
        SetWebsite(StringTable.Resolve(1922804496));
        SetContact(StringTable.Resolve(1922804581));
        SetLicense(StringTable.Resolve(1922804562));
    }

    protected virtual void LoadPrimaryValues()
    {
        // The identifier is trimmed here, in the secondary load and in the extended load, but not
        // in LoadBaseValues.
        SetIdentifier(StringTable.Resolve(1922804667).Trim());
        SetCompany(StringTable.Resolve(1922804654));
        SetDescription(StringTable.Resolve(1922804632));
        LoadContactValues();
    }

    protected virtual void LoadSecondaryValues()
    {
        SetIdentifier(StringTable.Resolve(1922804729).Trim());
        SetCompany(StringTable.Resolve(1922804715));
        SetDescription(StringTable.Resolve(1922804692));
        LoadContactValues();
    }

    protected virtual void LoadExtendedValues()
    {
        // The base values must come first: company, author, website, contact and license are kept
        // from them, and the identifier and description set next replace theirs. In the other
        // order, the base call would overwrite both. LoadBaseValues is virtual, so a derived
        // override also runs at this point.
        LoadBaseValues();
        SetIdentifier(StringTable.Resolve(1922804270).Trim());
        SetDescription(StringTable.Resolve(1922804255));
    }

    protected virtual void LoadBaseValues()
    {
        SetIdentifier(StringTable.Resolve(1922804344));
        SetCompany(StringTable.Resolve(1922804325));
        SetDescription(StringTable.Resolve(1922804309));
        SetAuthor(StringTable.Resolve(1922804404));
        SetWebsite(StringTable.Resolve(1922804372));
        // Contact and license use the same string table entries as LoadContactValues.
        SetContact(StringTable.Resolve(1922804581));
        SetLicense(StringTable.Resolve(1922804562));
    }
}
