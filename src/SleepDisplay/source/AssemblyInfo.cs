using System.Reflection;

[assembly: AssemblyTitle("Sleep Display")]
[assembly: AssemblyProduct("Sleep Display")]
[assembly: AssemblyVersion("1.0.0.0")]
