/// <summary>
/// Maps a model object to a new WPF FrameworkElement. Registered factory delegates are tried first,
/// and the first non-null element they return wins. If none applies, the code walks the model's
/// type chain up to, but not including, object. For each type it looks for a concrete
/// FrameworkElement subclass whose TypeReferenceAttribute names that type or one of its base
/// classes. It searches the model type's own assembly first, then the entry assembly. Each view
/// type it finds is cached per model type, and a fresh instance is created on every call.
/// </summary>
public static class ElementResolver {
    /// <summary>
    /// Factories registered at any time. ConcurrentBag gives no enumeration order, so two factories
    /// that accept the same model may win in either order.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentBag<System.Func<object, System.Windows.FrameworkElement>> typeFindersBag = new System.Collections.Concurrent.ConcurrentBag<System.Func<object, System.Windows.FrameworkElement>>();

    /// <summary>
    /// Cache from model type to view type. Only successful lookups are stored, so a type with no
    /// view is scanned again on every resolve.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<System.Type, System.Type> bindingsMapDict = new System.Collections.Concurrent.ConcurrentDictionary<System.Type, System.Type>();

    public static void RegisterFactory(System.Func<object, System.Windows.FrameworkElement> factory) {
        System.Collections.Concurrent.ConcurrentBag<System.Func<object, System.Windows.FrameworkElement>> bag = typeFindersBag;
        bag.Add(factory);
    }

    public static System.Windows.FrameworkElement Resolve(object model) {
        System.Windows.FrameworkElement result = null;
        foreach (System.Func<object, System.Windows.FrameworkElement> typeFinder in typeFindersBag) {
            System.Windows.FrameworkElement element = typeFinder(model);
            // A null element means the factory declined, and the next one is tried.
            if ((result = element) == null) continue;
            return result;
        }
        // A null model that no factory accepts yields null.
        if (model == null) return result;
        System.Type type;
        // Searching base types lets a view registered for a base model serve derived models.
        for (type = model.GetType(); type != null && type != typeof(object); type = type.BaseType) {
            var found = FindFor(type);
            if (found != null) return found;
        }
        return result;
    }

    private static System.Windows.FrameworkElement FindFor(System.Type modelType) {
        System.Type type;
        if (!bindingsMapDict.TryGetValue(modelType, out type) || (object)type == null) {
            var ass = System.Reflection.Assembly.GetAssembly(modelType);
            type = FindBindingClass(ass, modelType);
            // if couldn't find binding in the same assembly, look in the entry assembly just in case...
            if ((object)type == null) {
                System.Reflection.Assembly entryAss = System.Reflection.Assembly.GetEntryAssembly();
                // Skips a second scan when the model's assembly is itself the entry assembly.
                if (entryAss != ass) {
                    type = FindBindingClass(entryAss, modelType);
                }
            }
            if (type == null) return null;
            // TryAdd keeps whichever entry a concurrent caller stored first. Both candidates come
            // from the same search, so this is harmless.
            bindingsMapDict.TryAdd(modelType, type);
        }
        return System.Activator.CreateInstance(type) as System.Windows.FrameworkElement;
    }

    private static System.Type FindBindingClass(System.Reflection.Assembly assembly, System.Type modelType) {
        return System.Linq.Enumerable.FirstOrDefault<System.Type>(assembly.GetTypes(), candidate =>
            candidate.IsClass &&
            !candidate.IsAbstract &&
            candidate.IsSubclassOf(typeof(System.Windows.FrameworkElement)) &&
            IsReferencing(candidate, modelType));
    }

    /// <summary>
    /// Checks if type has a metadata info of the required type
    /// </summary>
    private static bool IsReferencing(System.Type candidate, System.Type modelType) {
        var attr = System.Reflection.CustomAttributeExtensions.GetCustomAttribute<TypeReferenceAttribute>(candidate);
        // Matches both the exact referenced type and any model class derived from it.
        return attr != null && (attr.GetReferencedType() == modelType || modelType.IsSubclassOf(attr.GetReferencedType()));
    }
}
