/*
 * Stand-in for the Windows Runtime's Windows.ApplicationModel: the package of the running program.
 * Its family name and version are the entry assembly's, and it is installed in the folder that the
 * program runs from.
 */
using System;
using System.Reflection;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        private static readonly Package current = new Package();

        public static Package Current { get { return current; } }

        public PackageId Id { get; } = new PackageId(Assembly.GetEntryAssembly().GetName());

        public StorageFolder InstalledLocation { get; } = new StorageFolder(AppContext.BaseDirectory);
    }

    public sealed class PackageId
    {
        internal PackageId(AssemblyName name)
        {
            FamilyName = name.Name;
            Version version = name.Version;
            Version = new PackageVersion
            {
                Major = (ushort)version.Major,
                Minor = (ushort)version.Minor,
                Build = (ushort)version.Build,
                Revision = (ushort)version.Revision
            };
        }

        public string FamilyName { get; }

        public PackageVersion Version { get; }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}
