/*
 * Writes the assessment results of a record and its bundle into a folder tree. Export stores the
 * target folder and then writes, in a fixed order, the result bundle at the root, a reprojection
 * table, and per-exercise skeleton, tracking point, measure and body depth files in subfolders
 * named after the folder kind and the exercise id. The export flag is passed to each builder's
 * indentation setting. Culture applies to the tracking point and measure output, and the legacy
 * layout setting changes the body depth output.
 */
using System.IO;
using Gallabex.BaseDataTypes;
using Gallabex.CapturedData;
using Gallabex.PostureAssessment;

internal sealed class ResultExporter
{
    private readonly Record record;
    private readonly AssessmentBundle bundle;
    /// <summary>
    /// Passed only to the bundle builder; null is allowed.
    /// </summary>
    private readonly Language? language;

    private string outputFolder;
    private bool exportEnabled = true;
    private bool legacyLayout;

    /// <summary>
    /// Defaults to English and is handed only to the tracking point and measure builders.
    /// </summary>
    private System.Globalization.CultureInfo culture = CultureExtensions.ToCultureInfo( Language.English );

    public ResultExporter( Record record, AssessmentBundle bundle, Language? language = null )
    {
        this.record = record;
        this.bundle = bundle;
        this.language = language;
    }
        
    /// <summary>
    /// Each name is reused across several folders: the bundle name at the root and in three
    /// per-exercise folders, the binary name for the reprojection table and the body depths.
    /// </summary>
    public static readonly string BundleFileName = "PaResult_RejaBV1KMW99yP1KtrQbfg";
    public static readonly string BinaryFileName = "PaReprojection_RejaBV1KMW99yP1KtrQbfg";

    public System.Globalization.CultureInfo Culture
    {
        get { return culture; }
        set { culture = value; }
    }

    public bool IsExportEnabled()
    {
        return exportEnabled;
    }

    public void SetExportEnabled( bool value )
    {
        exportEnabled = value;
    }

    public bool IsLegacyLayout()
    {
        return legacyLayout;
    }

    public void SetLegacyLayout( bool value )
    {
        legacyLayout = value;
    }

    public void Export( string folder )
    {
        // Must be set first: every helper below builds its paths from this folder, which stays
        // null until the first call.
        outputFolder = folder;

        ExportBundle();
        ExportReprojectionTable();
        ExportSkeletons();
        ExportTrackingPoints();
        ExportMeasures();
        ExportBodyDepths();
    }

    private string EnsureOutputFolder()
    {
        var folder = outputFolder;
        Directory.CreateDirectory( folder );
        return folder;
    }

    private enum ExportFolder
    {
        ReprojectionTableBin,
        KinectSkeletons,
        TrackingPoints,
        Measures,
        BodyDepthsBin,
        BodyDepthsCompactBin
    }

    private string GetExportFolder( ExportFolder folder )
    {
        // The enum member name, passed through ToSnakeCase, becomes the subfolder name, so
        // renaming a member renames its folder on disk.
        string folderName = JsonExportBase.ToSnakeCase( folder.ToString() );
        string path = Path.Combine( outputFolder, folderName );
        // CreateDirectory creates any missing parents and does nothing for an existing folder, so
        // calling this again for each exercise is fine.
        Directory.CreateDirectory( path );
        return path;
    }

    private string GetExportFolder( ExportFolder folder, ExerciseId exerciseId )
    {
        string parent = GetExportFolder( folder );
        string path = Path.Combine( parent, CaptureExportBuilder.FormatExerciseId( exerciseId, ExportFormat.SnakeCase ) );
        Directory.CreateDirectory( path );
        return path;
    }

    private void ExportBundle()
    {
        CaptureExportBuilder builder = new CaptureExportBuilder( record, bundle, language );
        builder.SetIndented( IsExportEnabled() );
        builder.SetNamingStyle( ExportFormat.SnakeCase );
        builder.Export( Path.Combine( EnsureOutputFolder(), BundleFileName ) );
    }

    private void ExportReprojectionTable()
    {
        ExerciseExporter exporter = new ExerciseExporter( record );
        exporter.ExportPoints( Path.Combine( GetExportFolder( ExportFolder.ReprojectionTableBin ), BinaryFileName ) );
    }

    private void ExportSkeletons()
    {
        SequenceExporter exporter = new SequenceExporter ( record );
        exporter.SetIndented( IsExportEnabled() );

        foreach( ExerciseRecord exercise in record.Exercises )
        {
            exporter.Export( exercise, Path.Combine( GetExportFolder( ExportFolder.KinectSkeletons, exercise.GetExerciseId() ), BundleFileName ) );
        }
    }

    private void ExportTrackingPoints()
    {
        PostureSequenceBuilder builder = new PostureSequenceBuilder( record, bundle );
        builder.SetIndented( IsExportEnabled() );
        builder.Culture = Culture;
        builder.SetPositionSource( CaptureMode.Sensor );

        foreach( ExerciseRecord exercise in record.Exercises )
        {
            builder.WriteReport( exercise.GetExerciseId(), Path.Combine( GetExportFolder( ExportFolder.TrackingPoints, exercise.GetExerciseId() ), BundleFileName ) );
        }
    }

    private void ExportMeasures()
    {
        AssessmentReportBuilder builder = new AssessmentReportBuilder( record, bundle );
        builder.SetIndented( IsExportEnabled() );
        builder.Culture = Culture;

        foreach( ExerciseRecord exercise in record.Exercises )
        {
            builder.WriteExerciseNote( exercise.GetExerciseId(), Path.Combine( GetExportFolder( ExportFolder.Measures, exercise.GetExerciseId() ), BundleFileName ) );
        }
    }

    private void ExportBodyDepths()
    {
        ExerciseExporter exporter = new ExerciseExporter( record );

        // The legacy layout changes both the target folder and the flag passed to each exercise
        // export.
        ExportFolder folder = IsLegacyLayout() ? ExportFolder.BodyDepthsCompactBin : ExportFolder.BodyDepthsBin;
        foreach( ExerciseRecord exercise in record.Exercises )
            exporter.ExportExercise( exercise.GetExerciseId(), Path.Combine( GetExportFolder( folder, exercise.GetExerciseId() ), BinaryFileName ), IsLegacyLayout() );
    }
}
