using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General information about the TopApps assembly.
[assembly: AssemblyTitle("TopApps")]

// The ID of the type library if this project is exposed to COM; the phone manifest uses the same
// value as the ProductID.
[assembly: Guid("baa7be6c-d34a-45f0-8b36-906489b0bb1c")]

// The version read at start-up and compared with the "tags" value of the app's own entry in the
// catalogue feed.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]

[assembly: InternalsVisibleTo("TopApps.Tests")]
