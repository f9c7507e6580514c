// Joins 004 to the parts and stand-ins whose bodies it calls.
extern alias P002;
extern alias P007;
extern alias P008;
global using static PclEngine;
global using static P002::Module1;
global using static P007::Module1;
global using static P008::Module1;
global using CRunCode = P007::CRunCode;
global using pdfInfoR = P007::pdfInfoR;
global using pdfPrefsR = P007::pdfPrefsR;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PclPdfNet64")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
