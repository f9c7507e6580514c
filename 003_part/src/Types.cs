// The part's own types: used by raw offsets only, so each has the size those offsets need (x86 layout).
using System.Runtime.InteropServices;

// +0 buffer, +4 capacity, +8 bytes used.
[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct storeBuffR { }

// +0 find handle, +8 _finddata64i32_t, +304 pointer to its name.
[StructLayout(LayoutKind.Sequential, Size = 312)]
internal struct filefindRec { }

// +4 the printer DC.
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct pjob_rec { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct pmodeR { }

internal enum ePageSel { }

// +0 kind, +4 count limit, +8 and +12 day-index dates.
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct paramR { }

// The run-code context; the highest field used is +1012.
[StructLayout(LayoutKind.Sequential, Size = 1016)]
internal struct rcodeCtxR { }

// +0 template memory, +4 locked pointer, +8 capacity, +12 used, +16 header size.
[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct privR { }

// +0, +4 SIDs; +8, +12 local blocks.
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct sa_accR { }
