using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text;

/// Cryptographic utilities which:
/// * Support chunked encrypt/decrypt streaming (using CryptoStream)
/// * Improve the manipulation of sensitive data, particularly SecureStrings
internal static class CryptoUtils
{
	/// Convert the given string to a SHA-256 hash.
	public static byte[] ComputeSha256(string o)
	{

		byte[] result = null;
		// A null string throws ArgumentNullException.
		byte[] bytes = new UTF8Encoding(false).GetBytes(o);
		using (SHA256 hasher = SHA256.Create()) { result = hasher.ComputeHash(bytes); }
		return result;
	}

	/// Convert the given string to a SHA-1 hash (SHA1).
	public static byte[] ComputeSha1(string o)
	{

		byte[] result = null;
		byte[] bytes = new UTF8Encoding(false).GetBytes(o);
		using (SHA1 hasher = SHA1.Create()) { result = hasher.ComputeHash(bytes); }
		return result;
	}

	/// Convert the given SecureString to a byte array, and invokes an action with the result.
	public static void WithPlainBytes(SecureString o, Action<byte[]> k)
	{
		byte[] result;
		IntPtr temp1 = Marshal.SecureStringToBSTR(o);
		bool success = false;
		result = null;
		int len;
		GCHandle temp;
		temp = default(GCHandle);
		try
		{
			// The 4-byte prefix before the pointer counts UTF-16 bytes, so "abc" gives 6.
			len = Marshal.ReadInt32(temp1 - 4);
			result = new byte[len];
			// Pinned so the GC cannot move it and leave unwiped copies of the plaintext.
			temp = GCHandle.Alloc(result, GCHandleType.Pinned);
			Marshal.Copy(temp1, result, 0, len);
			// The unmanaged copy is wiped and freed before k runs; success keeps the finally from
			// freeing it twice.
			Marshal.ZeroFreeBSTR(temp1);
			success = true;
			// k must not keep the array: it is cleared as soon as k returns.
			k(result);
		}
		finally
		{
			if (!success)
			{
				Marshal.ZeroFreeBSTR(temp1);
			}
			if (temp.IsAllocated)
			{
				// Wipe the pinned copy of the data.
				Array.Clear(result, 0, result.Length);
				temp.Free();
			}
		}
	}

	/// Convert the given SecureString to a System.String.
	public static string ToPlainString(SecureString o)
	{
		string temp = null;
		WithPlainBytes(o, ret =>
		{
			// The result is an ordinary string and is never wiped.
			temp = Encoding.Unicode.GetString(ret);
		});
		return temp;
	}

	/// Create a SHA-256 hash of the given SecureString data, shortened to a valid key size, and assign it to the SymmetricAlgorithm.
	/// Mutates the argument key for convenience.
	public static void SaveSecureKey(this SymmetricAlgorithm key, SecureString text)
	{
		WithPlainBytes(text, bytes =>
		{
			byte[] hash;
			// Hashes UTF-16 bytes, so the key differs from ComputeSha256 of the same text.
			using (SHA256 hasher = SHA256.Create()) { hash = hasher.ComputeHash(bytes); }
			int len = hash.Length;
			// Shrinks to the largest valid size: AES keeps 32 bytes, TripleDES gets 24; if none
			// fits, the full hash is assigned.
			while (!key.ValidKeySize(len * 8) && len > 0)
				len--;
			if (len > 0)
				Array.Resize(ref hash, len);
			key.Key = hash;
		});
	}

	/// Create a CryptoStream for encryption on the given stream. At position 0 a new IV is generated and written to the stream;
	/// otherwise the stream must hold at least two blocks and is reopened for appending.
	public static CryptoStream OpenEncryptWriter(this SymmetricAlgorithm algo, Stream stream, out ICryptoTransform encryptor)
	{
		if (stream.Position == 0)
		{
			algo.GenerateIV();
			// The fresh IV is stored in clear as the first block.
			stream.Write(algo.IV, 0, algo.IV.Length);
			encryptor = algo.CreateEncryptor();
			return new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
		}
		else if (stream.Position >= algo.BlockSize / 8 * 2)
		{
			// Needs the IV block plus one cipher block, 32 bytes for 16-byte blocks; the two
			// blocks just before Position are used.
			return ResumeEncryptWriter(algo, stream, out encryptor);
		}
		else
			throw new InvalidOperationException(StringTable.Resolve(1922791045));
	}

	/// Reopens an encrypted stream for appending: the last block is decrypted using the block before it as IV,
	/// and a new encryptor, with that block as its IV, is positioned over the last block, rewriting its plaintext.
	private static CryptoStream ResumeEncryptWriter(SymmetricAlgorithm algo, Stream stream, out ICryptoTransform encryptor)
	{
		int len = algo.BlockSize / 8;
		byte[] iv = new byte[len];

		// Move the stream position to the beginning of our IV block, and read it into the array.
		stream.Position -= (2 * len);
		// In CBC, the default mode, a block decrypts with the ciphertext before it as IV; algo.IV
		// keeps this value afterwards.
		stream.Read(iv, 0, iv.Length);
		// Set the algorithm's IV.
		algo.IV = iv;

		// Decrypt the last block.
		byte[] curblock = new byte[len];
		stream.Read(curblock, 0, curblock.Length);
		byte[] plaintext = new byte[len];
		int read;
		using (MemoryStream memstr = new MemoryStream(curblock))
		using (ICryptoTransform decryptor = algo.CreateDecryptor())
		using (CryptoStream cs = new CryptoStream(memstr, decryptor, CryptoStreamMode.Read))
		{
			// Padding is stripped: 5 data bytes plus 11 padding give 5, a block of pure padding
			// gives 0.
			read = cs.Read(plaintext, 0, plaintext.Length);
		}
		// Move the stream position back to the start of the last block, and create an encryptor there.
		stream.Position -= len;
		// Uses the IV set above, so the rewritten block chains on from the previous ciphertext.
		encryptor = algo.CreateEncryptor();
		CryptoStream csout = new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
		// Write out the part of the decrypted block that belongs in the output stream.
		if (read > 0)
			csout.Write(plaintext, 0, read);
		
		return csout;
	}

	/// Creates a CryptoStream for decryption on the given stream and reads the IV from the stream, which will be advanced past the IV block if found.
	public static CryptoStream OpenDecryptReader(this SymmetricAlgorithm algo, Stream stream, out ICryptoTransform decryptor)
	{
		int len = algo.BlockSize / 8;
		// A stream of one block or less reads no IV and algo.IV keeps its old value; otherwise the
		// IV is read from the current position.
		if (stream.Length > len)
		{
			byte[] iv = new byte[len];
			stream.Read(iv, 0, iv.Length);
			algo.IV = iv;
		}
		decryptor = algo.CreateDecryptor();
		return new CryptoStream(stream, decryptor, CryptoStreamMode.Read);
	}
}
