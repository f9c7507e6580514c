extern alias P007;
extern alias P008;
global using static P007::Module1;
global using static P008::Module1;
global using CRunCode = P007::CRunCode;
global using jpeg_decompress_struct = P008::jpeg_decompress_struct;
global using box = P008::box;
global using jpeg_common_struct = P008::jpeg_common_struct;
global using jpeg_component_info = P008::jpeg_component_info;
global using backing_store_struct = P008::backing_store_struct;
global using my_jetready_deconverter = P008::my_jetready_deconverter;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Part004")]
[assembly: InternalsVisibleTo("PCLToolNet")]
[assembly: InternalsVisibleTo("Tests")]
