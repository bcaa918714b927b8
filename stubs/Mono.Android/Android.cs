// A plain stand-in of the Android host API (Mono.Android), so that the library builds and runs
// off a device. A device and its system are not rebuilt: only the types and members that src/
// calls, holding what their host puts on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Android.Runtime {
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute {
        public Boolean AllMembers;
    }
}

namespace Android.App {
    public class Application {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Content {
    public class Context {
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
    }
}

namespace Android.Content.PM {
    public enum PackageInfoFlags {
        MatchAll = 0x20000
    }

    public class PackageManager {
        /// <summary>The packages that the host installed on this device.</summary>
        public readonly List<PackageInfo> Installed = new List<PackageInfo>();

        /// <summary>
        /// The flags are ignored in this stub and every installed package comes back, while Android
        /// filters the list and fills fields by the flags.
        /// </summary>
        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags) {
            return new List<PackageInfo>(Installed);
        }

        public PackageInfo GetPackageInfo(String packageName, PackageInfoFlags flags) {
            return Installed.FirstOrDefault(package => package.PackageName == packageName)
                ?? throw new NameNotFoundException(packageName);
        }

        public class NameNotFoundException : Exception {
            public NameNotFoundException(String name) : base(name) {
            }
        }
    }

    public class PackageInfo {
        public String PackageName { get; set; }
        public IList<Signature> Signatures { get; set; }
        public IList<ActivityInfo> Activities { get; set; }
        public IList<ServiceInfo> Services { get; set; }
        public IList<String> RequestedPermissions { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
        public long FirstInstallTime { get; set; }
        public long LastUpdateTime { get; set; }
    }

    public class ApplicationInfo {
        public String ClassName { get; set; }
    }

    public class ActivityInfo {
    }

    public class ServiceInfo {
    }

    public class Signature {
        private readonly String text;

        public Signature(String text) {
            this.text = text;
        }

        /// <summary>
        /// Android's ToCharsString gives the hex of the signature bytes, but this stub gives the
        /// text back unchanged and ToByteArray gives that text's UTF-8 bytes.
        /// </summary>
        public String ToCharsString() {
            return text;
        }

        public byte[] ToByteArray() {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}

namespace Android.OS {
    public static class Build {
        /// <summary>
        /// On Android the tags come from the system build and can't be set; this stub lets them be
        /// set and starts them at release-keys.
        /// </summary>
        public static String Tags { get; set; } = "release-keys";
    }
}

namespace Java.Security.Cert {
    public class Certificate {
        private readonly X509Certificate2 certificate;

        internal Certificate(X509Certificate2 certificate) {
            this.certificate = certificate;
        }
    }

    public class CertificateFactory {
        public static CertificateFactory GetInstance(String type) {
            if (!String.Equals(type, "X.509", StringComparison.OrdinalIgnoreCase)) {
                throw new NotSupportedException(type + " not found");
            }
            return new CertificateFactory();
        }

        public Certificate GenerateCertificate(Stream inStream) {
            using (MemoryStream buffer = new MemoryStream()) {
                inStream.CopyTo(buffer);
                return new Certificate(X509CertificateLoader.LoadCertificate(buffer.ToArray()));
            }
        }
    }
}

namespace Java.Util {
    public class Date {
        public Date(long time) {
            Time = time;
        }

        public long Time { get; }
    }
}
