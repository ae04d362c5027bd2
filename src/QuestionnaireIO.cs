/*
 * Saves general questionnaire answers as key-value pairs and loads them back, using each property
 * name as its key so both directions agree. Numbers and booleans are written with the invariant
 * culture to match the invariant parsing on read, and each read value is parsed, and for age and
 * weight also validated, before it replaces the current one.
 */
using Gallabex.Questionnaire;
using System.IO;
using System.Collections.Generic;

static class QuestionnaireIO
  {
  public static void WriteGeneralData ( this GeneralQuestionnaireData a, TextWriter w )
    {
    // Pairs are written in this fixed order, but reading matches on keys, so order does not matter
    // when loading.
    var lLinesOfPairs = new List<KeyValuePair<string, string>> ();
    lLinesOfPairs.Add ( new KeyValuePair<string, string> ( nameof ( a.Gender ), a.Gender.ToString () ) );
    lLinesOfPairs.Add ( new KeyValuePair<string, string> ( nameof ( a.Age ), a.Age.ToString ( System.Globalization.CultureInfo.InvariantCulture ) ) );
    lLinesOfPairs.Add ( new KeyValuePair<string, string> ( nameof ( a.Weight ), a.Weight.ToString ( System.Globalization.CultureInfo.InvariantCulture ) ) );
    lLinesOfPairs.Add ( new KeyValuePair<string, string> ( nameof ( a.DominantSide ), a.DominantSide.ToString () ) );
    lLinesOfPairs.Add ( new KeyValuePair<string, string> ( nameof ( a.IHaveHadAFall ), a.IHaveHadAFall.ToString ( System.Globalization.CultureInfo.InvariantCulture ) ) );
    lLinesOfPairs.Add ( new KeyValuePair<string, string> ( nameof ( a.DiscomfortAreas ), a.DiscomfortAreas.ToString ()
        ) );

    KeyValueFile.WriteKeyValues ( w, lLinesOfPairs );
    }

  /// <summary>
  /// Unknown keys are ignored. A value that fails to parse or validate leaves the field unchanged.
  /// If a key repeats, only its last value is read.
  /// </summary>
  public static void ReadGeneralData ( this GeneralQuestionnaireData a,
      TextReader s )
    {
    foreach ( var v in KeyValueFile.ReadKeyValues ( s ) )
      {
      switch ( v.Key )
        {
        case nameof ( a.Gender ):
          {
          // Enum parsing ignores case, so "female" matches, and it also accepts numeric strings.
          if ( System.Enum.TryParse ( v.Value, true, out Gallabex.BaseDataTypes.Gender x ) )
            a.Gender = x;

          break;
          }

        case nameof ( a.Age ):
          {
          // NumberStyles.Integer allows surrounding whitespace and a leading sign but no decimal
          // point, so "42.0" is rejected.
          bool bParsed = int.TryParse ( v.Value, System.Globalization.NumberStyles.Integer,
           System.Globalization.CultureInfo.InvariantCulture, out int x );
          if ( bParsed && GeneralQuestionnaire.IsAgeValid ( x ) )
            a.Age = x;

          break;
          }

        case nameof ( a.Weight ):
          {
          // The invariant culture uses a point as decimal separator: "72.5" parses, while "72,5"
          // fails and the weight stays unchanged.
          bool bParsed = float.TryParse ( v.Value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out float x );
          if ( bParsed && GeneralQuestionnaire.IsWeightValid ( x ) )
            a.Weight = x;

          break;
          }

        case nameof ( a.DominantSide ):
          {
          if ( System.Enum.TryParse ( v.Value, true, out Gallabex.BaseDataTypes.DominantSide x ) )
            a.DominantSide = x;

          break;
          }

        case nameof ( a.IHaveHadAFall ):
          {
          if ( bool.TryParse ( v.Value, out bool x ) )
            a.IHaveHadAFall = x;

          break;
          }

        case nameof ( a.DiscomfortAreas ):
          {
          // Unlike the other fields, a value that fails to parse, or parses to null, clears the
          // existing collection instead of leaving it as it was.
          if ( DiscomfortAreaCollection.TryParse ( v.Value, out var x ) && x != null )
            x.CopyInto ( a.DiscomfortAreas );
          else
            a.DiscomfortAreas.Clear ();

          break;
          }
        }
      }
    }

  }
