using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Part004")]
[assembly: InternalsVisibleTo("Tests")]
