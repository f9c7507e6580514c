extern alias P007;
global using static P007::Module1;
global using CRunCode = P007::CRunCode;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Part004")]
[assembly: InternalsVisibleTo("Tests")]
