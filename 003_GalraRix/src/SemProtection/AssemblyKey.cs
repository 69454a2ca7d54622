/*
 * Derives a 64-bit key for this assembly, caches it in an enciphered holder, and uses it to XOR
 * byte arrays in place. GetKey hashes three things: the assembly's public key token, its simple
 * name, and a mix of metadata tokens from nested helper types. It stores the result through
 * KeyStore, and later calls read it back. ApplyKey expands the key into eight bytes and XORs them,
 * offset by position, over the data. GetKey and ApplyKey first check the calling assembly and a
 * stack frame; when a check fails, GetKey returns 0 and ApplyKey leaves the data untouched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace SemProtection
{
	internal static class AssemblyKey
	{
		/// <summary>
		/// Shared by every call. It starts out holding 0, which GetKey takes to mean the key has
		/// not been computed yet.
		/// </summary>
		private static KeyStore store = new KeyStore();

		/// <summary>
		/// NoInlining keeps this method as its own stack frame, which the frame count in
		/// IsCallerInAssembly depends on.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long GetKey()
		{
			if (Assembly.GetCallingAssembly() != typeof(AssemblyKey).Assembly || !IsTrustedCaller())
				return 0L;
			// The lock makes concurrent first calls compute and store the key once, and serializes
			// access to KeyStore's fields.
			lock (store)
			{
				long key = store.Read();
				if (key == 0L)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					List<byte> bytes = new List<byte>();
					AssemblyName name;
					// If GetName throws, the name is parsed from FullName instead.
					try
					{
						name = assembly.GetName();
					}
					catch
					{
						name = new AssemblyName(assembly.FullName);
					}
					byte[] publicKeyToken = name.GetPublicKeyToken();
					// An empty token is treated like no token, so only the name bytes and the
					// token mix feed the hash.
					if (publicKeyToken != null && publicKeyToken.Length == 0)
						publicKeyToken = null;
					if (publicKeyToken != null)
						bytes.AddRange(publicKeyToken);
					bytes.AddRange(Encoding.Unicode.GetBytes(name.Name));
					// Metadata tokens depend on where types sit in this assembly's metadata, so
					// adding, removing or reordering types can change the key.
					int typeToken = GetToken(typeof(AssemblyKey));
					int mix = TokenMixF.Compute();
					// The bytes are interleaved: typeToken's go from high to low at even
					// positions, and mix's go at odd positions in the order the shifts show.
					bytes.Add((byte)(typeToken >> 24));
					bytes.Add((byte)(mix >> 8));
					bytes.Add((byte)(typeToken >> 16));
					bytes.Add((byte)mix);
					bytes.Add((byte)(typeToken >> 8));
					bytes.Add((byte)(mix >> 24));
					bytes.Add((byte)typeToken);
					bytes.Add((byte)(mix >> 16));
					int count = bytes.Count;
					ulong hash = 0ul;
					// Each byte is added, then a left shift is added, then a right shift is XORed
					// in. For example, from hash 0, byte 1 gives 1, then 1048577, then 1048577 ^
					// 256 = 1048833. Each byte is zeroed once it has been used.
					for (int index = 0; index != count; index++)
					{
						hash += bytes[index];
						hash += hash << 20;
						hash ^= hash >> 12;
						bytes[index] = 0;
					}
					// These final shifts spread the effect of the last bytes across all 64 bits
					// before the fixed XOR.
					hash += hash << 6;
					hash ^= hash >> 22;
					hash += hash << 30;
					key = (long)hash;
					key ^= 8620677047380957441L;
					store.Write(key);
				}
				return key;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ApplyKey(byte[] data)
		{
			if (Assembly.GetCallingAssembly() != typeof(AssemblyKey).Assembly || !IsTrustedCaller())
				return;
			// For example, data[9] is XORed with keyBytes[1] + 9, truncated to a byte. XOR undoes
			// itself, so a second call with the same key restores the data.
			long key = GetKey();
			byte[] keyBytes = new byte[8];
			// keyBytes takes the key's bytes in a fixed permuted order, not from low to high.
			keyBytes[0] = (byte)key;
			keyBytes[1] = (byte)(key >> 40);
			keyBytes[2] = (byte)(key >> 56);
			keyBytes[3] = (byte)(key >> 48);
			keyBytes[4] = (byte)(key >> 32);
			keyBytes[5] = (byte)(key >> 24);
			keyBytes[6] = (byte)(key >> 16);
			keyBytes[7] = (byte)(key >> 8);
			int length = data.Length;
			for (int index = 0; index != length; index++)
			{
				data[index] ^= (byte)(keyBytes[index & 7] + index);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsTrustedCaller()
		{
			if (!IsCallerInAssembly())
				return false;
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsCallerInAssembly()
		{
			StackTrace stackTrace = new StackTrace();
			// Frame 0 is this method, frame 1 is IsTrustedCaller, and frame 2 is GetKey, ApplyKey,
			// Read or Write. Frame 3 is that method's caller, whose declaring type must belong to
			// this assembly.
			StackFrame frame = stackTrace.GetFrame(3);
			MethodBase method = frame == null ? null : frame.GetMethod();
			Type declaringType = method == null ? null : method.DeclaringType;
			// A frame declared on RuntimeMethodHandle is rejected.
			if (declaringType == typeof(RuntimeMethodHandle))
				return false;
			if (declaringType == null)
				return false;
			if (declaringType.Assembly != typeof(AssemblyKey).Assembly)
				return false;
			return true;
		}

		private static int GetToken(Type type)
		{
			return type.MetadataToken;
		}

		/// <summary>
		/// TokenMixF calls A, A calls C, C calls B and E, B calls E, and E calls D. D combines
		/// tokens only, so the chain ends there.
		/// </summary>
		private sealed class TokenMixA
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return TokenMath.MixXor(GetToken(typeof(TokenMixA)), TokenMath.MixBlend(TokenMath.MixOffset(GetToken(typeof(TokenMixC)), GetToken(typeof(TokenMixF))), TokenMath.MixBlend(GetToken(typeof(TokenMixB)) ^ -1008702482, TokenMixC.Compute())));
			}
		}

		private sealed class TokenMixB
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return TokenMath.MixBlend(TokenMath.MixXor(TokenMixE.Compute() ^ 527758446, GetToken(typeof(TokenMixD))), TokenMath.MixOffset(GetToken(typeof(TokenMixF)) ^ GetToken(typeof(TokenMixA)), -801493082));
			}
		}

		private sealed class TokenMixC
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return TokenMath.MixOffset(TokenMath.MixOffset(TokenMixB.Compute(), TokenMath.MixXor(GetToken(typeof(TokenMixC)), TokenMixE.Compute())), GetToken(typeof(TokenMixA)));
			}
		}

		private static class TokenMath
		{
			internal static int MixXor(int first, int second)
			{
				return first ^ (second - 1789795326);
			}

			internal static int MixOffset(int first, int second)
			{
				return (first - 1432695649) ^ (second + 1333717366);
			}

			internal static int MixBlend(int first, int second)
			{
				return first ^ ((second + 1585689529) ^ (first - second));
			}
		}

		/// <summary>
		/// Keeps the key only in enciphered form, in two ints. Write runs 32 rounds, and Read runs
		/// the same rounds backward.
		/// </summary>
		private sealed class KeyStore
		{
			private const int KeyWord0 = 0x01234567;
			private const int KeyWord1 = 0x12345678;
			private const int KeyWord2 = 0x23456789;
			private const int KeyWord3 = 0x3456789A;

			private int lowWord;
			private int highWord;

			/// <summary>
			/// Writing 0 here means the first Read returns 0.
			/// </summary>
			internal KeyStore()
			{
				Write(0L);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal long Read()
			{
				// When a check fails, Read returns a fixed value instead of the stored key.
				if (Assembly.GetCallingAssembly() != typeof(KeyStore).Assembly)
					return 2918384L;
				if (!AssemblyKey.IsTrustedCaller())
					return 2918384L;
				int[] key = new int[] { KeyWord0, KeyWord1, KeyWord2, KeyWord3 };
				int low = lowWord;
				int high = highWord;
				int delta = -1640531527;
				// The starting sum is 32 × delta wrapped to 32 bits, which is the value Write's
				// sum ends on, so each round undoes one of Write's rounds in reverse order.
				int sum = -957401312;
				for (int round = 0; round != 32; round++)
				{
					high -= ((low << 4 ^ low >> 5) + low) ^ (sum + key[(sum >> 11) & 3]);
					sum -= delta;
					low -= ((high << 4 ^ high >> 5) + high) ^ (sum + key[sum & 3]);
				}
				// The key array is cleared after use.
				for (int index = 0; index != 4; index++)
				{
					key[index] = 0;
				}
				// high becomes the upper 32 bits. Casting low to uint stops sign extension from
				// overwriting them.
				ulong result = (ulong)high << 32;
				result |= (uint)low;
				return (long)result;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void Write(long value)
			{
				if (Assembly.GetCallingAssembly() != typeof(KeyStore).Assembly)
					return;
				if (!AssemblyKey.IsTrustedCaller())
					return;
				int[] key = new int[] { KeyWord0, KeyWord1, KeyWord2, KeyWord3 };
				int delta = -1640531527;
				// The value is split into two 32-bit halves, which Read recombines in the same
				// order.
				int low = (int)value;
				int high = (int)(value >> 32);
				int sum = 0;
				for (int round = 0; round != 32; round++)
				{
					low += ((high << 4 ^ high >> 5) + high) ^ (sum + key[sum & 3]);
					sum += delta;
					high += ((low << 4 ^ low >> 5) + low) ^ (sum + key[(sum >> 11) & 3]);
				}
				for (int index = 0; index != 4; index++)
				{
					key[index] = 0;
				}
				lowWord = low;
				highWord = high;
			}
		}

		private sealed class TokenMixD
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return TokenMath.MixBlend(GetToken(typeof(TokenMixD)), TokenMath.MixXor(GetToken(typeof(TokenMixF)), TokenMath.MixOffset(GetToken(typeof(TokenMixE)), TokenMath.MixBlend(GetToken(typeof(TokenMixB)), TokenMath.MixXor(GetToken(typeof(TokenMixC)), GetToken(typeof(TokenMixA)))))));
			}
		}

		private sealed class TokenMixE
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return TokenMath.MixXor(GetToken(typeof(TokenMixB)), GetToken(typeof(TokenMixD)) ^ TokenMath.MixOffset(GetToken(typeof(TokenMixE)), TokenMath.MixBlend(GetToken(typeof(TokenMixA)), TokenMixD.Compute())));
			}
		}

		private sealed class TokenMixF
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int Compute()
			{
				return TokenMath.MixBlend(TokenMath.MixOffset(GetToken(typeof(TokenMixE)), TokenMath.MixBlend(GetToken(typeof(TokenMixF)), GetToken(typeof(TokenMixC)))), TokenMixA.Compute());
			}
		}
	}
}
