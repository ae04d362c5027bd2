// Stand-in for the obfuscator's store of hidden method bodies. The store's data is absent and
// is not rebuilt: the hidden bodies stay hidden.
public class ResourcesManager
{
}
