using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Part004")]
[assembly: InternalsVisibleTo("ImageConvert")]
[assembly: InternalsVisibleTo("PCLToolNet")]
[assembly: InternalsVisibleTo("Tests")]
