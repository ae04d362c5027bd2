/*
 * Writes an assessment bundle's components as tab-separated text, either into one combined file or
 * into one file per component, and checks whether the expected output files already exist. The
 * combined exports write a title row, then a header row, then a value grid, and each pass walks
 * the components in the same order so the columns line up. The per-component exports build each
 * file name from the target path and the component title, then write a header followed by value
 * rows.
 */
using System;
using System.IO;
using System.Linq;

using Gallabex.CapturedData;
using Gallabex.PostureAssessment;


internal static class AssessmentBundleExtensions
{
    /// <summary>
    /// Both name variants must be present, and the second check runs only when the first one
    /// succeeds.
    /// </summary>
    public static bool AllFilesExist( this AssessmentBundle a, string s, bool captures )
    => a.AllFilesExist( s, StringTable.Resolve( 1922818057 ), captures )
        && a.AllFilesExist( s, StringTable.Resolve( 1922818171 ), captures );

    /// <summary>
    /// Builds each expected path by replacing Record.ContentKey inside the template s. With
    /// all_happy set, one file per component is checked; otherwise a single file with no title is
    /// checked. A bundle with no components yields true.
    /// </summary>
    private static bool AllFilesExist( this AssessmentBundle a, string s, string catalyst, bool all_happy )
    {
        if ( all_happy )
        {
            foreach ( var bundle in a.GetComponents() )
                if ( !File.Exists( s.Replace( Record.ContentKey, catalyst + StringTable.Resolve( 1922801367 )
                            + bundle.GetTitle() + StringTable.Resolve( 1922818157 ) ) ) )
                    return false;
        }
        else
            if ( !File.Exists( s.Replace( Record.ContentKey, catalyst + StringTable.Resolve( 1922818157 ) ) ) )
                return false;

        return true;
    } // AllFilesExist( AB to S, string, bool )

    public static bool ExportFrameFilesByCount( this AssessmentBundle a, string s )
    {
        // Print bundle members:
        foreach ( var bundle in a.GetComponents() )
        {
            // Drops the last four characters of s before adding the title, so "out.csv" becomes
            // "out" plus the suffixes. A path shorter than four characters throws, and
            // FileMode.Create overwrites any existing file.
            StreamWriter stream = new StreamWriter( new FileStream( s.Substring( 0, s.Length - 4 )
                        + StringTable.Resolve( 1922801367 ) + bundle.GetTitle() + StringTable.Resolve( 1922818157 ), FileMode.Create ) );

            // Header:
            PostureReport.WriteItems( bundle, stream );
            // Ends the header line. The rows after it continue while any component, not only this
            // one, still has values at that index, so each file gets rows up to the longest
            // component's count.
            stream.WriteLine( string.Empty );

            // Value rows:
            WriteRowsWhile( stream, bundle,
                ( tl, foot, i ) => PostureReport.WriteItemValue( tl, foot, i ),
                i => a.GetComponents().Any( tl => i < PostureReport.MaxValueCount( tl ) ) );

            stream.Flush();
            stream.Close();
        }

        return true;
    } // ExportFrameFilesByCount( AB to S )

    public static bool ExportFrameFilesByLabel( this AssessmentBundle a, string s )
    {
        // Print bundle members:
        foreach ( var bundle in a.GetComponents() )
        {
            // Uses the same file naming as ExportFrameFilesByCount.
            StreamWriter stream = new StreamWriter( new FileStream( s.Substring( 0, s.Length - 4 )
                            + StringTable.Resolve( 1922801367 ) + bundle.GetTitle() + StringTable.Resolve( 1922818157 ), FileMode.Create ) );
            // Here rows continue while any component reports HasValueAt for the next index.
            PostureReport.WriteTrackingPoints( bundle, stream );
            stream.WriteLine( string.Empty );

            // Value rows:
            WriteRowsWhile( stream, bundle,
                ( tl, foot, i ) => PostureReport.WriteSlot( tl, foot, i ),
                i => a.GetComponents().Any( tl => PostureReport.HasValueAt( tl, i ) ) );

            stream.Flush();
            stream.Close();
        }

        return true;
    } // ExportFrameFilesByLabel( AB to S )

    public static bool ExportToFileSafely( this AssessmentBundle a, string s )
    {
        // Any failure, including opening the file, is logged as a trace warning and reported as
        // false rather than thrown.
        try
        {
            // Let's begin:
            StreamWriter stream = new StreamWriter( new FileStream( s, FileMode.Create ) );

            // Headers:
            a.WriteFrameValues( stream, t => PostureReport.CountAllValues( t ) );
            a.WriteHeaderRow( stream, (track, output) => PostureReport.WriteItems( track, output ) );

            // Value rows:
            a.WriteGrid( stream, ( tl, foot, i ) => PostureReport.WriteItemValue( tl, foot, i ) );
            stream.Flush();
            stream.Close();
        }
        catch ( Exception e )
        {
            System.Diagnostics.Trace.TraceWarning( e.ToString() );
            return false;
        }

        return true;
    } // ExportToFileSafely( AB to S )

    /// <summary>
    /// Unlike ExportToFileSafely, this method lets exceptions reach the caller, and it returns true
    /// only after a complete write.
    /// </summary>
    public static bool ExportToFile( this AssessmentBundle a, string s )
    {
        // Let's begin:
        StreamWriter stream = new StreamWriter( new FileStream( s, FileMode.Create ) );

        // Headers!
        a.WriteFrameValues( stream, t => PostureReport.GetTrackingPointCount( t ) * 3 );
        // Each title is padded with three tab columns per tracking point, so four points give
        // twelve tabs.
        a.WriteHeaderRow( stream, (track, output) => PostureReport.WriteTrackingPoints( track, output ) );

        // Value rows:
        a.WriteGrid( stream, ( tl, foot, i ) => PostureReport.WriteSlot( tl, foot, i ) );
        stream.Flush();
        stream.Close();

        return true;
    } // ExportToFile( AB to S )

    /// <summary>
    /// Writes the title row. Each title is followed by count_length tabs, so "Knee" with 3 gives
    /// "Knee\t\t\t", and the next title starts that many columns to the right.
    /// </summary>
    public static void WriteFrameValues( this AssessmentBundle a, TextWriter s, Func<ExerciseReportBase, int> count_length )
    {
        foreach ( var bundle in a.GetComponents() )
            s.WriteLabel( bundle.GetTitle(), count_length( bundle ) );
        s.WriteLine( string.Empty );
    } // WriteFrameValues()


    private static void WriteLabel( this TextWriter a, string s, int count )
    {
        a.Write( s );
        a.Write( new string( '\t', count ) );
    }

    private static void WriteHeaderRow( this AssessmentBundle a, TextWriter s, Action<ExerciseReportBase, TextWriter> build )
    {
        foreach ( var bundle in a.GetComponents() )
            build( bundle, s );
        s.WriteLine( string.Empty );
    } // WriteHeaderRow()

    public static void WriteGrid( this AssessmentBundle a, TextWriter s, Action<ExerciseReportBase, TextWriter, int> build )
    {
        // The row count is the largest MaxValueCount among the components, so counts of 5 and 8
        // give eight rows. Max throws InvalidOperationException when there are no components.
        for ( int max_count = a.GetComponents().Max( t => PostureReport.MaxValueCount( t ) ), i = 0; i < max_count; i++ )
        {
            foreach ( var bundle in a.GetComponents() )
                build( bundle, s, i );
            s.WriteLine( string.Empty );
        }
    } // WriteGrid( AB to TW,AB-TW-i )


    /// <summary>
    /// The test comes after the body, so row 0 is always written before more is asked about index
    /// 1.
    /// </summary>
    public static void WriteRowsWhile( TextWriter a, ExerciseReportBase s, Action<ExerciseReportBase, TextWriter, int> build, Func<int, bool> more )
    {
        var i = 0;
        do
        {
            build( s, a, i );
            a.WriteLine( string.Empty );
            i++;
        }
        while ( more( i ) );
    } // WriteRowsWhile(TW,TL,TW-TL-i,i)-i
}
