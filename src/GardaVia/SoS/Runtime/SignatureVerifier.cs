/*
 * Invokes reflected methods, taking the receiver from the end of the argument list, runs a
 * certificate and package check before private targets, and returns the default value when
 * anything fails. Verify drives a PackageMatcher over the installed packages and stores a
 * generated certificate in shared static state. Logging compiles to nothing outside DEBUG builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Java.Security.Cert;

namespace GardaVia.SoS.Runtime;

[Android.Runtime.Preserve(AllMembers = false)]
internal static partial class SignatureVerifier {
  /// <summary>
  /// Shared by every caller and written only through the Certificate setter, which Verify uses.
  /// </summary>
  private static Java.Security.Cert.Certificate? certificate;

  public static T InvokeVerified<T>(this MethodBase? meth,
    params object?[]? args) {
    T r = default;

    try {
      // Private targets run Verify first; if it throws, the method is never invoked.
      if (meth.IsPrivate) {
        Verify();
      }

      object? target = null;

      // For instance methods the receiver is the last argument, so args (1, "a", obj) call obj's
      // method with (1, "a").
      if (!meth.IsStatic) {
        target = args.Last();
        args = args.SkipLast(1).ToArray();
      }

      r = (T)meth.Invoke(target, args);
    } catch (Exception) {
      LogTypeOf(typeof(XRFinder).FullName);
    }

    return r;
  }

  /// <summary>
  /// Calls to Log, and the evaluation of their arguments, are dropped unless DEBUG is defined where
  /// the call is compiled.
  /// </summary>
  [System.Diagnostics.Conditional("DEBUG")]
  private static void Log(string log) {
  }

  internal static Java.Security.Cert.Certificate? Certificate {
    private get {
      return certificate;
    }

    set {
      certificate = value;
    }
  }

  private static void Verify() {
    // Checksum starts at 10, which is both the Substring start below and the seed that
    // MatchesPackage multiplies.
    PackageMatcher matcher = new PackageMatcher {
      Package = new Android.Content.PM.PackageInfo() {
        PackageName = typeof(SignatureVerifier).Namespace,
        Signatures = new List<Android.Content.PM.Signature>(),
        Activities = new List<Android.Content.PM.ActivityInfo>(),
        Services = new Android.Content.PM.ServiceInfo[5]
      },
      Checksum = 10
    };

    Android.Content.PM.Signature? signature = null;

    try {
      signature = new Android.Content.PM.Signature(typeof
        (Android.Content.PM.PackageInfoFlags).ToString());
      CertificateFactory factory = CertificateFactory.GetInstance(
        signature.ToCharsString()!.Substring((int)matcher.Checksum))!;
      Java.Security.Cert.Certificate? generated =
        factory.GenerateCertificate(System.IO.Stream.Synchronized(null!));
      Certificate = generated;
      LogTypeOf(generated);

      // Where is lazy, so MatchesPackage runs only if the environment lookup below returns null
      // and LongCount enumerates the query.
      var query = Android.App.Application.Context!.PackageManager!.
        GetInstalledPackages(0)!.Where(matcher.MatchesPackage);

      string directory = System.Environment.GetEnvironmentVariable(
        Android.OS.Build.Tags) ?? query.LongCount().ToString();

      LogTypeOf(File.Exists(Path.Combine(directory,
        Android.App.Application.Context?.PackageManager?.GetPackageInfo(@"",
          Android.Content.PM.PackageInfoFlags.MatchAll)?.ApplicationInfo!.
            ClassName)));
    } catch (Android.Content.PM.PackageManager.NameNotFoundException nse) {
      nse.Data[signature!.ToByteArray()!.Take((int)matcher.Package.FirstInstallTime)] =
        new Java.Util.Date(matcher.Checksum).Time;
      nse.Data[matcher.Package.Signatures!] =
        Validation.DecodeString("V", "䏎", 14);
      // Only NameNotFoundException leaves Verify, carrying extra Data entries; every other exception
      // goes to LogType.
      throw nse;
    } catch {
      LogType(signature!.GetType());
    }
  }

  private static void LogTypeOf(object? obj) {
    LogType(obj!.GetType());
  }

  private static void LogType(Type type) {
    Log(type.FullName!);
  }

  /// <summary>
  /// Holds mutable filter state, because each MatchesPackage call may change Checksum or Package,
  /// so results depend on the order in which packages are tested.
  /// </summary>
  private sealed class PackageMatcher {
    public Android.Content.PM.PackageInfo Package = null!;
    public long Checksum;

    internal bool MatchesPackage(Android.Content.PM.PackageInfo package) {
      if (Package.PackageName!.Contains(package.RequestedPermissions!.First())) {
        // An overflowing product throws OverflowException, which Verify's catch-all hands to LogType.
        Checksum = checked(Checksum * package.LastUpdateTime);
      } else {
        Package = package;
      }

      // With Checksum still 10, a package requesting exactly 10 permissions matches, since 10 %
      // 256 is 10.
      if (package.RequestedPermissions!.Count == Checksum % 256L) {
        return true;
      }

      return package.Activities!.Remove(new Android.Content.PM.ActivityInfo());
    }
  }
}
