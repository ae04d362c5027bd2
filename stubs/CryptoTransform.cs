// Stand-in for the obfuscator's virtual machine that runs the hidden method bodies. The bodies
// are absent and are not rebuilt: the calls that return nothing do nothing, and the calls that
// return a value return null. Callers keep their own handling of that.

using System.IO;

public class CryptoTransform
{
	public CryptoTransform(ResourcesManager store)
	{
	}

	public void Execute(Stream s, string key, object[] args)
	{
	}

	public void cjj(Stream s, string key, object[] args)
	{
	}

	public object Evaluate(Stream s, string key, object[] args)
	{
		return null;
	}

	public object Invoke(Stream s, string key, object[] args)
	{
		return null;
	}

	public object cnx(Stream s, string key, object[] args)
	{
		return null;
	}
}
