/*
 * Loads a recorded capture from a file, runs its processing to the end inside the constructor and
 * keeps the resulting assessment bundle. The other methods validate that bundle or export it to
 * files whose names are derived from the input path.
 */
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;

using System.IO;
using System.Threading;

sealed class PostureReportLoader
  {
  private readonly string myFileName;
  private readonly bool myCheckIsBody;
  private readonly AssessmentBundle myAssessmentBundle;

  public PostureReportLoader ( string s, bool b )
    {
    myFileName = s;
    myCheckIsBody = b;
    Record lRecordData = openFileAndCreateRecord ( s );
    var lProcessor = new CaptureProcessor ( lRecordData );
    // Processing runs synchronously with a default token, which can never be cancelled, so
    // construction blocks until the run ends.
    lProcessor.Run ( default ( CancellationToken ) );

    myAssessmentBundle = new AssessmentBundle ( lRecordData, lProcessor.GetContext (),
      lProcessor.GetResults () );
    }

  private static Record openFileAndCreateRecord ( string a )
    {
    Record r;
    // Disposing the reader closes the file stream once the record has been read.
    using ( var br = new BinaryReader ( File.OpenRead ( a ) ) )
      r = RecordSerializer.ReadRecord ( br, null );

    return r;
    }

  public bool ValidatePosture ()
    {
    return AssessmentBundleExtensions.AllFilesExist
      ( myAssessmentBundle, myFileName, myCheckIsBody );
    }

  public bool HasFindings ()
    {
    // The single | evaluates both checks even when the first returns true, so both exports always
    // run.
    return CheckPrimary () | CheckSecondary ();
    }

  public bool CheckPrimary ()
    {
    // Every occurrence of Record.ContentKey in the path is replaced by the suffix, and
    // myCheckIsBody chooses which export runs.
    string a = myFileName.Replace ( Record.ContentKey, ".feetchecklced" );
    if ( !myCheckIsBody )
      return AssessmentBundleExtensions.ExportToFileSafely ( myAssessmentBundle, a );
    return AssessmentBundleExtensions.ExportFrameFilesByCount ( myAssessmentBundle, a );
    }

  public bool CheckSecondary ()
    {
    string a = myFileName.Replace ( Record.ContentKey, ".feetcheckrced" );
    if ( !myCheckIsBody )
      return AssessmentBundleExtensions.ExportToFile ( myAssessmentBundle, a );
    return AssessmentBundleExtensions.ExportFrameFilesByLabel ( myAssessmentBundle, a );
    }
  }
