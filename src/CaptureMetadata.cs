using System;
using System.Collections.Generic;

/// <summary>
/// Represents the information of an assessment capture.
/// </summary>
internal sealed class CaptureMetadata 
{
    private DateTimeOffset capturedAt;
    private string capturedBy;
    private string language;
    private ClientProfile person;
    private DeviceInfo sensor;
    private SceneSettings geometry;
    private readonly Dictionary<string, ExerciseResult2> movements = new Dictionary<string, ExerciseResult2>();

    public DateTimeOffset CapturedAt
    {
        get
        {
            return capturedAt;
        }

        set
        {
            capturedAt = value;
        }
    }

    public DateTime CapturedAtUtc
    {
        get
        {
            // Converts through the stored offset: 10:00 at +02:00 gives 08:00 here, while
            // CapturedAtOriginal keeps 10:00 with no offset attached.
            return CapturedAt.UtcDateTime;        
        }
    }

    public DateTime CapturedAtOriginal
    {
        get
        {
            return CapturedAt.DateTime;
        }
    }

    public string CapturedBy
    {
        get
        {
            return capturedBy;
        }

        set
        {
            capturedBy = value;
        }
    }

    public string Language
    {
        get
        {
            return language;
        }

        set
        {
            language = value;
        }
    }

    public ClientProfile Person
    {
        get
        {
            return person;
        }

        set
        {
            person = value;
        }
    }

    public DeviceInfo Sensor
    {
        get
        {
            return sensor;
        }

        set
        {
            sensor = value;
        }
    }

    public SceneSettings Geometry
    {
        get
        {
            return geometry;
        }

        set
        {
            geometry = value;
        }
    }

    public Dictionary<string, ExerciseResult2> Movements
    {
        get
        {
            // Only the reference is fixed; callers add and remove entries directly, and keys are
            // unique per dictionary rules.
            return movements;
        }
    }
}
