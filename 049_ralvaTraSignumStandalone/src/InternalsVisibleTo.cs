// The tests call StandaloneReader.ConvertFile (internal) directly (the <InternalsVisibleTo> item is not
// generated here, GenerateAssemblyInfo being off).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ralvaTra.Signum.Standalone.Tests")]
