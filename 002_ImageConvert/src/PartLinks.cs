extern alias P007;
extern alias P008;
global using static P007::Module1;
global using static P008::Module1;
global using CRunCode = P007::CRunCode;
global using jpeg_decompress_struct = P008::jpeg_decompress_struct;
global using box = P008::box;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Part004")]
[assembly: InternalsVisibleTo("Tests")]
