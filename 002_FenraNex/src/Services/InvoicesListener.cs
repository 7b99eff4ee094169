/*
 * Polls for new invoices of one service type, either once or repeatedly at the period read from
 * the shared context. update reads that period from the context, runs a first check on a
 * long-running task, and then arms a one-shot timer. The timer's handler checks again and re-arms
 * it, so two checks never run at the same time. StopListening cancels the processor's current work
 * and discards the timer. Reset discards the timer and calls update, so changed settings take
 * effect.
 */
using Commons;
using log4net;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace FenraNex.Services
{
    public class InvoicesListener
    {
        private ServiceContext m_Context;
        private ServiceType m_ServiceType;
        /// <summary>
        /// When true, update runs one check even if the period is zero, and in that case no timer
        /// is created.
        /// </summary>
        private bool m_SingleCallListener;
        private Timer m_Timer;
        private ILog m_Logger = LogManager.GetLogger(typeof(InvoicesListener));

        public InvoicesListener(ServiceContext context, ServiceType serviceType, bool singleCall)
        {
            m_Context = context;
            m_ServiceType = serviceType;
            m_SingleCallListener = singleCall;
        }

        public void StartListening()
        {
            m_Logger.Info($"StartListening() {m_ServiceType}");

            update();            
        }

        public void StopListening()
        {
            m_Logger.Info($"StopListening() {m_ServiceType}");

            m_Context.GetInvoicesProcessor().CancelCurrentOperation();

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        public void Reset()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Dispose();
                m_Timer = null;
            }

            update();
        }

        private void update()
        {
            var processor = m_Context.GetInvoicesProcessor();

            // The period is zero when integration for this service type is disabled, so a disabled
            // service is treated like a period of zero.
            double period = m_Context.GetServiceIntegrationEnabled(m_ServiceType) ? m_Context.GetCheckInvoicesPeriodSecs(m_ServiceType) : 0;
            if (period > 0 || m_SingleCallListener)
            {
                // Timer intervals are in milliseconds, so a period of 30 seconds becomes 30000.
                period *= 1000;
                // A first check runs only when no timer exists yet; with an existing timer, only
                // its interval is updated.
                if (m_Timer == null)
                {
                    if (period > 0)
                    {
                        m_Timer = new Timer(period);
                        m_Timer.Elapsed += onTimer;
                    }

                    var timer = m_Timer;
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            m_Logger.Info($"Update listener");
                            if (processor.HasAccessKey(m_ServiceType))
                            {
                                processor.CheckForInvoices(m_ServiceType, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_Logger.Error($"CheckForInvoices() failed", ex);
                        }
                        // The timer is armed only after the first check ends, so the first timed
                        // check starts one full period after it.
                        if (timer != null && timer == m_Timer)
                        {
                            // AutoReset is false so the timer fires once; onTimer restarts it
                            // after each check, which keeps a slow check from overlapping the next
                            // one.
                            timer.AutoReset = false;
                            timer.Enabled = true;
                        }
                    }, TaskCreationOptions.LongRunning);
                }
                else if (period != m_Timer.Interval)
                {
                    m_Timer.Interval = period;
                }
            }
            else if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Dispose();
                m_Timer = null;
            }
        }

        private void onTimer(object sender, ElapsedEventArgs e)
        {
            try
            {
                m_Logger.Info($"Check invoices timer elapsed {m_ServiceType}");
                if (m_Context.GetInvoicesProcessor().HasAccessKey(m_ServiceType))
                {
                    m_Context.GetInvoicesProcessor().CheckForInvoices(m_ServiceType, true);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error($"CheckForInvoices() failed", ex);
            }
            finally
            {
                // This runs after success and after failure, so a check that throws does not end
                // later polling. Only the timer that is still current is restarted.
                var timer = sender as Timer;
                if (timer != null && timer == m_Timer)
                {
                    timer.Start();
                }
            }
        }
    }
}
