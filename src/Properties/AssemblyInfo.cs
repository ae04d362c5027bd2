using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Gallabex.Tests")]
