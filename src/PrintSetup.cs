/*
 * Picks a print ticket whose page size matches a requested width and height in millimetres. The
 * user ticket is used if its oriented page is within 2 mm of the request on both sides, then the
 * default ticket under the same test. Otherwise every supported media size is tried in every
 * supported orientation, and the closest pair is set on a copy of a ticket. Sizes arrive in units
 * of 1/96 inch and are converted to millimetres before comparing.
 */
using System.Printing;

public static class PrintSetup
{
    public static PrintQueue GetDefaultQueue()
    {
        LocalPrintServer printServer = new LocalPrintServer();
        PrintQueue printQueue = printServer.DefaultPrintQueue;

        return printQueue;
    }

    public static PrintTicket GetBestTicket(PrintQueue printer, double width, double height) //width,height in mm
    {
        PrintTicket result;

        // A score below 2 means both sides are off by less than 2 mm. These two branches return
        // the queue's ticket property itself; only the search branch below clones.
        if (printer.UserPrintTicket != null && GetFormatAccurateness(printer, printer.UserPrintTicket, width, height) < 2)
        {
            result = printer.UserPrintTicket;
        }
        else if (printer.DefaultPrintTicket != null && GetFormatAccurateness(printer, printer.DefaultPrintTicket, width, height) < 2)
        {
            result = printer.DefaultPrintTicket;
        }
        else
        {
            PrintTicket ticket = (printer.UserPrintTicket ?? printer.DefaultPrintTicket ?? new PrintTicket()).Clone();
            double minDiff = double.MaxValue;
            PrintCapabilities caps = printer.GetPrintCapabilities();

            foreach (PageMediaSize m in caps.PageMediaSizeCapability)
            {
                foreach (PageOrientation o in caps.PageOrientationCapability)
                {
                    double diff = GetFormatAccurateness(m, o, width, height);

                    // Strict less-than keeps the first pair found among equal scores. If no size
                    // reports both dimensions, the clone is returned with its media size and
                    // orientation unchanged.
                    if (diff < minDiff)
                    {
                        ticket.PageMediaSize = m;
                        ticket.PageOrientation = o;

                        minDiff = diff;
                    }
                }
            }

            result = ticket;
        }

        return result;
    }

    static double GetFormatAccurateness(PrintQueue printer, PrintTicket ticket, double width, double height)
    {
        PrintCapabilities caps = printer.GetPrintCapabilities(ticket);

        if (caps == null || !caps.OrientedPageMediaHeight.HasValue || !caps.OrientedPageMediaWidth.HasValue)
        {
            return double.MaxValue;
        }

        // The score is the larger of the width and height errors, so a page 1 mm off in width and
        // 3 mm off in height scores 3.
        return System.Math.Max(System.Math.Abs(DipToMm(caps.OrientedPageMediaWidth.Value) - width), System.Math.Abs(DipToMm(caps.OrientedPageMediaHeight.Value) - height));
    }

    static bool IsLandscapeOrReverseLandscape(this PageOrientation? o)
    {
        return o == PageOrientation.Landscape || o == PageOrientation.ReverseLandscape;
    }

    static double GetFormatAccurateness(PageMediaSize size, PageOrientation? orientation, double width, double height)
    {
        if (!size.Width.HasValue || !size.Height.HasValue)
        {
            return double.MaxValue;
        }

        // A null orientation counts as portrait. In landscape, the media width is compared with
        // the requested height and the media height with the requested width.
        if (!orientation.IsLandscapeOrReverseLandscape())
        {
            return System.Math.Max(System.Math.Abs(DipToMm(size.Width.Value) - width), System.Math.Abs(DipToMm(size.Height.Value) - height));
        }

        return System.Math.Max(System.Math.Abs(DipToMm(size.Width.Value) - height), System.Math.Abs(DipToMm(size.Height.Value) - width));
    }

    static double DipToMm(double dip)
    {
        // 96 units per inch and 25.4 mm per inch, so 793.7 units gives about 210 mm.
        return dip * 25.4 / 96d;
    }

    static double MmToDip(double mm)
    {
        return mm * 96d / 25.4;
    }
}
