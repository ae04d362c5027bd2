internal sealed class DispatchingMessageLog : ObservableObject, System.IDisposable
{
    private readonly MemoryTraceListener listener;
    private readonly System.Windows.Threading.Dispatcher dispatcher;
    private string messages;
    private System.EventHandler messagesChanged;
    public DispatchingMessageLog(System.Windows.Threading.Dispatcher dispatcher)
    {
        this.dispatcher = dispatcher;
        this.listener = MemoryTraceListener.GetInstance();
        // The handler is subscribed before the existing entries are read, so no logged message
        // falls between the snapshot and the first append.
        this.listener.AddMessageLogged(new System.EventHandler<MemoryTraceListener.TraceMessageEventArgs>(this.OnMessageLogged));
        this.messages = string.Join(System.Environment.NewLine, this.listener.GetEntries());
        if (this.messages.Length > 0)
        {
            // The trailing newline keeps every entry newline-terminated, the same as
            // AppendMessage. With no entries, the text stays empty.
            this.messages += System.Environment.NewLine;
        }
    }
    public void Dispose()
    {
        // A new delegate with the same target and method compares equal, so this removes the
        // handler added in the constructor.
        this.listener.RemoveMessageLogged(new System.EventHandler<MemoryTraceListener.TraceMessageEventArgs>(this.OnMessageLogged));
    }
    public string Messages {
        get {
            return this.messages;
        }
        private set {
            this.SetProperty<string>(value, ref this.messages, StringTable.Resolve(1922778842));
        }
    }
    public void SubscribeMessages(System.EventHandler handler)
    {
        // Lock-free add. If another thread replaced the field between the read and the swap,
        // CompareExchange returns its value and the loop retries on top of it.
        System.EventHandler current = this.messagesChanged;
        System.EventHandler previous;
        do
        {
            previous = current;
            System.EventHandler combined = (System.EventHandler)System.Delegate.Combine(previous, handler);
            current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.messagesChanged, combined, previous);
        }
        while (current != previous);
    }
    public void UnsubscribeMessages(System.EventHandler handler)
    {
        System.EventHandler current = this.messagesChanged;
        System.EventHandler previous;
        do
        {
            previous = current;
            // Remove drops the last matching entry. If the handler is absent, the list is left
            // unchanged.
            System.EventHandler remaining = (System.EventHandler)System.Delegate.Remove(previous, handler);
            current = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.messagesChanged, remaining, previous);
        }
        while (current != previous);
    }
    private void OnMessageLogged(object sender, MemoryTraceListener.TraceMessageEventArgs e)
    {
        // The append is posted at Background priority, so the text and messagesChanged always
        // change on the dispatcher thread, never on the logging thread.
        DispatcherExtensions.BeginInvokeOnDispatcher(this.dispatcher, delegate
        {
            this.AppendMessage(e.GetMessage());
        }, System.Windows.Threading.DispatcherPriority.Background);
    }
    private void AppendMessage(string message)
    {
        this.Messages += message + System.Environment.NewLine;
        // The handler is copied to a local so that a concurrent unsubscribe cannot leave it null
        // between the check and the call.
        System.EventHandler handler = this.messagesChanged;
        if (handler == null)
        {
            return;
        }
        handler(this, System.EventArgs.Empty);
    }
}
