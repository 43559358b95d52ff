// The tests reach FileAssembler and the other internal parts directly (the <InternalsVisibleTo> item is not
// generated while GenerateAssemblyInfo is off).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ralvaTra.Signum.Server.Tests")]
