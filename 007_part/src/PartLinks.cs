using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ImageConvert")]
[assembly: InternalsVisibleTo("Part003")]
[assembly: InternalsVisibleTo("Part004")]
[assembly: InternalsVisibleTo("Part005")]
[assembly: InternalsVisibleTo("PCLToolNet")]
[assembly: InternalsVisibleTo("PclEngine")]
[assembly: InternalsVisibleTo("Tests")]
