/*
 * Mirrors a native EMF analysis record for marshalling. It holds the page counters, then the page
 * and print settings, with two fixed 256-element sbyte buffers for the printer and form names.
 */
using System.Runtime.InteropServices;

namespace CalleNix.Domain.Models.ParserModels;

/// <summary>
/// Sequential layout with 4-byte packing must match the native struct, because reordering or
/// resizing any field shifts every later offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
public struct EmfAnalysis
{
    // --- contadores ---
    public uint total_pages;
    public uint color_pages;
    public uint bw_pages;

    // --- configuração ---
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public sbyte[] printer_name;
    public Orientation orientation;
    public PaperKind paper_size;
    public ushort paper_length_mm;
    public ushort paper_width_mm;
    public ushort scale;
    public uint copies;
    public ushort paper_source;
    public uint dpi_x;
    public uint dpi_y;
    public int is_mono_requested;
    public PrintMode duplex;
    public int collate;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
    public sbyte[] form_name;
    public MediaType media_type;
};
