using System.Reflection;

[assembly: AssemblyCompany("Example Devices Inc.")]
[assembly: AssemblyCopyright("Copyright © 2010, 2011 Example Devices Inc.")]
[assembly: AssemblyVersion("6.0.0.0")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyTitle("Amplifiers")]
