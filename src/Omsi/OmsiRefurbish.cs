/*
 * Runs a refurbish of an attached phone as a chain of asynchronous steps. Start reads phone and
 * update information; its callback picks the firmware entry whose version matches the requested
 * string and hands it to BeginRefurbish, which builds the log record and starts the phone update.
 * Update progress is forwarded to OnProgress, and each path ends in exactly one OnCompleted,
 * carrying a null exception on success. A result log is written only when the update step itself
 * finishes, so earlier failures report completion without a log file.
 */
using System;
using System.Linq;
using Nokia.CareSuite.MultiTools.Primitives;
using Nokia.Omsi.Module.v20;
using Nokia.Omsi.Data;
using Nokia.CareSuite.PlugIns.RefurbishLoggerWrapper;

namespace Nokia.CareSuite.MultiTools.Omsi
{
  internal sealed class OmsiRefurbish : IRefurbish
  {
    private readonly OmsiModule module;
    private readonly Connection oclConnection;
    private readonly Nokia.CareSuite.Connectivity.OmsiConnectionInternal omsiConnection;
    /// <summary>
    /// Lives only while the update runs; created in BeginRefurbish and cleared in
    /// HandleRefurbishCompleted.
    /// </summary>
    private UpdatePhone phoneUpdater;
    /// <summary>
    /// Lives only during the information read; the completion callback clears it whether EndRead
    /// succeeds or throws.
    /// </summary>
    private PhoneInfo phoneInfoReader;
    /// <summary>
    /// Set by the information read and consumed later by BeginRefurbish for the phone identity and
    /// the log record.
    /// </summary>
    private PhoneInformation phoneInformation;
    private UpdateInformation updateInformation;
    /// <summary>
    /// Built before the update starts with RefurbishSucceed false; the completion handler fills in
    /// the outcome before it is logged.
    /// </summary>
    private RefurbishLogInformation refurbishLogInformation;
    private readonly IOmsiRefurbishPreferences omsiRefurbishPreferences;
    private readonly IRefurbishLoggerWrapper refurbishLoggerWrapper;

    private EventHandler<FlashingProgressEventArgs> progressDelegate;
    private EventHandler<FlashingCompletedEventArgs> completedDelegate;
    /// <summary>
    /// Starts as an empty handler, so raising it never needs a null check, unlike the progress and
    /// completion delegates.
    /// </summary>
    private EventHandler<UserInteractionEventArgs> userInteractionDelegate = (sender, e) => { };
    private EventHandler<AdvancedUserInteractionEventArgs> advancedUserInteractionDelegate = (sender, e) => { };

    

    internal OmsiRefurbish(Nokia.CareSuite.Connectivity.OmsiConnectionInternal omsiConnectionInternal, OmsiModule module, Connection oclConnection, IOmsiRefurbishPreferences omsiRefurbishPreferences)
    {
        this.omsiConnection = omsiConnectionInternal;
        this.module = module;
        this.oclConnection = oclConnection;
        this.omsiRefurbishPreferences = omsiRefurbishPreferences;
        refurbishLoggerWrapper = new RefurbishLoggerWrapper();
    }

    public event EventHandler<FlashingProgressEventArgs> OnProgress
    {
        add { progressDelegate += value; }
        remove { progressDelegate -= value; }
    }

    public event EventHandler<FlashingCompletedEventArgs> OnCompleted
    {
        add { completedDelegate += value; }
        remove { completedDelegate -= value; }
    }

    public event EventHandler<UserInteractionEventArgs> OnUserInteraction
    {
        add { userInteractionDelegate += value; }
        remove { userInteractionDelegate -= value; }
    }

    public event EventHandler<AdvancedUserInteractionEventArgs> OnAdvancedUserInteraction
    {
        add { advancedUserInteractionDelegate += value; }
        remove { advancedUserInteractionDelegate -= value; }
    }

    /// <summary>
    /// Reports 1 as the first progress value, then starts the read; the requested version travels
    /// as the async state object and returns in the callback.
    /// </summary>
    public void Start(string softwareVersion)
    {
      if (progressDelegate != null)
      {
        progressDelegate(this, new FlashingProgressEventArgs(omsiConnection, 1, "Starting refurbish"));
      }

      phoneInfoReader = new PhoneInfo(module, oclConnection);
      phoneInfoReader.BeginRead(true, HandlePhoneInfoReadingCompleted, softwareVersion);
    }

    public void SetUserInteraction(bool continueAction)
    {
    }

    /// <summary>
    /// Matching ignores case through ToLower, and any unrecognised text falls back to the default
    /// format, so "XML" and "xml" both give XmlFormat.
    /// </summary>
    private static EnumLogFileFormat ParseFileFormat(string format)
    {
        switch (format.ToLower())
        {
            case "default":
                return EnumLogFileFormat.DefaultFormat;
            case "xml":
                return EnumLogFileFormat.XmlFormat;
            case "csv":
                return EnumLogFileFormat.CsvFormat;
            case "at&t xml":
                return EnumLogFileFormat.AttXmlFormat;
            default:
                return EnumLogFileFormat.DefaultFormat;
        }
    }

    /// <summary>
    /// Takes the text before the opening bracket and also drops the one character just before it,
    /// which is expected to be a space; "Model X (ABC-1)" has the bracket at 8 and yields
    /// Substring(0, 7), "Model X".
    /// </summary>
    private static string ParseModelName(string rawModelName)
    {
        if (string.IsNullOrEmpty(rawModelName))
        {
            throw new ArgumentNullException("rawModelName");
        }
        
        int typeDesignatorBracketIndex = rawModelName.IndexOf("(");
        if (typeDesignatorBracketIndex < 0)
        {
            throw new FormatException();
        }
        return rawModelName.Substring( 0, typeDesignatorBracketIndex - 1 );
    }

    /// <summary>
    /// Takes everything after the opening bracket except the last character, which is assumed to be
    /// the closing bracket; "Model X (ABC-1)" has length 15 and bracket at 8, giving Substring(9,
    /// 5), "ABC-1".
    /// </summary>
    private static string ParseTypeDesignator(string rawModelName)
    {
        if (string.IsNullOrEmpty(rawModelName))
        {
            throw new ArgumentNullException("rawModelName");
        }
        
        int typeDesignatorBracketIndex = rawModelName.IndexOf("(");
        if (typeDesignatorBracketIndex < 0)
        {
            throw new FormatException("Type designator must be enclosed by parentheses for omsi device.");
        }
        return rawModelName.Substring(typeDesignatorBracketIndex + 1, rawModelName.Length - typeDesignatorBracketIndex - 2);
    }

    private void HandlePhoneInfoReadingCompleted(IAsyncResult asyncResult)
    {
      // Gets back the version string that Start passed as the async state.
      string firmwareVersionToFlash = asyncResult.AsyncState as string;

      try
      {
        var result = phoneInfoReader.EndRead(false, asyncResult);
        
        phoneInformation = result.PhoneInformation;
        updateInformation = result.UpdateInformation;
      }
      catch (Exception ex)
      {
        Nokia.CareSuite.Diagnostics.Tracer<OmsiRefurbish>.WriteWarning(ex, "Problem occurred with phone info reading");
        phoneInformation = null;
        updateInformation = null;
        // A failed read ends the whole operation here; no update is attempted and no log is
        // written.
        RaiseCompletedEvent(ex);
        return;
      }
      finally
      {
        phoneInfoReader = null;
      }

      FirmwareVersion firmwareVersion = null;

      // A null version list counts as empty, which leads to the not-found completion below. The
      // loop has no break, so if several entries match ignoring case, the last one wins.
      foreach (FirmwareVersion fwVersion in updateInformation.FirmwareVersions ?? Enumerable.Empty<FirmwareVersion>())
      {
        if (string.Compare(fwVersion.Version, firmwareVersionToFlash, StringComparison.OrdinalIgnoreCase) == 0)
        {
            firmwareVersion = fwVersion;
        }
      }

      if (firmwareVersion == null)
      {
        RaiseCompletedEvent(new ArgumentException(string.Format("Software version {0} not found", firmwareVersionToFlash)));
        return;
      }

      BeginRefurbish(firmwareVersion);
    }

    private void BeginRefurbish(FirmwareVersion firmwareVersion)
    {
      try
      {
        // Building the record parses the model name, so a model name without a bracket ends the
        // operation here with a completion that carries that exception. The record stores the
        // update information's default firmware version rather than the entry chosen for flashing.
        refurbishLogInformation = CollectRefurbishLogInformation(phoneInformation, updateInformation);
      }
      catch (Exception ex)
      {
        RaiseCompletedEvent(ex);
        return;
      }

      phoneUpdater = new UpdatePhone(module, oclConnection, phoneInformation.PhoneId);
      // Subscribed before the update begins so that no early progress report is missed.
      phoneUpdater.ProgressEvent += HandlePhoneUpdaterProgressEvent;
      phoneUpdater.BeginRefurbish(firmwareVersion, HandleRefurbishCompleted, null);
    }

    private RefurbishLogInformation CollectRefurbishLogInformation(PhoneInformation phoneInformation, UpdateInformation updateInformation)
    {
        return new RefurbishLogInformation
            {
                Esn = phoneInformation.PhoneId.EsnNumber,
                FirmwareVersion = updateInformation.DefaultFirmware.Version,
                Imei = phoneInformation.PhoneId.ImeiNumber,
                Meid = phoneInformation.PhoneId.MeId,
                Psn = phoneInformation.Psn,
                ModelName = ParseModelName(phoneInformation.ModelName),
                TypeDesignator = ParseTypeDesignator(phoneInformation.ModelName),
                RefurbishErrorText = null,
                RefurbishSucceed = false
            };
    }

    /// <summary>
    /// The completion event fires before the log is written, so subscribers see the result even if
    /// logging takes time or fails.
    /// </summary>
    private void HandleRefurbishCompleted(IAsyncResult asyncResult)
    {
      Exception ex = null;

      try
      {
        phoneUpdater.EndRefurbish(asyncResult);
        refurbishLogInformation.RefurbishSucceed = true;
      }
      catch (Exception exception)
      {
        // Stores the failure message in the log record; RefurbishSucceed stays false.
        refurbishLogInformation.RefurbishErrorText = exception.Message;
        Nokia.CareSuite.Diagnostics.Tracer<OmsiRefurbish>.WriteWarning(exception, "Refurbish failed");
        ex = exception;
      }
      finally
      {
        phoneUpdater = null;
        RaiseCompletedEvent(ex);
        WriteRefurbishLog();
      }
    }

    private void HandlePhoneUpdaterProgressEvent(object sender, Nokia.Omsi.ProgressEventArgs e)
    {
      Nokia.CareSuite.Diagnostics.Tracer<OmsiRefurbish>.WriteInformation("Refurbish: {0}% Message: {1}", e.TotalActionProgress, e.ActivityName);

      if (progressDelegate != null)
      {
        // Passes the update's overall percentage and activity name straight through to OnProgress.
        progressDelegate(this, new FlashingProgressEventArgs(omsiConnection, e.TotalActionProgress, e.ActivityName));
      }
    }
        
    private void RaiseCompletedEvent(Exception exception)
    {
      if (completedDelegate != null)
      {
        // The sender is the connection's identifier, not this object; a null exception means
        // success.
        completedDelegate(omsiConnection.ConnectionId, new FlashingCompletedEventArgs(omsiConnection, exception));
      }
    }

    /// <summary>
    /// Only RefurbishLoggerException is caught and traced here; any other exception goes up to the
    /// completion callback.
    /// </summary>
    private void WriteRefurbishLog()
    {
        try
        {
            if (omsiRefurbishPreferences.LogEnabled)
            {
                var fileFormat = ParseFileFormat(omsiRefurbishPreferences.LogFormat);
                refurbishLoggerWrapper.SetDiagnosticLogDirectory(omsiRefurbishPreferences.LogPath, fileFormat);
                refurbishLoggerWrapper.WriteLog(refurbishLogInformation);
            }
        }
        catch (RefurbishLoggerException ex)
        {
            Nokia.CareSuite.Diagnostics.Tracer<OmsiRefurbish>.WriteError(ex);
        }
    }      
  }
}
