/*
 * Exposes a type's string resources as dynamic members, looked up by member name through that
 * type's static resource manager under its static culture. The constructor finds both static
 * properties by reflection. Setting Culture writes the type's static property, and if the culture
 * changed it raises PropertyChanged for every other static property of the type so bound text is
 * reread. Because the culture is static, every instance over the same type shares it.
 */
using System.Linq;

public sealed class LocalizedResourceObject
    : System.Dynamic.DynamicObject
    , System.ComponentModel.INotifyPropertyChanged
{
    private readonly System.Type resourceType;
    private readonly System.Reflection.PropertyInfo cultureProperty;
    private readonly System.Reflection.PropertyInfo resourceManagerProperty;
    private System.ComponentModel.PropertyChangedEventHandler propertyChanged;
    /// <summary>
    /// The type must declare both static properties under these names, or GetProperty returns null
    /// and later Culture or resource access fails.
    /// </summary>
    public LocalizedResourceObject(System.Type type) { resourceType = type; cultureProperty = type.GetProperty(StringTable.Resolve(1922791646), staticMembers); resourceManagerProperty = type.GetProperty(StringTable.Resolve(1922791679), staticMembers); }
    private static readonly string[] excludedPropertyNames = new string[]
    {
        StringTable.Resolve(1922791646),
        StringTable.Resolve(1922791679),
    };
    private static readonly System.Reflection.BindingFlags staticMembers = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
    public System.Globalization.CultureInfo Culture
    {
        get { return (System.Globalization.CultureInfo)cultureProperty.GetValue(null); }
        set
        {
            var old = Culture;
            cultureProperty.SetValue(null, value);
            // CultureInfo does not overload !=, so this compares references: a distinct but equal
            // culture instance still raises the events.
            if (Culture != old)
            {
                RaiseAllPropertiesChanged();
            }
        }
    }
    protected System.Resources.ResourceManager GetResourceManager() { return (System.Resources.ResourceManager)resourceManagerProperty.GetValue(null); }
    public override bool TryGetMember(System.Dynamic.GetMemberBinder binder, out object result) {
        // A key the manager does not hold gives null, and the base call then returns false, so the
        // dynamic member access fails at run time.
        if ((result = GetResourceManager().GetString(binder.Name, Culture)) != null)
            return true;
        return base.TryGetMember(binder, out result);
    }
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
        add {
            // The handler is combined without a lock. CompareExchange is retried until no other
            // thread has replaced the delegate between the read and the swap.
            System.ComponentModel.PropertyChangedEventHandler comparand, prev = propertyChanged;
            do {
                comparand = prev;
                prev = System.Threading.Interlocked.CompareExchange(ref propertyChanged, comparand + value, comparand);
            } while (prev != comparand);
        }
        remove {
            System.ComponentModel.PropertyChangedEventHandler comparand, prev = propertyChanged;
            do {
                comparand = prev;
                prev = System.Threading.Interlocked.CompareExchange(ref propertyChanged, comparand - value, comparand);
            } while (prev != comparand);
        }
    }
    private void RaiseAllPropertiesChanged()
    {
        // The two reflected properties are excluded because they are not resource strings.
        foreach (var property in resourceType.GetProperties(staticMembers)
            .Where(prop => !excludedPropertyNames.Contains(prop.Name)))
        {
            ThreadPoolExtensions.RaiseEvent(propertyChanged, this, property.Name);
        }
    }
}
