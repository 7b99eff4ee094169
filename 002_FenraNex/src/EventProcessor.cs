/*
 * Base class that keeps the service context and notifier it was built with; its default Process
 * does nothing with the event arguments.
 */
using System;

namespace FenraNex
{
  public class EventProcessor
  {
    protected log4net.ILog m_Logger;

    public EventProcessor(ServiceContext context, EventNotifier notifier)
    {
      Context = context;
      Notifier = notifier;
    }

    public ServiceContext Context { get; private set; }
    public EventNotifier Notifier { get; private set; }

    public virtual void Process(EventArgs eventArgs)
    {
    }
  }
}
