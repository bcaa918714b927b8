/*
 * Runs a set of environment checks that each return a bool: comparing strings with fixed literals,
 * matching patterns, reading the mount table, testing time distances and calling methods looked up
 * by reflection. Type names, member names and patterns come from DecodeString at run time, are
 * resolved with Type.GetType and GetMethod, and are invoked through
 * ReflectionExtensions.InvokeOnLastArgument. DelegateCache holds the predicates that AllValid and
 * AnyValid pass to LINQ, so they are reused after first creation.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

public static partial class Validation {
	/// <summary>
	/// Returns true as soon as either composed string for any candidate makes checkMethod report
	/// true, and false once all candidates are exhausted.
	/// </summary>
	public static bool CheckReflectedMethods(String[] paths) {
		int seed = 17;
		String[] candidates = new String[] {
			DecodeString("G", "", seed),
			DecodeString("R", "", seed),
			DecodeString("J", "䥥᭧ࡩիm", seed),
			DecodeString("O", "", seed),
			DecodeString("A", "", seed)
		};
		Type buildType = Type.GetType(DecodeString("H", "", seed));
		MethodInfo buildMethod = buildType != null
			? buildType.GetMethod(DecodeString("H", "", seed), new Type[] { typeof(String[]) })
			: null;
		Type checkType = Type.GetType(DecodeString("Y", "", seed));
		MethodInfo checkMethod = checkType != null
			? checkType.GetMethod(DecodeString("Z", "⍥ၧͩὫᩭͯ", seed), BindingFlags.Static | BindingFlags.Public)
			: null;
		// Union drops duplicate candidates and keeps first-seen order, so fixed candidates are
		// tried before the caller's paths; a null paths array makes Union throw
		// ArgumentNullException.
		foreach (String candidate in candidates.Union(paths)) {
			String[] firstParts = new String[] { candidate, DecodeString("R", "ᕥᵧ\u0E69ͫ", seed) };
			String[] secondParts = new String[] { candidate, DecodeString("K", "ᕥᵧ", seed) };
			// Each candidate is tried twice: buildMethod joins it with a suffix into one string,
			// which checkMethod then tests.
			if (ReflectionExtensions.InvokeOnLastArgument<bool>(checkMethod, new object[] {
				ReflectionExtensions.InvokeOnLastArgument<String>(buildMethod, new object[] { firstParts })
			})) {
				return true;
			}
			if (ReflectionExtensions.InvokeOnLastArgument<bool>(checkMethod, new object[] {
				ReflectionExtensions.InvokeOnLastArgument<String>(buildMethod, new object[] { secondParts })
			})) {
				return true;
			}
		}
		return false;
	}

	public static bool AllValid(String[] values) {
		// The predicate is created on first use and stored in the shared static field, so later
		// calls reuse it.
		Func<String, bool> validator = DelegateCache.AllValidator;
		if (validator == null) {
			validator = new Func<String, bool>(DelegateCache.Instance.AllCondition);
			DelegateCache.AllValidator = validator;
		}
		// Negated All: true when at least one value differs from the literal; an empty array gives
		// false.
		return !values.All(validator);
	}

	public static bool MatchesPattern(String value) {
		int seed = 1;
		if (value == null) {
			return false;
		}
		// An exact ordinal match returns early, before any Regex is compiled.
		if (value.Equals(DecodeString("A", "", seed), StringComparison.Ordinal)) {
			return true;
		}
		// A new Regex is built on every call.
		return new Regex(DecodeString("I", "", seed)).IsMatch(value);
	}

	public static bool IsSpecialToken(String value) {
		int seed = 6;
		// A null value throws NullReferenceException here.
		return value.Equals(DecodeString("B", "", seed), StringComparison.OrdinalIgnoreCase);
	}

	public static bool IsWithinTimeWindow(String value, long startTime, long expectedTime, long currentTime) {
		int seed = 14;
		bool firstMatch = Regex.IsMatch(value, DecodeString("C", "", seed));
		bool secondMatch = Regex.IsMatch(value, DecodeString("W", "", seed));
		// Neither pattern matching means the value is outside both cases and fails immediately.
		if (!firstMatch && !secondMatch) {
			return false;
		}
		MethodInfo distanceMethod = Type.GetType(DecodeString("G", "", seed)).GetMethod(DecodeString("E", "≢ݤᑦ", seed), new Type[] { typeof(long) });
		long startDistance = ReflectionExtensions.InvokeOnLastArgument<long>(distanceMethod, new object[] { currentTime - startTime });
		Type timeType = Type.GetType(DecodeString("I", "", seed));
		MethodInfo createMethod = timeType.GetMethod(DecodeString("O", "", seed));
		MethodInfo firstAdjustMethod = timeType.GetMethod(DecodeString("E", "≢Ťͦ⑨Ѫͬ᭮ᥰr", seed));
		MethodInfo secondAdjustMethod = timeType.GetMethod(DecodeString("F", "", seed));
		MethodInfo readMethod = timeType.GetMethod(DecodeString("T", "", seed));
		object moment = ReflectionExtensions.InvokeOnLastArgument<object>(createMethod, new object[] { currentTime });
		// The moment is adjusted by -3 and then by 30 through the reflected methods before being
		// read back as a long.
		moment = ReflectionExtensions.InvokeOnLastArgument<object>(firstAdjustMethod, new object[] { -3, moment });
		moment = ReflectionExtensions.InvokeOnLastArgument<object>(secondAdjustMethod, new object[] { 30, moment });
		long adjustedTime = ReflectionExtensions.InvokeOnLastArgument<long>(readMethod, new object[] { moment });
		long expectedDistance = ReflectionExtensions.InvokeOnLastArgument<long>(distanceMethod, new object[] { adjustedTime - expectedTime });
		// The bound is inclusive: a distance of exactly 30000 passes. If it fails and the first
		// pattern matched, the result is false; for example, 40000 with firstMatch returns false
		// without consulting expectedDistance.
		if (startDistance <= 30000L) {
			return true;
		}
		if (firstMatch) {
			return false;
		}
		return expectedDistance <= 30000L;
	}

	public static bool AnyValid(String[] values) {
		// The delegate is cached inline the same way as in AllValid; an empty array gives false.
		return values.Any(DelegateCache.AnyValidator ?? (DelegateCache.AnyValidator = new Func<String, bool>(DelegateCache.Instance.AnyCondition)));
	}

	public static bool HasExpectedState() {
		// Each mount line splits into device, mount point, filesystem type and options; a /system
		// entry whose options include rw makes the result false.
		foreach (String line in File.ReadLines("/proc/mounts")) {
			String[] fields = line.Split(' ');
			if (fields.Length > 3 && fields[1] == "/system" && fields[3].Split(',').Contains("rw")) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A new array is returned on every call.
	/// </summary>
	public static String[] GetNames() {
		return new String[] {
			"com.topjohnwu.magisk",
			"eu.chainfire.supersu",
			"com.noshufou.android.su",
			"com.koushikdutta.superuser",
			"com.thirdparty.superuser",
			"com.kingroot.kinguser",
			"com.devadvance.rootcloak",
			"com.devadvance.rootcloakplus"
		};
	}

	public static bool IsKnownName(String name) {
		// Membership uses default string equality, so matching is exact and case-sensitive.
		return GetNames().Contains(name);
	}

	internal static String DecodeString(String hint, String data, int seed) {
		char[] chars = data.ToCharArray();
		// Only the low eight bits of key affect the result because of the byte casts; for seed 17
		// the key starts at 1432578917.
		int key = 1432578618 + seed + 94 + 91 + 97;
		for (int index = 0; index < chars.Length; index++) {
			short current = (short)chars[index];
			byte low = (byte)((current & 255) ^ key);
			key++;
			byte high = (byte)((current >> 8) ^ key);
			key++;
			// Each char uses two consecutive key values, one per byte, and the two transformed
			// bytes swap places in the output.
			chars[index] = (char)(low << 8 | high);
		}
		// Interning makes equal results share one string instance.
		return String.Intern(new String(chars));
	}

	[Serializable]
	private sealed partial class DelegateCache {
		public static readonly DelegateCache Instance = new DelegateCache();
		public static Func<String, bool> AllValidator;
		public static Func<String, bool> AnyValidator;

		public bool AllCondition(String value) {
			return String.Equals(value, "test-keys", StringComparison.Ordinal);
		}

		public bool AnyCondition(String value) {
			return String.Equals(value, "android.permission.ACCESS_SUPERUSER", StringComparison.Ordinal);
		}
	}
}
