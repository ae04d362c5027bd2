/*
 * Turns a command-line argument array into an options object. Parse logs every argument, masking
 * the password value, then walks the arguments a second time. In that second pass, a flag that
 * takes a value stores a handler that consumes the very next argument. The values are set only
 * through the private setters during Parse, and callers read them through the public getters.
 */
using System;
using BaseDataTypes = Gallabex.BaseDataTypes;



internal sealed class CommandLineOptions
{

  private string _ScanPassword;
  private BaseDataTypes.ScanIdentity _ScanIdentity;

  private bool _ScanPasswordValid;


  private string _CheckToken;
  private string _FullScanId;

  private static readonly Logger _Log = new Logger("Gallabex");

  // The flag whose value is the scan password; the argument logging masks that value.
  private const string _ScanPasswordFlag = "-UserSetScanPassword";



  /// <summary>
  /// Null or empty input yields an instance with every field at its default, unrecognized arguments
  /// are skipped, and a repeated option keeps the last value.
  /// </summary>
  public static CommandLineOptions Parse(string[] Items)
  {
    var Result = new CommandLineOptions();

    if ((Items != null) && (Items.Length != 0))
    {
      _Log.Info("Number of arguments: ");

      // The value that follows the password flag is logged masked.
      string Previous = null;
      // Example: for "-UserSetScanPassword secret" the flag itself is logged as is, and "secret"
      // is logged as "********".
      foreach (var Arg in Items)
      {
        _Log.Info(string.Compare(Previous, _ScanPasswordFlag, StringComparison.InvariantCultureIgnoreCase) == 0 ? "********" : Arg);
        Previous = Arg;
      }


      Action<string> Handler = null;

      foreach (var Arg in Items)
      {
        // A pending handler takes the next argument whatever it is, even another flag, so
        // "-ScanIdentity -ScanId:x" passes "-ScanId:x" to DecodeScanIdentity.
        if (Handler != null)
        {
          Handler(Arg);
          Handler = null;
        }
        else if (string.Compare(Arg, _ScanPasswordFlag, StringComparison.InvariantCultureIgnoreCase) == 0)
        {
          // The flag alone marks the password as set and stores a default. If the flag is the last
          // argument or its value is blank, ApplyScanPassword leaves that default in place.
          Result.SetScanPasswordValid(true);
          Result.SetScanPassword(StringTable.Resolve(1922803682));
          Handler = Result.ApplyScanPassword;
        }
        else if (string.Compare(Arg, "-ScanIdentity", StringComparison.InvariantCultureIgnoreCase) == 0)
        {
          Handler = Result.DecodeScanIdentity;
        }
        else
        {
          // The check-token test runs first, so an argument it accepts is never treated as a scan
          // id.
          if (AppServices.IsScanCheckToken(Arg))
          {
            Result.SetCheckToken(Arg);
          }
          else if ((Arg != null) && Arg.StartsWith("-ScanId:", StringComparison.InvariantCultureIgnoreCase))
          {
            // "-ScanId:" is 8 characters, so "-ScanId: 42 " stores "42".
            Result.SetFullScanId(Arg.Substring(8).Trim());
          }
        }
      }
    }

    return Result;
  }


  private void ApplyScanPassword(string Password)
  {
    if (!string.IsNullOrWhiteSpace(Password))
    {
      SetScanPassword(Password);
    }
  }

  private void DecodeScanIdentity(string Blob)
  {
    BaseDataTypes.ScanIdentity ScanIdentity;

    if (BaseDataTypes.ScanIdentity.TryParse(Blob, out ScanIdentity))
    {
      _Log.Info("New scan identity decoded: " + ScanIdentity?.ToString());
      SetScanIdentity(ScanIdentity);
    }
    else
    {
      _Log.Warning("Unable to decode scan identity: " + Blob);
    }
  }


  public string GetName()
  {
    return _ScanPassword;
  }

  private void SetScanPassword(string newValue)
  {
    _ScanPassword = newValue;
  }



  public BaseDataTypes.ScanIdentity GetIdentity()
  {
    return _ScanIdentity;
  }

  private void SetScanIdentity(BaseDataTypes.ScanIdentity newValue)
  {
    _ScanIdentity = newValue;
  }



  public bool GetFlag()
  {
    return _ScanPasswordValid;
  }

  private void SetScanPasswordValid(bool newValue)
  {
    _ScanPasswordValid = newValue;
  }



  public string GetSource()
  {
    return _CheckToken;
  }

  private void SetCheckToken(string newValue)
  {
    _CheckToken = newValue;
  }



  public string GetOutput()
  {
    return _FullScanId;
  }

  private void SetFullScanId(string newValue)
  {
    _FullScanId = newValue;
  }
}
