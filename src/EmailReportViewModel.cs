using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Gallabex;
using Gallabex.BaseDataTypes;
using Gallabex.Lab.Properties;

/// <summary>
/// Mails a report of one scan: recipient, subject, message and the attachment format. The view
/// closes when CloseRequested is raised, after a successful send or on cancel.
/// </summary>
internal sealed class EmailReportViewModel : ObservableObject
{
    private readonly ScanIdentity scan;
    private readonly IServiceProvider services;
    private readonly IReadOnlyList<ReportFormat> formats;
    private readonly Func<ReportFormat, NamedBlob> makeAttachment;
    private readonly RelayCommand sendCommand;
    private readonly RelayCommand cancelCommand;
    private string toAddress;
    private string subject;
    private string message;
    private ReportFormat selectedFormat;
    private EventHandler closeRequested;

    public EmailReportViewModel(ScanIdentity scan, IServiceProvider services, ReportFormat[] formats, Func<ReportFormat, NamedBlob> makeAttachment)
    {
        this.scan = scan;
        this.services = services;
        this.formats = formats;
        this.makeAttachment = makeAttachment;
        selectedFormat = formats[0];
        sendCommand = new RelayCommand(Send, CanSend);
        cancelCommand = new RelayCommand(RaiseCloseRequested, null);
    }

    public string ToAddress
    {
        get { return toAddress; }
        set
        {
            if (SetProperty(value, ref toAddress, nameof(ToAddress)))
            {
                sendCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string Subject
    {
        get { return subject; }
        set { SetProperty(value, ref subject, nameof(Subject)); }
    }

    public string Message
    {
        get { return message; }
        set { SetProperty(value, ref message, nameof(Message)); }
    }

    public IReadOnlyList<ReportFormat> Formats
    {
        get { return formats; }
    }

    public ReportFormat SelectedFormat
    {
        get { return selectedFormat; }
        set { SetProperty(value, ref selectedFormat, nameof(SelectedFormat)); }
    }

    public ICommand SendCommand
    {
        get { return sendCommand; }
    }

    public ICommand CancelCommand
    {
        get { return cancelCommand; }
    }

    public void AddCloseRequestedHandler(EventHandler handler)
    {
        closeRequested += handler;
    }

    private bool CanSend()
    {
        return !string.IsNullOrWhiteSpace(ToAddress);
    }

    /// <summary>
    /// A failed send is shown to the user and leaves the dialog open.
    /// </summary>
    private void Send()
    {
        IUserInteractionService ui = services.ResolveRequiredService<IUserInteractionService>();
        try
        {
            ui.DoLongUIAction(SendAsync, null, false);
        }
        catch (Exception e)
        {
            ui.ShowUserError(e);
            return;
        }
        RaiseCloseRequested();
    }

    private async Task SendAsync()
    {
        // The attachment is made before the first await, while the caller still holds the report
        // in the state it showed.
        NamedBlob attachment = makeAttachment(SelectedFormat);
        bool sent = await services.ResolveRequiredService<IScanServiceClient>()
            .SendReportByEmailAsync(scan, ToAddress, Subject, Message, attachment.GetBlobData(), attachment.GetBlobName());
        if (!sent)
        {
            throw new ApplicationException(Resources.MailReportFailed);
        }
    }

    private void RaiseCloseRequested()
    {
        closeRequested?.Invoke(this, EventArgs.Empty);
    }
}
